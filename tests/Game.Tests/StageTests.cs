/*
 * Each test starts a stage with one player form through Play.Stage, drives keys through
 * Program.Hold and Input.SetKey, advances time with Engine, and then checks the PlayerController's
 * position, velocity, move state, colliders and animator flags. Within a test the steps run in
 * order, so each check starts from wherever the steps before it left the player.
 */
using UnityEngine;
using Xunit;

public class StageTests : GameTest {
    [Fact]
    public void KeysWalkRunJumpAndSit() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        Assert.True(player.Grounded);

        // The x of what Hold returns is used as a speed: this walk value is the baseline that the
        // run below must beat by more than 2.
        float walk = Program.Hold(1.5f, KeyCode.RightArrow).x;
        Assert.True(player.transform.position.x > 4f && player.FacingRight);
        // A short press to the left is enough to turn the player around.
        Program.Hold(0.4f, KeyCode.LeftArrow);
        Assert.False(player.FacingRight);
        float run = Program.Hold(1.5f, KeyCode.RightArrow, KeyCode.F).x;
        Assert.True(run > walk + 2f);

        Engine.RunFor(1f);
        // Jump height depends on how long Space is held: a 0.6 s hold must rise more than one unit
        // above this 0.02 s tap, and the player must be grounded again in between.
        float tap = Program.JumpHeight(0.02f);
        Assert.True(player.Grounded);
        Assert.True(Program.JumpHeight(0.6f) > tap + 1f);

        // Sitting disables the head collider and sets the head animator's SitDown flag; two steps
        // after the key is released the collider is back on.
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Step(2);
        Assert.False(player.HeadCollider.enabled);
        Assert.True(player.Head.GetComponent<Animator>().GetBool("SitDown"));
        Input.SetKey(KeyCode.DownArrow, false);
        Engine.Step(2);
        Assert.True(player.HeadCollider.enabled);
    }

    [Fact]
    public void KeysClimbTheSlopeLandOnThePlatformAndWallJump() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        Program.Teleport(17f, 0.7f);
        // Starting at x 17, 4.5 s of walking right carries the player up the slope.
        Program.Hold(4.5f, KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        // On the ledge at the top of the slope, whose top is at y 3.
        Assert.InRange(player.FootSlopeCollider.bounds.min.y, 2.95f, 3.05f);

        // From x 10, a 0.6 s jump lands on the same ledge top, within 0.05 of y 3.
        Program.Teleport(10f, 0.7f);
        Program.JumpHeight(0.6f);
        Assert.InRange(player.FootSlopeCollider.bounds.min.y, 2.95f, 3.05f);

        // The effects volume is set before the slide starts so the slide sound's volume can be
        // checked against exactly 0.5 below.
        GameMngr.EfxVolumn = 0.5f;
        Program.Teleport(38.5f, 8f, 0f);
        Input.SetKey(KeyCode.RightArrow, true);
        // Holding right into the wall must start a wall slide within 3 s.
        Assert.True(Engine.RunUntil(() => player.SlidingWall, 3f));
        Engine.RunFor(0.3f);
        // Slowed by the wall: well under the free fall speed after as long.
        Assert.InRange(player.Velocity.y, -4f, 0f);
        // The slide spawns smoke as children of RedySmoke.
        Assert.True(GameObject.Find("RedySmoke").transform.childCount > 0);
        AudioSource slideSound = GameObject.Find("slidingWallSmoke").GetComponent<AudioSource>();
        Assert.True(slideSound.isPlaying);
        Assert.Equal(0.5f, slideSound.volume);
        // A pause holds the slide sound until play resumes.
        GameMngr.PauseGame();
        Engine.Step();
        // RunUntil returns false when its condition stays unmet for 0.1 s, so the sound stays
        // stopped while the game is paused.
        Assert.False(Engine.RunUntil(() => slideSound.isPlaying, 0.1f));
        GameMngr.ResumeGame();
        Engine.Step();
        Assert.True(slideSound.isPlaying);
        Assert.True(player.Body.GetComponent<Animator>().GetBool("SlidingWall"));
        // Space held for one capture frame, with right then released, must turn the slide into a
        // wall jump that moves left and faces left.
        Program.Hold(Time.captureDeltaTime, KeyCode.Space);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.RunFor(0.2f);
        Assert.Equal(PlayerMoveState.wallJump, player.MoveState);
        Assert.True(player.Velocity.x < 0f && !player.FacingRight);
    }

    [Fact]
    public void OnlyTheRabbitJumpsAgainInTheAir() {
        // Each form gets a fresh stage: the rabbit is expected to gain more than 3 in vertical
        // speed from a second press in mid-air, and the girl is not.
        foreach (PlayerCharacterState form in new[] { PlayerCharacterState.rabbit, PlayerCharacterState.girl }) {
            PlayerController player = Play.Stage(form);
            Program.Hold(0.3f, KeyCode.Space);
            Engine.Step(3);
            float before = player.Velocity.y;
            Program.Hold(0.05f, KeyCode.Space);
            Assert.Equal(form == PlayerCharacterState.rabbit, player.Velocity.y > before + 3f);
        }
    }

    [Fact]
    public void WalkingStaysNearTheWalkCap() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        float top = Program.Hold(3f, KeyCode.RightArrow).x;
        // Force is added only under the cap: at most two frames of force pass it in one step.
        float oneStep = 2f * player.movementForce * Time.fixedDeltaTime;
        // The allowed overshoot is twice force times the fixed step; with a force of 10 and a step
        // of 0.02 it is 0.4 above walkMaxSpeed.
        Assert.InRange(top, player.walkMaxSpeed, player.walkMaxSpeed + oneStep);
    }

    [Fact]
    public void LandingResetsTheJump() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        float first = Program.JumpHeight(0.3f);
        // Landing returns the move state to idle, so a second jump held just as long reaches the
        // first height within 0.1.
        Assert.Equal(PlayerMoveState.idle, player.MoveState);
        Assert.InRange(Program.JumpHeight(0.3f), first - 0.1f, first + 0.1f);
    }

    [Fact]
    public void TheMiniCannotSit() {
        PlayerController player = Play.Stage(PlayerCharacterState.mini);
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Step(2);
        // For the mini form the down key leaves the head collider on.
        Assert.True(player.HeadCollider.enabled);
    }

    [Fact]
    public void FreezingStopsThePlayerAndKeepsItsSpeed() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        Program.Hold(1f, KeyCode.RightArrow);
        float speed = player.Velocity.x;
        // While frozen, held keys move the player not at all; within three steps of unfreezing,
        // the speed is back above half of what it was before the freeze.
        StageManager.instance.Freezing = true;
        float x = player.transform.position.x;
        Program.Hold(1f, KeyCode.RightArrow, KeyCode.Space);
        Assert.Equal(x, player.transform.position.x);
        StageManager.instance.Freezing = false;
        Engine.Step(3);
        Assert.True(player.Velocity.x > speed * 0.5f);
    }
}
