using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests {
    static StageInfo Saved(int stage, bool cleared, int score = 0) {
        return new StageInfo() { stageName = "w1s" + stage, worldNum = 1, stageNum = stage, unlocked = true, cleared = cleared, score = score };
    }

    // A fresh game with these stages saved and that current stage, loading world 1 as the title's
    // touch would.
    static void World(int curStage, params StageInfo[] saved) {
        Play.Start("title");
        GameMngr.StageInfos.AddRange(saved);
        GameMngr.UpdateCurrentStage(1, curStage);
        SceneManager.LoadScene("world1");
        Engine.Step(2);
    }

    static void EnterAndClear(StageBox box, int score) {
        Assert.True(Program.RunMap(() => box.playerEntered && !PlayerInMap.instance.isInPortal, 15f));
        Program.TapBox(box);
        Assert.True(Engine.RunUntil(() => Play.Scene == box.stageName && StageManager.instance, 5f));
        Engine.RunFor(1f);
        Program.ClearStageAndReturn(score, true);
        Program.PlayClear();
    }

    [Fact]
    public void BoxesShowTheirStateATapWalksToABoxAndOneOnTheBoxEntersIt() {
        World(1, Saved(2, true, 47));
        StageBox first = Program.Box(1), second = Program.Box(2);
        Assert.True(Program.RunMap(() => first.playerEntered, 5f));
        Assert.Equal("stageNumber_right_1", first.stageNumObj.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("stagebox_mountain", first.stageBox.GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(first.score.gameObject.activeSelf);
        Assert.Equal("endingScore_left_4", second.score.GetComponent<ScoreBox>().digitLeft.GetComponent<SpriteRenderer>().sprite.name);
        Assert.False(Program.Box(3).gameObject.activeSelf);

        Program.TapBox(second);
        Assert.True(Program.RunMap(() => second.playerEntered, 5f));
        Assert.Equal("w1s2", GameMngr.CurStageName);
        Program.TapBox(second);
        Assert.True(Engine.RunUntil(() => Play.Scene == "w1s2", 5f));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AClearPlaysOnTheBoxAndUnlocksTheNextBoxItsWayAndThePortal() {
        World(2, Saved(1, true, 50), Saved(2, false));
        EnterAndClear(Program.Box(2), 70);
        StageBox second = Program.Box(2), third = Program.Box(3);
        StagePortal canon = GameObject.Find("canonPortal").GetComponent<StagePortal>();
        Assert.True(second.candyShade.gameObject.activeSelf && second.candyPurple.gameObject.activeSelf);
        Assert.InRange(second.score.localPosition.y, 0.04f, 0.07f);
        Assert.True(third.gameObject.activeSelf && third.GetStageInfo.unlocked && third.way.GetComponent<StageWay>().wayBuilt);
        Assert.True(canon.IsPortalActive && canon.fakeStage.gameObject.activeSelf);
        Assert.False(PlayerInMap.instance.LockUserInputMove);
        Assert.Empty(Engine.Exceptions);
    }
}
