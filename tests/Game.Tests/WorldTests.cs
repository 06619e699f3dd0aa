/*
 * Tests of the world map. World starts the title scene, appends saved StageInfos to GameMngr, sets
 * the current stage and loads world1, and most tests begin this way. Restart saves and reloads a
 * world through Program.Load, so later checks read back what the save kept. EnterAndClear walks
 * onto a box, enters its stage and clears it. The tests then check box sprites, taps, portals,
 * world change triggers, the map camera, reloaded progress and input locks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests : GameTest {
    /// <summary>
    /// Builds one unlocked stage entry, for example Saved(2, true, 47) gives "w1s2", world 1, stage
    /// 2, cleared, score 47.
    /// </summary>
    internal static StageInfo Saved(int stage, bool cleared, int score = 0, int world = 1) {
        return new StageInfo() { stageName = "w" + world + "s" + stage, worldNum = world, stageNum = stage, unlocked = true, cleared = cleared, score = score };
    }

    // A fresh game with these stages saved and that current stage, loading world 1 as the title's
    // touch would.
    internal static void World(int curStage, params StageInfo[] saved) {
        Play.Start("title");
        // Stages are appended after the title starts and before world1 loads, so world1 finds them
        // when it loads.
        GameMngr.StageInfos.AddRange(saved);
        GameMngr.UpdateCurrentStage(1, curStage);
        SceneManager.LoadScene("world1");
        // SceneManager.LoadScene finishes on a later frame, so two steps are run before any test
        // looks at the world.
        Engine.Step(2);
    }

    // The game started again, from what it saved.
    static void Restart(string world = "world1") {
        // Saving before the load is what lets changes made in the test, such as the unlock set by
        // hand below, survive the restart.
        GameMngr.Save();
        Program.Load(world);
        Engine.Step();
    }

    // Walks onto the box, enters its stage and clears it through its clear trigger.
    internal static void EnterAndClear(StageBox box) {
        // The player must be standing on the box and out of any portal before the stage is
        // entered, and the loaded scene must carry the box's stageName.
        Assert.True(Program.RunMap(() => box.playerEntered && !PlayerInMap.instance.isInPortal, 15f));
        Program.EnterStage(box.StageNum);
        Assert.Equal(box.stageName, Play.Scene);
        Program.ClearThroughTrigger();
        Program.PlayClear();
    }

    [Fact]
    public void BoxesShowTheirStateATapWalksToABoxAndOneOnTheBoxEntersIt() {
        // Stage 1 has no saved entry here, so its score stays hidden; box 2's score of 47 shows 4
        // in its left digit; box 3 has no entry and stays inactive.
        World(1, Saved(2, true, 47));
        StageBox first = Program.Box(1), second = Program.Box(2);
        Assert.True(Program.RunMap(() => first.playerEntered, 5f));
        Assert.Equal("stageNumber_right_1", first.stageNumObj.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("stagebox_mountain", first.stageBox.GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(first.score.gameObject.activeSelf);
        Assert.Equal("endingScore_left_4", second.score.GetComponent<ScoreBox>().digitLeft.GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(Program.Box(3).gameObject.activeSelf);

        // The first tap walks the player to box 2 and makes it the current stage; a second tap
        // while standing on it loads w1s2.
        Program.TapBox(second);
        Assert.True(Program.RunMap(() => second.playerEntered, 5f));
        Assert.Equal("w1s2", GameMngr.CurStageName);
        Program.TapBox(second);
        Assert.True(Engine.RunUntil(() => Play.Scene == "w1s2", 5f));
    }

    [Fact]
    public void ATapOnTheCurrentBoxWalksThePlayerBackOntoItAndOnlyOnItEntersTheStage() {
        World(3, Saved(1, true), Saved(2, true), Saved(3, true));
        PlayerInMap player = PlayerInMap.instance;
        StageBox third = Program.Box(3);
        Assert.True(Program.RunMap(() => third.playerEntered && !player.isInPortal, 15f));
        // A box on another floor: the player walks along its own floor, the current box stays.
        Program.TapBox(Program.Box(1));
        Program.RunMap(() => !player.IsMoving, 10f);
        // The player ends up on floor 1, w1s3 stays current and box 3 no longer reports the player
        // on it.
        Assert.Equal(new object[] { 1, "w1s3", false }, new object[] { player.PlayerFloor, GameMngr.CurStageName, third.playerEntered });
        Program.TapBox(third);
        // Tapping box 3 walks the player back onto it without leaving the world; only the next
        // tap, made while standing on it, enters w1s3.
        Assert.True(Program.RunMap(() => third.playerEntered, 10f));
        Assert.Equal("world1", Play.Scene);
        Program.TapBox(third);
        Assert.True(Engine.RunUntil(() => Play.Scene == "w1s3", 5f));
    }

    [Fact]
    public void AClearPlaysOnTheBoxAndUnlocksTheNextBoxItsWayAndThePortal() {
        // Stage 2 is saved as not yet cleared and is cleared through its trigger, which should
        // shade box 2, open box 3 and its built way, and activate the cannon portal with its fake
        // stage.
        World(2, Saved(1, true, 50), Saved(2, false));
        EnterAndClear(Program.Box(2));
        StageBox second = Program.Box(2), third = Program.Box(3);
        StagePortal canon = GameObject.Find("canonPortal").GetComponent<StagePortal>();
        Assert.True(second.GetStageInfo.cleared && second.candyShade.gameObject.activeSelf);
        Assert.True(third.gameObject.activeSelf && third.GetStageInfo.unlocked && third.way.GetComponent<StageWay>().wayBuilt);
        Assert.True(canon.IsPortalActive && canon.fakeStage.gameObject.activeSelf);
        Assert.False(PlayerInMap.instance.LockUserInputMove);
    }

    [Fact]
    public void AnOpenPortalCarriesThePlayerToTheNextBoxAndAClosedOneDoesNothing() {
        World(2, Saved(1, true), Saved(2, false));
        PlayerInMap player = PlayerInMap.instance;
        StagePortal canon = GameObject.Find("canonPortal").GetComponent<StagePortal>();
        Assert.True(Program.RunMap(() => Program.Box(2).playerEntered, 10f));
        // While w1s3 is still locked, walking to x 16 leaves the cannon portal closed and the
        // player on floor 0.
        player.GoMoveTo(new Vector3(16f, 0f));
        Program.RunMap(() => !player.IsMoving, 5f);
        Assert.False(canon.IsPortalActive || player.isInPortal);
        Assert.Equal(0, player.PlayerFloor);

        // Unlocking w1s3 by hand and then restarting opens the portal for the run below.
        WorldManager.instance.GetStageInfo("w1s3").unlocked = true;
        Restart();
        player = PlayerInMap.instance;
        Assert.True(Program.RunMap(() => Program.Box(2).playerEntered, 10f));
        // The vine ladder, open since the start, stands grown.
        Assert.Equal(17, GameObject.Find("vineLadderPortalTrigger").GetComponentsInChildren<LadderBrick>().Length);
        // A tap on box 3 takes the player through the portal onto floor 1 and makes w1s3 current.
        Program.TapBox(Program.Box(3));
        Assert.True(Program.RunMap(() => Program.Box(3).playerEntered && !player.isInPortal, 10f));
        Assert.Equal(1, player.PlayerFloor);
        Assert.Equal("w1s3", GameMngr.CurStageName);

        // The vine ladder left of stage 1 climbs to the sky floor and on to stage 3.
        GameMngr.UpdateCurrentStage(1, 1);
        Restart();
        player = PlayerInMap.instance;
        Assert.True(Program.RunMap(() => Program.Box(1).playerEntered, 10f));
        // Walking to x -10 reaches the vine ladder, which carries the player on to box 3.
        player.GoMoveTo(new Vector3(-10f, 0f));
        Assert.True(Program.RunMap(() => Program.Box(3).playerEntered && !player.isInPortal, 15f));
        Assert.Equal("w1s3", GameMngr.CurStageName);

        // World 2: the hole in the sky down to stage 2, then from there the log path on the right
        // or the propeller cliff on the left down to stage 3 underground; a used portal closes.
        GameMngr.StageInfos.AddRange(new[] { Saved(2, false, 0, 2), Saved(3, false, 0, 2) });
        // The current stage is set back to w2s1 here and again at the end of each pass, so both
        // walks start from box 1.
        GameMngr.UpdateCurrentStage(2, 1);
        foreach (string walk in new[] { "logpath", "propellerCliff" }) {
            Restart("world2");
            player = PlayerInMap.instance;
            Assert.True(Program.RunMap(() => Program.Box(1).playerEntered, 10f));
            Program.TapBox(Program.Box(2));
            Assert.True(Program.RunMap(() => Program.Box(2).playerEntered && !player.isInPortal, 15f));
            // Box 2 of world 2 lies on floor 0, and the hole portal is closed once it has been
            // used.
            Assert.Equal(new object[] { 0, "w2s2", false }, new object[] { player.PlayerFloor, GameMngr.CurStageName, GameObject.Find("holePortal").GetComponent<StagePortal>().IsPortalActive });
            // x 20 leads to the log path and x -4 to the propeller cliff; both must end on box 3
            // on floor -1 with that walk's portal closed.
            player.GoMoveTo(new Vector3(walk == "logpath" ? 20f : -4f, 0f));
            Assert.True(Program.RunMap(() => Program.Box(3).playerEntered && !player.isInPortal, 15f));
            Assert.Equal(new object[] { -1, "w2s3", false }, new object[] { player.PlayerFloor, GameMngr.CurStageName, GameObject.Find(walk + "Portal").GetComponent<StagePortal>().IsPortalActive });
            GameMngr.UpdateCurrentStage(2, 1);
        }
    }

    [Fact]
    public void AClearedBossBoxOpensTheWorldChangeToTheNextWorld() {
        // Stage 3 saved as cleared with a score makes the next-world trigger active as soon as the
        // world loads.
        World(3, Saved(1, true), Saved(2, true), Saved(3, true, 30));
        PlayerInMap player = PlayerInMap.instance;
        WorldChangeTrigger next = GameObject.Find("nextWorld").GetComponent<WorldChangeTrigger>();
        Assert.True(next.IsActive);
        Assert.True(Program.RunMap(() => Program.Box(3).playerEntered && !player.isInPortal, 15f));
        // A tap where the way to the next world ends walks the player onto the trigger.
        Program.Click(next.transform.position);
        Assert.True(Engine.RunUntil(() => Play.Scene == "world2", 5f));
        // Arriving in world 2 makes its first stage current.
        Assert.Equal("w2s1", GameMngr.CurStageName);

        // Back: standing on stage 1 opens the trigger to world 1, which starts at its last box.
        Engine.Step();
        WorldChangeTrigger prv = GameObject.Find("prvWorld").GetComponent<WorldChangeTrigger>();
        // The way back is closed on arrival and opens only once the map run has the player
        // standing on stage 1.
        Assert.False(prv.IsActive);
        Assert.True(Program.RunMap(() => prv.IsActive, 10f));
        Program.Click(prv.transform.position);
        Assert.True(Engine.RunUntil(() => Play.Scene == "world1", 5f));
        Assert.Equal("w1s3", GameMngr.CurStageName);
        // Box(3) is tested before its fields because the box may not exist yet right after the
        // scene change.
        Assert.True(Program.RunMap(() => Program.Box(3) && Program.Box(3).playerEntered && !PlayerInMap.instance.isInPortal, 15f));
    }

    [Fact]
    public void TheMapCameraStartsOnTheBoxFollowsAcrossFloorsAndASwipeScrollsItWithinItsLimits() {
        // The camera starts over box 2, between x 5 and 6.
        World(2, Saved(1, true), Saved(2, true), Saved(3, false));
        CameraFollowInMap cam = WorldManager.instance.cameraFollow;
        Assert.InRange(cam.transform.position.x, 5f, 6f);
        // A swipe from 90% of the width to the left edge scrolls the camera right; the second one
        // stops at MaxX, and the two swipes the other way stop at MinX.
        Program.Swipe(new Vector2(Screen.width * 0.9f, Screen.height * 0.3f), new Vector2(0f, Screen.height * 0.3f), 5);
        Engine.RunFor(2f);
        Assert.InRange(cam.transform.position.x, 20f, 22f);
        Program.Swipe(new Vector2(Screen.width * 0.9f, Screen.height * 0.3f), new Vector2(0f, Screen.height * 0.3f), 5);
        Engine.RunFor(2f);
        Assert.InRange(cam.transform.position.x, cam.MaxX - 0.2f, cam.MaxX);
        Program.Swipe(new Vector2(0f, Screen.height * 0.3f), new Vector2(Screen.width, Screen.height * 0.3f), 5);
        Engine.RunFor(2f);
        Program.Swipe(new Vector2(0f, Screen.height * 0.3f), new Vector2(Screen.width, Screen.height * 0.3f), 5);
        Engine.RunFor(2f);
        Assert.InRange(cam.transform.position.x, cam.MinX, cam.MinX + 0.2f);
        Program.TapBox(Program.Box(3));
        Assert.True(Program.RunMap(() => Program.Box(3).playerEntered && !PlayerInMap.instance.isInPortal, 15f));
        Engine.RunFor(2f);
        // After walking to box 3, the camera's y equals floor 1's minimum y, and x follows the
        // player to between 20 and 23.
        Assert.Equal(cam.GetMinXandY(1).y, cam.transform.position.y);
        Assert.InRange(cam.transform.position.x, 20f, 23f);
        Assert.Equal("map_sky_1_0", GameObject.Find("map_sky").GetComponent<SpriteRenderer>().sprite.name);
        // No StageBoxInEditor component is present on the box during play.
        Assert.Null(Program.Box(1).GetComponent<StageBoxInEditor>());
        // A map camera whose player has no anchor runs on without one.
        PlayerInMap.instance.cameraFollowAnchor = null;
        new GameObject("camNoAnchor").AddComponent<CameraFollowInMap>();
        Engine.Step(2);
    }

    [Fact]
    public void ANewRunLoadsTheSavedBoxesScoresLivesAndCurrentStage() {
        // Stage 1 is saved with a score of 64 and stage 2 is cleared in play; after the restart
        // both scores show, box 3 is unlocked and active, the lives total is 3 after a change of
        // -2, and w1s2 is still current.
        World(2, Saved(1, true, 64), Saved(2, false));
        EnterAndClear(Program.Box(2));
        GameMngr.AddLife(-2);
        Restart();
        Assert.True(Program.Box(2).GetStageInfo.cleared && Program.Box(3).GetStageInfo.unlocked && Program.Box(3).gameObject.activeSelf);
        Assert.Equal(64, Program.Box(1).GetStageInfo.scoreMax);
        Assert.True(Program.Box(1).score.gameObject.activeSelf && Program.Box(2).score.gameObject.activeSelf);
        Assert.Equal(3, GameMngr.PlayerLife);
        Assert.Equal("w1s2", GameMngr.CurStageName);
    }

    [Fact]
    public void TapsOnALockedBoxWhileLockedOrJustAfterAStageDoNothing() {
        // With nothing saved, box 2 is locked, so tapping it leaves the player standing still.
        World(1);
        StageBox first = Program.Box(1), second = Program.Box(2);
        Assert.True(Program.RunMap(() => first.playerEntered, 5f));
        Program.TapBox(second);
        Engine.RunFor(0.5f);
        Assert.False(PlayerInMap.instance.IsMoving);
        // While LockUserInputMove is set, a tap on the current box does not enter its stage.
        PlayerInMap.instance.LockUserInputMove = true;
        Program.TapBox(first);
        Engine.RunFor(1f);
        Assert.Equal("world1", Play.Scene);
        PlayerInMap.instance.LockUserInputMove = false;
        // SetTouchLockTimer blocks taps for touchLockTime; once that time has run out, the same
        // tap enters w1s1.
        WorldManager.instance.SetTouchLockTimer();
        Program.TapBox(first);
        Engine.RunFor(1f);
        Assert.Equal("world1", Play.Scene);
        Engine.RunFor(WorldManager.instance.touchLockTime);
        Program.TapBox(first);
        Assert.True(Engine.RunUntil(() => Play.Scene == "w1s1", 5f));
    }

}
