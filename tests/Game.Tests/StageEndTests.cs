/*
 * Drives stage w1s1 and the world1 map through the Program, Engine and Play helpers, stepping
 * simulated time and asserting on the player, the saved stage info and the active scene. Tests set
 * up in one of two ways: NewGame loads the map with a fresh save and walks onto box 1, while
 * LaterPlay starts the stage directly. LaterPlay with fresh false keeps the save, so values such
 * as scoreMax carry over between plays in one test. Through GameTest, any exception the game's
 * code logs fails the test when it ends.
 */
using UnityEngine;
using Xunit;

public class StageEndTests : GameTest {
    // A new game on the map of world 1, the player on the first box.
    static void NewGame() {
        Play.Start("world1");
        Engine.RunFor(0.5f);
        // The result is asserted, so a player who never reaches box 1 within 5 seconds fails here,
        // not in a later step.
        Assert.True(Engine.RunUntil(() => Program.Box(1).playerEntered, 5f));
    }

    // Starts stage w1s1 as on a later play, so that its help does not open; the save is kept
    // unless fresh.
    static PlayerController LaterPlay(PlayerCharacterState form, bool fresh = true) {
        if (fresh)
            Play.Stage(form);
        else
            Program.StartStage(form);
        // This is set after the stage has started, on the stage info that StageInfoOf returns.
        Program.StageInfoOf("w1s1").playtimes = 1;
        return PlayerController.instance;
    }

    [Fact]
    public void TheStoneScoresClearsTheStageAndTheMapLiftsTheScoreAndUnlocksTheNext() {
        NewGame();
        Program.EnterStage(1);
        PlayerController player = PlayerController.instance;
        // This is the same setting as in LaterPlay, made here after entering the stage from the
        // map.
        Program.StageInfoOf("w1s1").playtimes = 1;
        Program.Teleport(Scenes.CandyX - 1.5f, 0.7f);
        Program.Hold(1f, KeyCode.RightArrow);
        int lives = GameMngr.PlayerLife;
        // The returned speeds.y must beat runMaxSpeed by more than 1, so the stone is reached
        // faster than plain running.
        Vector2 speeds = Program.RunAndJump(Scenes.LogExitX + 1f, true, Program.RunJumpX);
        Assert.True(speeds.y > player.runMaxSpeed + 1f);
        Assert.True(Engine.RunUntil(() => player.Score > 0, 3f));
        Assert.Equal(100, player.Score);
        Assert.Equal("endingScore_100", GameObject.Find("scoreCenter").GetComponent<SpriteRenderer>().sprite.name);
        // The first 100 adds exactly one life. The last play of the score test checks that a
        // second 100 adds none.
        Assert.Equal(lives + 1, GameMngr.PlayerLife);
        StageInfo info = Program.StageInfoOf("w1s1");
        Assert.True(info.cleared && info.cottoncandyCompleted);
        Assert.Equal(100, info.scoreMax);

        // Stage 1 shows an interstitial on the way back.
        Assert.True(Engine.RunUntil(() => Play.Scene == "world1", 10f));
        Assert.True(WorldManager.instance.IsStageDirty && WorldManager.instance.LiftScore);
        // The map scene has just loaded with both flags set. One step runs before PlayClear checks
        // the box score and the unlock.
        Engine.Step();
        Program.PlayClear();
        Assert.True(Program.Box(1).score.gameObject.activeSelf);
        Assert.True(Program.Box(2).GetStageInfo.unlocked);

        // The clear trigger clears and ends the stage without a score.
        Program.EnterStage(1);
        Program.ClearThroughTrigger();
        Assert.Equal("world1", Play.Scene);
        info = Program.StageInfoOf("w1s1");
        // The count is 2: one clear by the stone and one by the trigger. scoreMax stays 100
        // because the trigger gives no score.
        Assert.Equal(2, info.clearTimes);
        Assert.Equal(100, info.scoreMax);
    }

    [Fact]
    public void AWarpPipeTakesThePlayerToItsExitAndALogPathCarriesItThrough() {
        PlayerController player = LaterPlay(PlayerCharacterState.girl);
        Program.Teleport(Scenes.WarpInX, 4f, 0f);
        // While warping the player's rigidbody is not simulated and GUI.color alpha is near 1. One
        // second after the warp ends, alpha is back to 0.
        Assert.True(Engine.RunUntil(() => !player.Rb2dSimulated, 3f));
        Assert.True(GUI.color.a > 0.9f);
        Assert.Equal(Scenes.WarpOutX, player.transform.position.x, 2);
        Assert.True(Engine.RunUntil(() => player.Velocity.y > 5f, 3f));
        Assert.True(Engine.RunUntil(() => !player.IsWarping, 3f));
        Engine.RunFor(1f);
        Assert.Equal(0f, GUI.color.a, 2);

        Program.Teleport(Scenes.LogPathX - 2f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.True(Engine.RunUntil(() => player.IsOnLogPath, 3f));
        Input.SetKey(KeyCode.RightArrow, false);
        float top = 0f;
        // top keeps the highest y seen. The condition passes only once y has been above 0 and the
        // player has left the log path, so top then holds the peak of the ride.
        Assert.True(Engine.RunUntil(() => (top = Mathf.Max(top, player.transform.position.y)) > 0f && !player.IsOnLogPath, 10f));
        Assert.True(top > 2.5f);
        Assert.True(player.transform.position.x > Scenes.LogWallX + 1f);
        Assert.Equal(RigidbodyType2D.Dynamic, player.Rb2dBodyType);

        // A log path without an exit trigger carries the player in all the same.
        GameObject.Find("logPath").GetComponent<LogPathEntree>().exitTrigger = null;
        Program.Teleport(Scenes.LogPathX - 2f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.True(Engine.RunUntil(() => player.transform.position.y > 2.5f, 5f));
    }

    [Fact]
    public void HelpOpensPausedOnTheFirstPlayOnlyAndTurnsPages() {
        NewGame();
        Program.EnterStage(1);
        PlayerController player = PlayerController.instance;
        // With popupPage set to 2, the first page shown is "help_1".
        GameObject.Find("HelpTrigger").GetComponent<HelpTrigger>().popupPage = 2;
        Program.Teleport(Scenes.HelpX - 2f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.True(Engine.RunUntil(() => !GameMngr.IsPlaying, 3f));
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Step();
        Assert.Equal("help_1", Program.HelpPage());
        Program.ClickUi("btnHelpPage1");
        Assert.Equal("help_0", Program.HelpPage());
        Program.ClickUi("btnHelpPage2");
        Assert.Equal("help_1", Program.HelpPage());
        // A swipe to the right, from x 500 to 1500, turns back one page, from help_1 to help_0.
        Program.Swipe(new Vector2(500f, 540f), new Vector2(1500f, 540f), 10);
        Assert.Equal("help_0", Program.HelpPage());
        Program.ClickUi("btnHelpClose");
        Assert.True(GameMngr.IsPlaying);
        Assert.False(Program.Shown("helpPanel"));

        // On the second entry the help panel stays shut and play goes on, even though playtimes
        // was not set by hand.
        Program.ClearThroughTrigger();
        Program.PlayClear();
        Program.EnterStage(1);
        Program.Teleport(Scenes.HelpX - 1f, 0.7f);
        Program.Hold(1f, KeyCode.RightArrow);
        Assert.True(GameMngr.IsPlaying);
        Assert.False(Program.Shown("helpPanel"));
    }

    // Hits the stone straight from below at x and returns the score once it shows.
    static int StandingHit(float x) {
        Program.Teleport(x, 0.7f);
        Program.Hold(0.3f, KeyCode.Space);
        Assert.True(Engine.RunUntil(() => PlayerController.instance.Score > 0, 3f));
        return PlayerController.instance.Score;
    }

    [Fact]
    public void TheScoreAddsCandiesSpeedAndNearnessABetterOneOnlyIsBestAndOnlyAFirst100GivesALife() {
        // The stone's centre is 0.28 right of its collider's; within a head half-width it is all 39.
        LaterPlay(PlayerCharacterState.girl);
        Assert.Equal(39, StandingHit(Scenes.StoneX + 0.28f));
        Assert.Equal(39, Program.StageInfoOf("w1s1").scoreMax);

        // One candy is 7; half a unit outside the centre's zone is 23 bands of 0.0213 off 39.
        PlayerController player = LaterPlay(PlayerCharacterState.girl, false);
        player.SetCottoncandy(0, true);
        // Here 0.28 reaches the centre, 0.3 the edge of its zone, and 0.5 goes beyond it. Nearness
        // gives 39 − 23 = 16, and the one candy adds 7, for 23.
        Assert.Equal(7 + 16, StandingHit(Scenes.StoneX + 0.28f + 0.3f + 0.5f));
        StageInfo info = Program.StageInfoOf("w1s1");
        // score is this play's 23. scoreMax keeps the earlier 39 because 23 is lower.
        Assert.Equal(23, info.score);
        Assert.Equal(39, info.scoreMax);

        // A second 100 gives no life.
        player = LaterPlay(PlayerCharacterState.girl, false);
        // Presetting scoreMax to 100 makes the coming 100 a second one.
        Program.StageInfoOf("w1s1").scoreMax = 100;
        for (int i = 0; i < 3; i++)
            player.SetCottoncandy(i, true);
        int lives = GameMngr.PlayerLife;
        // All three candies plus the run-and-jump speed reach 100.
        Program.RunAndJump(Scenes.LogExitX + 1f, true, Program.RunJumpX);
        Assert.True(Engine.RunUntil(() => player.Score > 0, 3f));
        Assert.Equal(100, player.Score);
        Assert.Equal(lives, GameMngr.PlayerLife);
    }

    [Fact]
    public void AWarpEnteredAgainstItsDirectionDoesNothing() {
        // Rising through the mouth of a pipe that goes down, the player flies on past it.
        PlayerController player = LaterPlay(PlayerCharacterState.girl);
        // The player starts just right of the pipe's mouth, below it at y 2.9, moving up and to
        // the right.
        player.transform.position = new Vector3(Scenes.WarpInX + 0.3f, 2.9f);
        player.Velocity = new Vector2(4f, 6f);
        Engine.RunFor(1.5f);
        Assert.False(player.IsWarping);
        Assert.True(player.Grounded);
        // The player has landed, grounded past the pipe and below y 1, with no warp started.
        Assert.True(player.transform.position.x > Scenes.WarpInX + 1f && player.transform.position.y < 1f);
    }
}
