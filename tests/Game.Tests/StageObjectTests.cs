/*
 * Checks the objects on stage w1s1: bricks that give coins, break, drop items or grow a vine, coin
 * and life counting with the HUD, form-changing pickups, the star shield, the squirrel's acorn,
 * bouncers, moving stools, the floating cloud, the enemy box and the frozen stage. Each test gets
 * a fresh save and a stage with the player in a chosen form from Play.Stage, acts through
 * Program.Bump, Collect and Hold, and advances the engine before asserting. Gone tells whether no
 * object of a name is found, and the tests use it both for bricks that must disappear and for
 * items that must appear.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StageObjectTests : GameTest {
    /// <summary>
    /// GameObject.Find returns only active objects, so Gone is also true for an object that exists
    /// but is inactive.
    /// </summary>
    static bool Gone(string name) {
        return GameObject.Find(name) == null;
    }

    [Fact]
    public void BricksBreakGiveCoinsAndItemsAndGrowAVineToClimb() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        GameMngr.CoinCount = 0;
        Assert.True(Program.Bump("coinBrick") > 0.3f);
        Assert.True(GameObject.Find("coinBrickGroup/coinBrick/smokePos").GetComponent<Animator>().GetBool("Smoke"));
        // With the count set to 0 first, one bump of the coin brick must give exactly 1 coin and
        // set the Smoke flag on its smokePos animator.
        Assert.Equal(1, GameMngr.CoinCount);
        Program.Bump("breakBrick");
        Assert.True(Gone("breakBrick"));
        Program.Bump("itemBrick1");
        // The bump of itemBrick1 must bring out a carrot.
        Assert.False(Gone("item_carrot"));

        // GrowVine must return more than five elements.
        Assert.True(Program.GrowVine().Length > 5);
        Program.Teleport(Scenes.LadderBrickX, 3.7f);
        float y = player.transform.position.y;
        Program.Hold(1f, KeyCode.UpArrow);
        Assert.Equal(PlayerMoveState.climb, player.MoveState);
        // Holding up at the ladder brick for one second must start a climb and raise the player
        // more than 2. Half a second of down must lower them more than 1.
        Assert.True(player.transform.position.y > y + 2f);
        y = player.transform.position.y;
        Program.Hold(0.5f, KeyCode.DownArrow);
        Assert.True(player.transform.position.y < y - 1f);

        GrowLadderTrigger portal = GameObject.Find("growLadderTrigger").GetComponent<GrowLadderTrigger>();
        Input.SetKey(KeyCode.UpArrow, true);
        // With up held while the vine grows at the portal, the portal must be triggered. The
        // transport must end within 3 s with the player above y 10.
        Program.GrowVine(portal.transform, () => portal.LadderTriggered);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.True(Engine.RunUntil(() => portal.IsLadderTriggerEnd, 3f));
        Assert.True(player.transform.position.y > 10f);
    }

    [Fact]
    public void CoinsCountAndGiveLivesTheHudShowsThemAndACandyIsMarked() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        // The counter starts one coin short of a life. The walk must give that life and leave the
        // counter at 2.
        GameMngr.CoinCount = player.lifeupCoinCount - 1;
        int lives = GameMngr.PlayerLife;
        Program.Teleport(Scenes.CoinX - 2f, 0.7f, 0.2f);
        Program.Hold(1.8f, KeyCode.RightArrow);
        Assert.Equal(2, GameMngr.CoinCount);
        Assert.Equal(lives + 1, GameMngr.PlayerLife);
        // HUD numbers are zero-padded to three digits, as the "000" format gives, so 2 coins shows
        // as 002.
        Assert.Equal("002", Program.Hud(GameInfoNumber.InfoType.coin));
        Assert.Equal((lives + 1).ToString("000"), Program.Hud(GameInfoNumber.InfoType.life));
        Assert.Equal(StageManager.instance.RemainingTime.ToString("000"), Program.Hud(GameInfoNumber.InfoType.time));

        Assert.True(player.Cottoncandy[0]);
        CottoncandyStatus status = GameObject.Find("CottoncandyStatus").GetComponent<CottoncandyStatus>();
        // Only the first cottoncandy is marked, so the status shows red alone.
        Assert.True(status.red.enabled && !status.blue.enabled && !status.purple.enabled);
    }

    [Fact]
    public void PickupsChangeTheFormWhileTheStageIsFrozenAndTheStarShieldKillsThenEnds() {
        PlayerController player = Play.Stage(PlayerCharacterState.mini);
        // Items and forms pair by index: bumping itemBrick i and collecting items[i] must turn the
        // player into forms[i].
        string[] items = { "item_potion", "item_carrot", "item_mouse", "item_acorn" };
        PlayerCharacterState[] forms = { PlayerCharacterState.girl, PlayerCharacterState.rabbit, PlayerCharacterState.cat, PlayerCharacterState.squirrel };
        for (int i = 0; i < items.Length; i++) {
            Program.Bump("itemBrick" + i);
            Assert.True(Program.Collect(items[i]));
            Assert.Equal(forms[i], player.CharacterState);
            // By the time Collect returns, the freeze during the form change must have ended.
            Assert.False(StageManager.instance.Freezing);
            if (forms[i] == PlayerCharacterState.cat) {
                Program.Teleport(Scenes.WaterX - 2.5f, 0.7f, 0.2f);
                Program.Hold(1f, KeyCode.RightArrow);
                // As the cat, walking into the water must set IsCatWater, and the
                // WaterActionFinished message must clear it.
                Assert.True(player.IsCatWater);
                player.SendMessage("WaterActionFinished");
                Assert.False(player.IsCatWater);
            }
        }

        Program.Bump("itemBrick4");
        Program.Collect("item_star");
        // The star from itemBrick4 must make the player super.
        Assert.True(player.IsSuper);
        StarShieldController shield = player.starShield.GetComponent<StarShieldController>();
        shield.SendMessage("StarShieldOn");
        EnemyContoller walnut = GameObject.Find("walnut_shield").GetComponent<EnemyContoller>();
        Program.Teleport(Scenes.ShieldWalnutX - 2f, 0.7f, 0.1f);
        Program.Hold(0.6f, KeyCode.RightArrow);
        // With the shield on, walking into walnut_shield must kill it and leave the player active.
        Assert.Equal(EnemyState.dead, walnut.State);
        Assert.Equal(PlayerState.active, player.State);
        // A pause, long or short, fades the star sound out; play fades it back in to the effects volume.
        AudioSource starSound = shield.GetComponent<AudioSource>();
        // Setting the effects volume to 0.5 and applying it gives the level that each resume must
        // restore.
        GameMngr.EfxVolumn = 0.5f;
        SoundManager.instance.EfxVolumnChange();
        Assert.True(Engine.RunUntil(() => starSound.isPlaying, 1f));
        // Both a 1 s and a 0.3 s pause are tried. After 0.6 s of play, the star sound must be back
        // at exactly 0.5.
        foreach (float pause in new[] { 1f, 0.3f }) {
            GameMngr.PauseGame();
            Engine.RunFor(pause);
            GameMngr.ResumeGame();
            Engine.RunFor(0.6f);
            Assert.Equal(0.5f, starSound.volume);
        }
        // ShieldOffSoon must be set while the player is still super, and super must end within the
        // following 5 s.
        Assert.True(Engine.RunUntil(() => shield.GetComponent<Animator>().GetBool("ShieldOffSoon"), 5f));
        Assert.True(player.IsSuper);
        Assert.True(Engine.RunUntil(() => !player.IsSuper, 5f));
    }

    [Fact]
    public void TheSquirrelsAcornBouncesOffAWallAndDamagesAWalnut() {
        Play.Stage(PlayerCharacterState.squirrel);
        Program.Teleport(Scenes.AcornWallX - 3f, 0.7f);
        Program.Hold(0.05f, KeyCode.G);
        Transform acorn = GameObject.Find("shootingItem_acorn").transform;
        // A negative x scale on the acorn shows it turned at the wall. !acorn becomes true once
        // Unity has destroyed the object.
        Assert.True(Engine.RunUntil(() => acorn.localScale.x < 0f, 2f));
        Assert.True(Engine.RunUntil(() => !acorn, 5f));
        EnemyContoller walnut = GameObject.Find("walnut_acorn").GetComponent<EnemyContoller>();
        // Facing left and shooting again must kill walnut_acorn within 2 s.
        Program.Hold(0.1f, KeyCode.LeftArrow);
        Program.Hold(0.05f, KeyCode.G);
        Assert.True(Engine.RunUntil(() => walnut.State == EnemyState.dead, 2f));
    }

    [Fact]
    public void BouncersThrowUpAStoolCarriesACloudFloatsAndTheBoxHoldsThePlayer() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        // The bounce animation holds its last sprite for three more frame ticks.
        GameObject.Find("bouncer_sunflower").GetComponent<BouncerController>().exitTime = 3f;
        Program.Teleport(Scenes.BouncerX, 3f, 0f);
        // A plain drop onto the bouncer from y 3 must give a y above 3.5 in the vector Hold
        // returns. The player must land before the second drop.
        float plain = Program.Hold(1.5f).y;
        Engine.RunUntil(() => player.Grounded, 3f);
        Program.Teleport(Scenes.BouncerX, 3f, 0f);
        // With Space held on the second drop, the y must be more than 1 above the plain one.
        Assert.True(plain > 3.5f && Program.Hold(1.5f, KeyCode.Space).y > plain + 1f);

        Transform stool = GameObject.Find("stool").transform;
        Program.Teleport(Scenes.StoolX, 2.5f);
        Assert.True(player.IsOnMovingObject);
        Engine.RunFor(2f);
        Assert.True(stool.position.x > Scenes.StoolX + 3f);
        // The stool must carry the player more than 3 in 2 s, and the player must stay within 0.3
        // of it.
        Assert.InRange(player.transform.position.x, stool.position.x - 0.3f, stool.position.x + 0.3f);

        Transform cloud = GameObject.Find("floatingCloud").transform;
        // Waiting until the cloud has passed FloatX + 1.9 and then requiring it to come back below
        // FloatX + 0.1 checks that it moves out and back.
        Engine.RunUntil(() => cloud.position.x > Scenes.FloatX + 1.9f, 3f);
        Assert.True(Engine.RunUntil(() => cloud.position.x < Scenes.FloatX + 0.1f, 3f));

        Program.Teleport(Scenes.BoxX, 4f, 0f);
        Assert.True(Engine.RunUntil(() => player.IsConnectedToEnemy, 3f));
        // Dropping onto the box must connect the player to it and hide the body sprite while the
        // player is inside.
        Assert.True(player.IsInEnemyBox && !player.Body.GetComponent<SpriteRenderer>().enabled);
        Program.Hold(0.5f, KeyCode.Space, KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        // Space with right must free the player, who must end more than 1 past the box.
        Assert.False(player.IsConnectedToEnemy || player.IsInEnemyBox);
        Assert.True(player.transform.position.x > Scenes.BoxX + 1f);
    }

    [Fact]
    public void TheMiniNeedsMoreBumpsToBreakABrickButNotForCoins() {
        Play.Stage(PlayerCharacterState.mini);
        Program.Bump("breakBrick");
        Program.Bump("breakBrick");
        // A mini needs three bumps to break the brick, a girl one. Four bumps of the coin brick
        // give only 3 coins, so the last bump gives none.
        Assert.False(Gone("breakBrick"));
        Program.Bump("breakBrick");
        Assert.True(Gone("breakBrick"));
        GameMngr.CoinCount = 0;
        for (int i = 0; i < 4; i++)
            Program.Bump("coinBrick");
        Assert.Equal(3, GameMngr.CoinCount);

        Play.Stage(PlayerCharacterState.girl);
        Program.Bump("breakBrick");
        Assert.True(Gone("breakBrick"));
    }

    [Fact]
    public void AMiniGetsAPotionOnlyFromBricksThatDependOnThePlayer() {
        Play.Stage(PlayerCharacterState.mini);
        Program.Bump("itemBrick0");
        // For a mini, itemBrick0 gives a potion instead of its carrot, while itemBrick2 still
        // gives its mouse.
        Assert.True(Gone("item_carrot") && !Gone("item_potion"));
        Program.Bump("itemBrick2");
        Assert.False(Gone("item_mouse"));

        // A brick with bumps left gives its own item once the mini has grown.
        GameObject.Find("itemBrick1").GetComponent<BlockController>().bumpableCnt = 2;
        // The first bump gives the mini a potion. After collecting it the player has grown, so the
        // second bump gives the brick's own carrot.
        Program.Bump("itemBrick1");
        Program.Collect("item_potion");
        Program.Bump("itemBrick1");
        Assert.False(Gone("item_carrot"));
    }

    [Fact]
    public void AFrozenStageStopsItemsCoinsAndStools() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        Program.Bump("itemBrick1");
        Program.Teleport(Scenes.StoolX, 2.5f);
        Transform item = GameObject.Find("item_carrot").transform, stool = GameObject.Find("stool").transform;
        SpriteRenderer coin = GameObject.Find("coin0").GetComponent<SpriteRenderer>();
        // While Freezing is on, the item and stool must not move and the coin's sprite must not
        // change. Half a second after it is turned off, the item and the stool must be moving
        // again.
        StageManager.instance.Freezing = true;
        Vector3 itemAt = item.position, stoolAt = stool.position;
        Sprite coinSprite = coin.sprite;
        Engine.RunFor(1f);
        Assert.Equal(itemAt, item.position);
        Assert.Equal(stoolAt, stool.position);
        Assert.Equal(coinSprite, coin.sprite);
        StageManager.instance.Freezing = false;
        Engine.RunFor(0.5f);
        Assert.NotEqual(itemAt, item.position);
        Assert.NotEqual(stoolAt, stool.position);
    }
}
