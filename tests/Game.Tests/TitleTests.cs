using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests : GameTest {
    static Transform Find(string name) {
        GameObject go = GameObject.Find(name);
        return go ? go.transform : null;
    }

    [Fact]
    public void LettersLandThePlayerRunsAndTheButtonWaitsForY() {
        Play.Start("title");
        Transform letterY = Find("titleletter-Y"), targetY = Find("letterTargetPosY");
        Transform witch = Find("Witch");
        PlayerInMap player = PlayerInMap.instance;
        float[] pointX = Array.ConvertAll(new[] { 0, 1, 2 }, i => Find("movePoint" + i).position.x);
        // The top walking speed on the way to each point, then on the run-off after the jump.
        float[] topSpeed = new float[4];
        int point = 0;
        bool jumped = false, buttonBeforeY = false;
        for (int frame = 0; frame < 60 * 25; frame++) {
            Engine.Step();
            if (Find("btnTouch") != null && letterY.position.y - targetY.position.y > 0.001f)
                buttonBeforeY = true;
            if (point < pointX.Length && Mathf.Abs(player.transform.position.x - pointX[point]) < 0.45f)
                point++;
            jumped |= player.isOnJumpTrigger;
            // Away from the last point, where the player still slows down from the former speed.
            float fromLast = point > 0 ? Mathf.Abs(player.transform.position.x - pointX[point - 1]) : 9f;
            if (!player.isOnJumpTrigger && fromLast > 1.5f)
                topSpeed[point] = Mathf.Max(topSpeed[point], Mathf.Abs(player.Velocity.x));
        }

        foreach (string letter in Scenes.Letters) {
            Transform t = Find("titleletter-" + letter), target = Find("letterTargetPos" + letter);
            Assert.InRange(t.position.y - target.position.y, 0f, 0.001f);
            Assert.Equal(target.position.x, t.position.x);
            Assert.Equal(0f, t.rotation.z);
        }
        Assert.False(buttonBeforeY);
        Assert.NotNull(Find("btnTouch"));
        // The points are reached in order, each at its own speed (4, 6, 5); after the jump the
        // player runs off faster, lands at the jump's target, and the witch has flown off the top.
        Assert.Equal(3, point);
        Assert.InRange(topSpeed[0], 3.8f, 4f);
        Assert.InRange(topSpeed[1], 5.7f, 6f);
        Assert.InRange(topSpeed[2], 4.75f, 5f);
        Assert.True(jumped);
        Assert.InRange(topSpeed[3], 9f, 10f);
        Assert.InRange(player.transform.position.x, 11.5f, 12.5f);
        Assert.True(player.IsCollisionBelow);
        Assert.True(witch.position.y > Camera.main.transform.position.y + Camera.main.orthographicSize);
    }

    [Fact]
    public void TouchPlaysTheOpeningOnceAndGoesToTheWorld() {
        Play.Start("title");
        Assert.True(Engine.RunUntil(() => Find("btnTouch") != null, 30f));
        Assert.False(GameMngr.OpeningWatched);

        Program.Click(Find("btnTouch").position);
        Assert.True(Engine.RunUntil(() => Play.Scene == "world1", 5f));
        Assert.True(GameMngr.OpeningWatched);

        // The watched opening is in the save: a new start reads it back.
        Play.Start("title", freshSave: false);
        Assert.True(GameMngr.OpeningWatched);
    }

    [Fact]
    public void ASecondTouchDoesNothing() {
        Play.Start("title");
        Assert.True(Engine.RunUntil(() => Find("btnTouch") != null, 30f));
        int worldLoads = 0;
        SceneManager.sceneLoaded += (scene, mode) => worldLoads += scene.name == "world1" ? 1 : 0;

        Vector3 button = Find("btnTouch").position;
        Program.Click(button);
        Program.Click(button);
        Engine.RunFor(5f);
        Assert.Equal(1, worldLoads);
    }
}
