/*
 * Drives stage w1s2 and checks how enemies move, meet, get stomped, grabbed and thrown, shoot,
 * launch, spawn and transform, and how hits cost the player a form, a life or the whole stage.
 * Each test starts a fresh save and stage through Play.Stage, moves the player with
 * Program.Teleport so the enemies near that spot act, then advances time with Engine.RunFor,
 * RunUntil or Step before asserting on positions and states. RunUntil's result is asserted where
 * the condition must happen within its time limit, and ignored where a later assertion checks the
 * outcome. GameTest's Dispose fails any test during which the game's code threw.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EnemyTests : GameTest {
    /// <summary>
    /// Every test here runs on stage w1s2 rather than Play.Stage's own default scene. The form
    /// defaults to girl, so tests that need the grown player call it with no argument.
    /// </summary>
    static PlayerController Stage(PlayerCharacterState form = PlayerCharacterState.girl) {
        return Play.Stage(form, "w1s2");
    }

    // Runs until the enemy has turned round (or the time is up) and returns where it is.
    static float RunUntilTurned(EnemyContoller enemy, float seconds) {
        // The facing is captured first, so a turn in either direction ends the wait. If the time
        // runs out, the x returned is wherever the enemy stands then, and the callers' range
        // checks catch it.
        bool left = enemy.IsFacingLeft;
        Engine.RunUntil(() => enemy.IsFacingLeft != left, seconds);
        return enemy.transform.position.x;
    }

    [Fact]
    public void EnemiesMoveAsTheirTypeSays() {
        PlayerController player = Stage();
        EnemyContoller walker = Program.Enemy("walker");
        // The walker's body starts unsimulated. The check after both turns confirms that placing
        // the player at x 117 brought it to life.
        Assert.False(walker.Rb2d.simulated);
        Program.Teleport(117f, 0.7f, 0f);
        // The first turn must come within 4 s at x 120.4 to 120.8 and the next within 6 s at x
        // 125.2 to 125.6, so a change in walk speed or in where it turns moves it out of these
        // windows.
        Assert.InRange(RunUntilTurned(walker, 4f), 120.4f, 120.8f);
        Assert.InRange(RunUntilTurned(walker, 6f), 125.2f, 125.6f);
        Assert.True(walker.Rb2d.simulated);

        Program.Teleport(141f, 0.7f, 0f);
        EnemyContoller pingpong = Program.Enemy("pingpongH");
        // The ping-pong enemy's turn points near x 143 and x 147 allow only 0.1 either way, far
        // tighter than the walker's.
        Assert.InRange(RunUntilTurned(pingpong, 4f), 142.9f, 143.1f);
        Assert.InRange(RunUntilTurned(pingpong, 4f), 146.9f, 147.1f);

        Program.Teleport(181f, 0.7f);
        EnemyContoller faller = Program.Enemy("faller");
        // The faller waits at exactly y 4 until it gets the StartFallDown message. One second
        // later it must have come down to y 0.35 to 0.45.
        Assert.Equal(4f, faller.transform.position.y);
        faller.SendMessage("StartFallDown");
        Engine.RunFor(1f);
        Assert.InRange(faller.transform.position.y, 0.35f, 0.45f);
    }

    [Fact]
    public void WalkersMeetingHeadOnTurnApart() {
        Stage();
        EnemyContoller toRight = Program.Enemy("walkerToRight"), toLeft = Program.Enemy("walkerToLeft");
        Program.Teleport(Scenes.MeetX - 6f, 0.7f, 0f);
        // Both walkers must have reversed within 3 s. The gap measured at that moment must then
        // grow by more than 1 in half a second, which fails if either one turned back toward the
        // other.
        Assert.True(Engine.RunUntil(() => toRight.IsFacingLeft && !toLeft.IsFacingLeft, 3f));
        float gap = toLeft.transform.position.x - toRight.transform.position.x;
        Engine.RunFor(0.5f);
        Assert.True(toLeft.transform.position.x - toRight.transform.position.x > gap + 1f);
    }

    [Fact]
    public void StompGrabAndThrowAShell() {
        PlayerController player = Stage();
        EnemyContoller walnut = Program.Enemy("walnut");
        Program.Teleport(7.4f, 3f, 0f);
        // Dropping onto the walnut from y 3 must leave it in canThrow, and the stomp must throw
        // the player upward faster than 5.
        Assert.True(Engine.RunUntil(() => walnut.State == EnemyState.canThrow, 2f));
        Assert.True(player.Velocity.y > 5f);

        Program.Teleport(3f, 0.7f);
        // With F held, walking right into the shell for a second must leave the player grabbing
        // it. Releasing F makes the next step throw it.
        Input.SetKey(KeyCode.F, true);
        Program.Hold(1f, KeyCode.RightArrow);
        Assert.True(player.Grabbing && walnut.Grabbed);
        Input.SetKey(KeyCode.F, false);
        Engine.Step();
        Assert.Equal(EnemyState.thrown, walnut.State);
        // The thrown shell must turn within 3 s, and by then neither chestnut may be found.
        Assert.True(Engine.RunUntil(() => walnut.IsFacingLeft, 3f));
        Assert.Null(Program.Enemy("chestnut"));
        Assert.Null(Program.Enemy("chestnutStanding"));
        // The player must leave the active state within 3 s of the shell turning.
        Assert.True(Engine.RunUntil(() => player.State != PlayerState.active, 3f));

        EnemyContoller shell = Program.Enemy("shell");
        Program.Teleport(25f, 0.7f);
        Program.Hold(1f, KeyCode.RightArrow);
        // Walking into the second shell at x 25 must kill it within 2 s. Its Absorbed animator
        // flag marks this death apart from the Dead flag that a stomp sets further down.
        Assert.True(Engine.RunUntil(() => shell.State == EnemyState.dead, 2f));
        Assert.True(shell.GetComponent<Animator>().GetBool("Absorbed"));
    }

    [Fact]
    public void ShootersAndSpawnersMakeTheirObjectsNearThePlayer() {
        PlayerController player = Stage();
        Program.Teleport(74f, 0.7f);
        Program.Enemy("shootplant").SendMessage("FireBullet");
        // The bullet fired by message must hurt the player standing at x 74 within 3 s. One step
        // later the EnemyBullet container must be empty, so a bullet is removed once it hits.
        Assert.True(Engine.RunUntil(() => player.State == PlayerState.hurt, 3f));
        Engine.Step();
        Assert.Equal(0, GameObject.Find("EnemyBullet").transform.childCount);

        Program.Teleport(88f, 3f, 0f);
        // Falling in at x 88 must put the player in the cannon within 2 s. After ShootPlayer and
        // ten steps they must be out of it, rising faster than 5 and above y 2.
        Assert.True(Engine.RunUntil(() => player.InCanon, 2f));
        GameObject.Find("Canon").SendMessage("ShootPlayer");
        Engine.Step(10);
        Assert.False(player.InCanon);
        Assert.True(player.Velocity.y > 5f && player.transform.position.y > 2f);
    }

    [Fact]
    public void AHitShrinksTheGirlThenCostsALifeAndTheCheckpointHolds() {
        PlayerController player = Stage();
        Program.Teleport(36f, 0.7f);
        // The first hit must shrink the girl to mini and put her in recovering. The wait for
        // active again is not asserted; the later checks depend on it having finished.
        Assert.True(Engine.RunUntil(() => player.State == PlayerState.recovering, 4f));
        Assert.Equal(PlayerCharacterState.mini, player.CharacterState);
        Engine.RunUntil(() => player.State == PlayerState.active, 5f);

        Program.Teleport(52f, 0.7f);
        // Only the second cottoncandy is marked, so after the revival the array must read false,
        // true, false.
        player.SetCottoncandy(1, true);
        Program.JumpHeight(0.6f);
        Vector3 checkpoint = StageManager.instance.RevivalPos;
        // The jump at x 52 must have moved the revival point to (52, 0.65).
        Assert.True(Vector3.Distance(new Vector3(52f, 0.65f), checkpoint) < 0.01f);
        int lives = GameMngr.PlayerLife;
        Program.Hold(1.5f, KeyCode.RightArrow);
        // A new PlayerController instance shows the stage has been reloaded after the death. One
        // more step comes before the life count must have dropped by exactly one.
        Assert.True(Engine.RunUntil(() => PlayerController.instance != player, 8f));
        Engine.Step();
        Assert.Equal(lives - 1, GameMngr.PlayerLife);
        Assert.Equal("w1s2", Play.Scene);
        // The new player must stand at the checkpoint and the scene must still be w1s2, so losing
        // a life does not leave the stage.
        Assert.True(Vector3.Distance(checkpoint, PlayerController.instance.transform.position) < 0.01f);
        Assert.Equal(new[] { false, true, false }, PlayerController.instance.Cottoncandy);

        // AddLife with one minus the current count leaves exactly one life; with 3 lives the call
        // is AddLife(-2). With a one-second time limit, the timeout then costs the last life and
        // must send the game to world1 with 0 lives.
        GameMngr.AddLife(1 - GameMngr.PlayerLife);
        StageManager.instance.timeLimit = 1f;
        Assert.True(Engine.RunUntil(() => Play.Scene == "world1", 8f));
        Assert.Equal(0, GameMngr.PlayerLife);
    }

    [Fact]
    public void AGirlFallingIntoTheDeathTileStaysDeadAsTheStageFails() {
        PlayerController player = Stage();
        Program.Teleport(56f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.True(Engine.RunUntil(() => player.State == PlayerState.dead, 3f));
        Assert.True(Engine.RunUntil(() => PlayerController.instance != player, 8f));
        // The old player object must still report dead after its replacement exists.
        Assert.Equal(PlayerState.dead, player.State);
    }

    [Fact]
    public void TheContactSideDecidesWhoIsHurt() {
        PlayerController player = Stage();
        // From above the chestnut dies; the girl walking into the walnut's side is hurt.
        Program.Teleport(14f, 3f, 0f);
        // Landing on the chestnut from above must kill it with the Dead animator flag and leave
        // the player active.
        Assert.True(Engine.RunUntil(() => Program.Enemy("chestnut").State == EnemyState.dead, 2f));
        Assert.True(Program.Enemy("chestnut").GetComponent<Animator>().GetBool("Dead"));
        Assert.Equal(PlayerState.active, player.State);
        Program.Teleport(4.1f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.True(Engine.RunUntil(() => player.State == PlayerState.hurt, 3f));
        // The walnut stays in move after its side hurts the girl, so that contact does not change
        // its state.
        Assert.Equal(EnemyState.move, Program.Enemy("walnut").State);
    }

    [Fact]
    public void ASuperPlayerIsNotHurtAndKillsAtOnce() {
        PlayerController player = Stage();
        player.IsSuper = true;
        Program.Teleport(36f, 0.7f);
        Engine.RunFor(2f);
        Program.Teleport(44f, 0.7f);
        Program.Hold(1f, KeyCode.RightArrow);
        // With IsSuper set, passing the enemies at x 36 and x 44 must leave the player active and
        // still a girl.
        Assert.Equal(PlayerState.active, player.State);
        Assert.Equal(PlayerCharacterState.girl, player.CharacterState);
        // A hit from a super player kills even an enemy with power left.
        EnemyContoller walnut = Program.Enemy("walnut");
        // Even with power 5 and damage 1, a hit from "player" while the player is super must kill
        // the walnut at once with the knockBack death type.
        walnut.enemyPower = 5;
        walnut.TakeDamage("player", 1);
        Assert.Equal(EnemyState.dead, walnut.State);
        Assert.Equal(EnemyDeadType.knockBack, walnut.enemyDeadType);
    }

    [Fact]
    public void AnEnemyTransformingOnItsIntervalUnderThePlayerBecomesOneOther() {
        Stage();
        EnemyContoller pumpkin = Scenes.StandingEnemy("pumpkin", new Vector3(-10f, 0.4f));
        // The pumpkin is set up before SetActive(true): no action and no bounce on top, so the
        // player can stand on it, and every 0.5 s it turns into a walnut.
        pumpkin.collisionActionTop = EnemyActionType.none;
        pumpkin.bounceTop = false;
        pumpkin.transformIntervally = true;
        pumpkin.actionInterval = 0.5f;
        pumpkin.transformToPrefab = PrefabInventory.instance.enemy_walnut;
        pumpkin.gameObject.SetActive(true);
        // The player stands on it as the timer runs out, then walks off.
        Program.Teleport(-10f, 1.5f, 3f);
        Program.Hold(1f, KeyCode.LeftArrow);
        Engine.RunFor(1f);
        // About two seconds cover four intervals, yet the pumpkin must be gone and exactly one
        // walnut must exist, so it transformed only once.
        Assert.Null(Program.Enemy("pumpkin"));
        Assert.Single(Program.Walnuts());
    }

    [Fact]
    public void SpawnersStopAtTheirLimits() {
        Stage();
        // spawner0 has no sprite.
        Assert.Null(GameObject.Find("spawner0").GetComponent<SpriteRenderer>().sprite);
        Program.Teleport(91f, 0.7f);
        Engine.RunFor(4f);
        // Within 4 s at x 91 two walnuts must exist. After both take damage and 4 s more pass, the
        // count must still be 2.
        Assert.Equal(2, Program.Walnuts().Length);
        foreach (EnemyContoller walnut in Program.Walnuts())
            walnut.TakeDamage("playerweapon", 1);
        Engine.RunFor(4f);
        Assert.Equal(2, Program.Walnuts().Length);

        Program.Teleport(99f, 0.7f);
        // Reaching x 99 must raise the walnut count to 4 with no time run. A second later
        // SpawnerGroup must have no children, and the count must still be 4.
        Assert.Equal(4, Program.Walnuts().Length);
        Engine.RunFor(1f);
        Assert.Equal(0, GameObject.Find("SpawnerGroup").transform.childCount);
        Assert.Equal(4, Program.Walnuts().Length);
    }
}
