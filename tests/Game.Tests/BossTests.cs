/*
 * Plays the boss stage "w1s3" with the girl, moving the game forward by Engine's frame stepping
 * and reading its state between steps. Arena starts a fresh stage and returns its boss trigger.
 * Enter walks the player into that trigger and closes its shutter, which leaves the boss fight
 * running. The tests follow the boss's enemyPower through stomps and direct TakeDamage calls. They
 * also watch the exit's bricks, which are expected to open one after another only after the player
 * has entered, the boss has died and its body has gone.
 */
using UnityEngine;
using Xunit;

public class BossTests : GameTest {
    // The boss stage with the girl standing at its start, a fresh save.
    static BossStageTrigger Arena() {
        Play.Stage(PlayerCharacterState.girl);
        Program.StartStage(PlayerCharacterState.girl, "w1s3");
        return GameObject.Find("BossStageTrigger").GetComponent<BossStageTrigger>();
    }

    // Walks into the trigger and closes its shutter as the bricks' clips would; the fight is on.
    static EnemyBossController Enter(BossStageTrigger trigger) {
        Input.SetKey(KeyCode.RightArrow, true);
        // The pad lock shows the trigger has taken over the player, so the arrow is let go before
        // waiting on PlayerEntered.
        Engine.RunUntil(() => PlayerController.instance.LockControllPad, 5f);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.RunUntil(() => trigger.PlayerEntered, 5f);
        Program.Shutter(trigger.transform, false);
        return trigger.myBoss;
    }

    [Fact]
    public void TheBossFightClosesTheArenaAndItsEndOpensTheExit() {
        BossStageTrigger trigger = Arena();
        EnemyBossController boss = Enter(trigger);
        PlayerController player = PlayerController.instance;
        CameraFollow cam = StageManager.instance.StageCamera;
        Assert.Equal(trigger.cameraAnchorPos, cam.followAnchor);
        Assert.InRange(player.transform.position.x, 12.9f, 13.1f);
        Assert.False(player.LockControllPad);
        Assert.Equal(3, trigger.GetComponentsInChildren<ShutterBrick>().Length);
        Assert.Equal("bgm_boss", SoundManager.instance.bgmSource.clip.name);
        Assert.Equal(6f, Camera.main.orthographicSize, 2);

        Assert.True(Engine.RunUntil(() => boss.JumpCount > 0, 15f));
        Assert.False(cam.traceOn);
        // Power goes from 4 to 2 here and from 2 to 0 at the second stomp, so each stomp takes 2;
        // the missed stomp in AStompBelowTheStompHeightHurtsThePlayer leaves it at 4.
        Program.Stomp(boss);
        Assert.Equal(2, boss.enemyPower);
        Assert.True(player.Velocity.y > 5f);
        // The stomped boss is expected to spin and turn round, and the player to end up recovering
        // and mini.
        Assert.True(Engine.RunUntil(() => boss.GetComponent<Animator>().GetBool("Spin"), 5f));
        float facing = boss.FacingDir;
        Assert.True(Engine.RunUntil(() => boss.FacingDir != facing, 5f));
        Assert.True(Engine.RunUntil(() => player.State == PlayerState.recovering, 5f));
        Assert.True(player.IsMini);
        Engine.RunUntil(() => !boss.GetComponent<Animator>().GetBool("Spin"), 5f);

        Program.Stomp(boss);
        Assert.Equal(0, boss.enemyPower);
        // !boss uses UnityEngine.Object's bool conversion, which becomes true once the boss is
        // destroyed.
        Assert.True(Engine.RunUntil(() => !boss, 5f));
        Assert.Equal(player.cameraFollowAnchor, cam.followAnchor);
        Assert.Equal("bgm_stage", SoundManager.instance.bgmSource.clip.name);
        Program.Shutter(GameObject.Find("BossStageExit").transform, true);
        Program.Hold(3f, KeyCode.RightArrow);
        Assert.True(player.transform.position.x > 30.5f);
    }

    [Fact]
    public void HitsWithinTheDamageIntervalDoNothing() {
        EnemyBossController boss = Enter(Arena());
        Program.Stomp(boss);
        Assert.Equal(2, boss.enemyPower);
        boss.TakeDamage("player", PlayerController.instance.DamagePoint);
        Assert.Equal(2, boss.enemyPower);
        // With damageInterval d, the hit right after the stomp and the hit at d - 0.3 are both
        // ignored. The hit at d + 0.1 takes the full DamagePoint, dropping power from 2 to 0.
        Engine.RunFor(boss.damageInterval - 0.3f);
        boss.TakeDamage("player", PlayerController.instance.DamagePoint);
        Assert.Equal(2, boss.enemyPower);
        Engine.RunFor(0.4f);
        boss.TakeDamage("player", PlayerController.instance.DamagePoint);
        Assert.Equal(0, boss.enemyPower);
    }

    [Fact]
    public void AStompBelowTheStompHeightHurtsThePlayer() {
        EnemyBossController boss = Enter(Arena());
        // The stomp height above the top of the body: no foot lands above it.
        boss.canKillEnemyOffsetY = boss.bodyCollider.bounds.extents.y + 0.5f;
        Program.Stomp(boss);
        Assert.Equal(4, boss.enemyPower);
        Assert.NotEqual(PlayerState.active, PlayerController.instance.State);
    }

    [Fact]
    public void TheExitWaitsForTheBossToBeGone() {
        BossStageTrigger trigger = Arena();
        EnemyBossController boss = trigger.myBoss;
        ShutterBrick[] bricks = GameObject.Find("BossStageExit").GetComponentsInChildren<ShutterBrick>();
        System.Func<bool> opening = () => System.Array.Exists(bricks, b => b.GetComponent<Animator>().GetBool("OpenShutter"));
        boss.TakeDamage("player", boss.enemyPower);
        Engine.RunUntil(() => !boss, 5f);
        Engine.RunFor(1f);
        // Gone before the player came in: the exit stays shut.
        Assert.False(opening());

        // Arena starts the stage again, so the boss and the exit's bricks are looked up afresh.
        boss = Enter(Arena());
        bricks = GameObject.Find("BossStageExit").GetComponentsInChildren<ShutterBrick>();
        boss.TakeDamage("player", boss.enemyPower);
        Engine.RunFor(boss.deadbodyStayTime - 0.5f);
        // Dead but its body still there.
        Assert.False(opening());
        // Counted from the killing hit, the exit must start opening between deadbodyStayTime - 0.5
        // and deadbodyStayTime + 1.5 seconds.
        Assert.True(Engine.RunUntil(opening, 2f));
        // The bottom brick first; the next waits for its ShutterOpened.
        Assert.True(bricks[2].GetComponent<Animator>().GetBool("OpenShutter"));
        Engine.RunFor(1f);
        Assert.False(bricks[1].GetComponent<Animator>().GetBool("OpenShutter"));
        // Sent by hand, as the bottom brick's clip would send it; two steps give the next brick
        // its turn.
        bricks[2].SendMessage("OpenShutter");
        Engine.Step(2);
        Assert.True(bricks[1].GetComponent<Animator>().GetBool("OpenShutter"));
    }
}
