/*
 * Exercises the on-screen controls and menus: mouse and touch input on the pads, the pad layout
 * editor and its saved positions, music and effects volumes across scenes, and the reward,
 * donation and review panels on the world map. Input is fed through Input.SetMouse and SetTouches
 * or through Program helpers that press pads and UI buttons by name, then the engine is stepped
 * and GameMngr flags, move states and panel visibility are asserted. AdService.NextResult and
 * BillingService.SucceedNextPurchase are set before the click that triggers an ad or a purchase,
 * and they decide its outcome. Tests that change saved values rely on Play starting from a fresh
 * save.
 */
using System.Reflection;
using Services;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest {
    [Fact]
    public void PadsMoveRunClimbJumpAndShootAndTheRunPadDragsOntoJump() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        // Holding the mouse on the left pad for 0.3 s must turn the player left. Releasing it must
        // return the player to idle within one step.
        Input.SetMouse(Program.PadPoint("left"), true);
        Program.Hold(0.3f);
        Assert.False(player.FacingRight);
        Input.SetMouse(Program.PadPoint("left"), false);
        Engine.Step();
        Assert.Equal(PlayerMoveState.idle, player.MoveState);

        float x = player.transform.position.x;
        Program.TouchPads(true, "right", "run");
        // Right and run held together for 1.5 s must give an x in the vector Hold returns of more
        // than walkMaxSpeed + 2, and must move the player more than 4 units.
        Assert.True(Program.Hold(1.5f).x > player.walkMaxSpeed + 2f && player.transform.position.x > x + 4f);
        Program.TouchPads(false, "right", "run");
        Assert.Equal(PlayerMoveState.idle, player.MoveState);

        // Once the vine has grown, pressing the up pad at the ladder brick must start a climb.
        Program.GrowVine();
        Program.Teleport(Scenes.LadderBrickX, 3.7f);
        Program.TouchPads(true, "up");
        Program.Hold(0.3f);
        Assert.Equal(PlayerMoveState.climb, player.MoveState);
        Program.TouchPads(false, "up");

        float y = player.transform.position.y;
        Vector3 home = Program.PadPoint("run");
        GameObject.Find("pad_run").GetComponent<ControllPad>().overlapTriggerType = ControllPad.TriggerTyper.single;
        Program.DragRunPadOntoJump();
        // After the drag, the run pad must sit within 20 of the jump pad. The touch must then
        // count as jump and lift the player more than half a unit.
        Assert.True(Vector3.Distance(Program.PadPoint("run"), Program.PadPoint("jump")) < 20f);
        Assert.True(GameMngr.IsTouchingJump && player.transform.position.y > y + 0.5f);
        // Held on jump, the run pad slides on to touch shoot too.
        Input.SetTouches(new Touch() { fingerId = 0, position = (Program.PadPoint("jump") + Program.PadPoint("shoot")) / 2f, phase = TouchPhase.Moved });
        // Three steps after the touch moves halfway between jump and shoot, both flags must be
        // set, so the pad carries its overlap along as it moves.
        Engine.Step(3);
        Assert.True(GameMngr.IsTouchingJump && GameMngr.IsTouchingShoot);
        Program.TouchPads(false, "jump");
        Engine.RunFor(0.5f);
        Assert.False(GameMngr.IsTouchingJump);
        // Once the touch is released, the run pad must be back within 1 of the point it started
        // from.
        Assert.True(Vector3.Distance(Program.PadPoint("run"), home) < 1f);

        Program.StartStage(PlayerCharacterState.squirrel);
        Program.Teleport(Scenes.AcornWallX - 3f, 0.7f);
        // As the squirrel, a single press and release of the shoot pad must create an acorn.
        Program.TouchPads(true, "shoot");
        Program.TouchPads(false, "shoot");
        Assert.NotNull(GameObject.Find("shootingItem_acorn"));

        // The mouse, pressed off the pads, slides over the left pad on to the right one and is let go there.
        Input.SetMouse(new Vector3(960f, 540f), true);
        // The press starts at screen centre, away from the pads, and slides on from there.
        Engine.Step();
        Input.SetMouse(Program.PadPoint("left"), true);
        Engine.Step(3);
        Input.SetMouse(Program.PadPoint("right"), true);
        Program.Hold(0.3f);
        Input.SetMouse(Program.PadPoint("right"), false);
        Engine.Step(3);
        // After sliding across both pads and letting go on the right one, no pad may stay pressed,
        // so the player ends idle.
        Assert.Equal(PlayerMoveState.idle, PlayerController.instance.MoveState);
    }

    [Fact]
    public void ATouchOverTheUiPressesNoPad() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        // While the options panel is open, a touch on the right pad must not register and the
        // player must stay idle.
        Program.ClickUi("btnOption");
        Program.TouchPads(true, "right");
        Program.Hold(0.5f);
        Assert.False(GameMngr.IsTouchingRight);
        Assert.Equal(PlayerMoveState.idle, player.MoveState);
        Program.TouchPads(false, "right");
        Program.ClickUi("btnOptionClose");
        Program.TouchPads(true, "right");
        // Once the panel is closed, the same touch must set IsTouchingRight again.
        Assert.True(GameMngr.IsTouchingRight);
        Program.TouchPads(false, "right");

        // A finger rests on the option button while another presses a pad, then lifts over the button.
        GameMngr.pointerId = 0;
        // GameMngr.pointerId is set to finger 0, the finger resting on the option button, while
        // finger 1 presses the right pad.
        Touch ui = new Touch() { fingerId = 0, position = GameObject.Find("btnOption").transform.position };
        Input.SetTouches(ui, new Touch() { fingerId = 1, position = Program.PadPoint("right") });
        Engine.Step();
        Assert.True(GameMngr.IsTouchingRight);
        // Finger 1 ends over the button instead of the pad. The player must still come to idle, so
        // the right pad does not stay pressed.
        Input.SetTouches(ui, new Touch() { fingerId = 1, position = ui.position, phase = TouchPhase.Ended });
        Engine.Step();
        Program.TouchPads(false);
        Engine.RunFor(0.5f);
        Assert.Equal(PlayerMoveState.idle, player.MoveState);
    }

    [Fact]
    public void PadLayoutSaveKeepsTheLayoutAndPlacesThePads() {
        Play.Stage(PlayerCharacterState.girl);
        Program.OpenPadLayout();
        // Opening the layout editor hides the options panel and the in-game pad sprites.
        Assert.False(Program.Shown("userOption"));
        Assert.False(GameObject.Find("pad_jump").GetComponent<SpriteRenderer>().enabled);
        Program.DragUi("padUI_jump", new Vector3(3000f, 500f));
        // Clamped to the screen: the image's half width stays inside.
        Assert.Equal(1920f - 65f, GameObject.Find("padUI_jump").transform.position.x, 1);
        Program.DragUi("padUI_jump", new Vector3(1400f, 500f));
        Program.ClickUi("btnSave");
        // Positions are saved as fractions of the 1920-wide screen: 1400 / 1920 is about 0.729,
        // and the jump pad's point turns that back into 1400.
        Assert.Equal(1400f / 1920f, GameMngr.UserPadPosition.jumpX, 3);
        Assert.Equal(1400f, Program.PadPoint("jump").x, 1);
        // Saving must show the options panel again and re-enable the pad sprites.
        Assert.True(Program.Shown("userOption") && GameObject.Find("pad_jump").GetComponent<SpriteRenderer>().enabled);

        Program.StartStage(PlayerCharacterState.girl);
        // A newly started stage must place the jump pad at the saved point in both x and y.
        Assert.Equal(1400f, Program.PadPoint("jump").x, 1);
        Assert.Equal(500f, Program.PadPoint("jump").y, 1);
    }

    [Fact]
    public void ThePadLayoutOpensAndClosesFromTheMapsOptions() {
        Play.Start("world1");
        ButtonSettingManager layout = new GameObject("layout").AddComponent<ButtonSettingManager>();
        // All three button fields share one Button. The manager gets one step before OpenPanel is
        // called.
        layout.btnRevert = layout.btnSave = layout.btnClose = layout.gameObject.AddComponent<UnityEngine.UI.Button>();
        Engine.Step();
        layout.OpenPanel();
        Assert.False(Program.Shown("userOption"));
        layout.btnClose.onClick.Invoke();
        // Closing must show the options panel again with no child panel marked open.
        Assert.True(Program.Shown("userOption") && !UserMenu.instance.UserOptionMngr.IsChildPanelOpened);
    }

    [Fact]
    public void SaveKeepsTheUnmovedPadsAndRevertBringsTheDefaultsBack() {
        Play.Stage(PlayerCharacterState.girl);
        Program.OpenPadLayout();
        Program.DragUi("padUI_left", new Vector3(300f, 600f));
        Program.ClickUi("btnSave");
        SaveInfo.PadPosition init = GameMngr.GetInitPadPosition;
        // Only the dragged left pad's y may differ from the defaults. Shoot x and down y must keep
        // their initial values to four decimals.
        Assert.NotEqual(init.dirLeftY, GameMngr.UserPadPosition.dirLeftY, 2);
        Assert.Equal(init.shootX, GameMngr.UserPadPosition.shootX, 4);
        Assert.Equal(init.dirDownY, GameMngr.UserPadPosition.dirDownY, 4);

        Program.OpenPadLayout();
        Program.ClickUi("btnRevert");
        Program.ClickUi("btnSave");
        // Revert followed by Save must restore every public field of PadPosition. Reflection means
        // any field added later is compared too, but each one is cast to float, so this test
        // assumes all of them are floats.
        foreach (FieldInfo field in typeof(SaveInfo.PadPosition).GetFields())
            Assert.Equal((float)field.GetValue(init), (float)field.GetValue(GameMngr.UserPadPosition), 4);
    }

    [Fact]
    public void MusicFollowsTheScenesAndTheOptionsSetTheSavedVolumes() {
        Play.Start("title");
        Engine.RunFor(1.5f);
        AudioSource bgm = SoundManager.instance.bgmSource;
        // After 1.5 s on the title, the first world music clip must be playing at full volume.
        Assert.True(bgm.isPlaying && bgm.clip == SoundInventory.instance.bgm_world[0].clip && bgm.volume == 1f);
        GameMngr.GoWorld();
        // GoWorld must first fade the music below 0.02, and then world1 must be active with the
        // volume back to 1.
        Assert.True(Engine.RunUntil(() => bgm.volume < 0.02f, 2f));
        Assert.True(Engine.RunUntil(() => Play.Scene == "world1" && bgm.volume >= 1f, 3f));

        Program.ClickUi("btnOption");
        Program.ClickSlider("bgmSlider", 0.3f);
        Program.ClickSlider("efxSlider", 0.6f);
        Program.ClickUi("btnMuteEfx");
        // The sliders set the music to 0.3 and the effects to 0.6. The mute button mutes only the
        // effects source.
        Assert.Equal(0.3f, bgm.volume, 2);
        Assert.Equal(0.6f, SoundManager.instance.efxSource.volume, 2);
        Assert.True(SoundManager.instance.efxSource.mute && !bgm.mute);

        Program.StartStage(PlayerCharacterState.girl);
        Engine.RunFor(1.5f);
        bgm = SoundManager.instance.bgmSource;
        // The stage music is picked by theme, indexed by the theme value minus one, so the
        // mountain stage uses bgm_stage[mountain - 1]. The volume and mute set on the map must
        // carry over.
        Assert.True(bgm.isPlaying && bgm.clip == SoundInventory.instance.bgm_stage[(int)StageTheme.mountain - 1].clip);
        Assert.Equal(0.3f, bgm.volume, 2);
        Assert.True(SoundManager.instance.efxSource.mute);
        // The options open with the saved volumes.
        Program.ClickUi("btnOption");
        // The reopened options must show the saved slider values 0.3 and 0.6.
        Assert.Equal(new[] { 0.3f, 0.6f }, new[] { GameObject.Find("bgmSlider").GetComponent<UnityEngine.UI.Slider>().value, GameObject.Find("efxSlider").GetComponent<UnityEngine.UI.Slider>().value });
    }

    [Fact]
    public void TheOneUpBoxAndTheOutOfLivesPanelGiveLivesThroughRewardedAds() {
        Play.Start("world1");
        Engine.RunFor(0.5f);
        int lives = GameMngr.PlayerLife;
        Program.Click(GameObject.Find("Life1UpBox").transform.position);
        // Clicking the 1-up box must add one life within 3 s.
        Assert.True(Engine.RunUntil(() => GameMngr.PlayerLife == lives + 1, 3f));

        // The pointer leaves the box, which holds the map player's input while it is over it.
        Input.SetMouse(Vector3.zero, false);
        // One second after the pointer leaves, the map player must be able to walk into box 1
        // within 5 s.
        Engine.RunFor(1f);
        Assert.True(Engine.RunUntil(() => Program.Box(1).playerEntered, 5f));
        // AddLife with minus the current count leaves 0 lives. Tapping box 1 then must show
        // lifeAlert and lock map movement.
        GameMngr.AddLife(-GameMngr.PlayerLife);
        Program.TapBox(Program.Box(1));
        Assert.True(Program.Shown("lifeAlert") && PlayerInMap.instance.LockUserInputMove);
        Program.ClickUi("btn3up");
        // From 0 lives, btn3up must bring the count to 3 within 6 s and close the alert, and the
        // game must stay on world1.
        Assert.True(Engine.RunUntil(() => GameMngr.PlayerLife == 3, 6f));
        Assert.Equal("world1", Play.Scene);
        Assert.False(Program.Shown("lifeAlert"));
    }

    [Fact]
    public void AnAdNotWatchedToTheEndGivesNoLife() {
        Play.Start("world1");
        Engine.RunFor(0.5f);
        int lives = GameMngr.PlayerLife;
        // The box's ad is set to end skipped and the alert's ad to fail. Neither may add a life,
        // and the alert must still close.
        AdService.NextResult = AdResult.Skipped;
        Program.Click(GameObject.Find("Life1UpBox").transform.position);
        UserMenu.instance.SetActiveLifeAlert(true);
        AdService.NextResult = AdResult.Failed;
        Program.ClickUi("btn3up");
        Engine.RunFor(4f);
        Assert.Equal(lives, GameMngr.PlayerLife);
        Assert.False(Program.Shown("lifeAlert"));
    }

    [Fact]
    public void APurchaseThatSucceedsOpensTheThanksPanel() {
        Play.Start("world1");
        Program.ClickUi("btnDonate");
        // The next purchase is set to succeed before the 10 donation button is pressed. One step
        // later the thanks panel must have replaced the donate panel.
        BillingService.SucceedNextPurchase();
        Program.ClickUi("btnDonate10");
        Engine.Step();
        Assert.True(Program.Shown("thanksPanel"));
        Assert.False(Program.Shown("donatePanel"));
        Program.ClickUi("btnThanksClose");
        // Closing the thanks panel must also release the map's movement lock.
        Assert.False(Program.Shown("thanksPanel") || PlayerInMap.instance.LockUserInputMove);
    }

    [Fact]
    public void AnUnpaidPurchaseOpensNoThanksPanel() {
        Play.Start("world1");
        Program.ClickUi("btnDonate");
        Program.ClickUi("btnDonate1");
        Engine.Step();
        // Without SucceedNextPurchase, the purchase must not open the thanks panel, and the donate
        // panel must stay up.
        Assert.False(Program.Shown("thanksPanel"));
        Assert.True(Program.Shown("donatePanel"));
        // A click outside the panel closes it, as without a purchase; the button opens it again.
        Program.ClickAt(new Vector3(100f, 100f));
        Assert.False(Program.Shown("donatePanel") || PlayerInMap.instance.LockUserInputMove);
        Program.ClickUi("btnDonate");
        // Reopening the donate panel locks map movement again.
        Assert.True(Program.Shown("donatePanel") && PlayerInMap.instance.LockUserInputMove);
    }

    [Fact]
    public void TheReviewAlertHoldsTheMapUntilLaterAsksAgainAndOnceRatedStaysShut() {
        WorldTests.World(3, WorldTests.Saved(1, true), WorldTests.Saved(2, true), WorldTests.Saved(3, false));
        // Each button gets its own clear of box 3. After Later, the next clear must show the alert
        // again; Rate is tried last and must set GameMngr.Rated.
        foreach (string button in new[] { "btnReviewLater", "btnReviewRate" }) {
            WorldTests.EnterAndClear(Program.Box(3));
            Assert.True(Program.Shown("reviewAlert") && PlayerInMap.instance.LockUserInputMove);
            Program.ClickUi(button);
            Assert.False(Program.Shown("reviewAlert") || PlayerInMap.instance.LockUserInputMove);
        }
        Assert.True(GameMngr.Rated);
        Program.Load("world1");
        Engine.Step();
        WorldTests.EnterAndClear(Program.Box(3));
        // After world1 is reloaded, a further clear of box 3 must neither show the alert nor lock
        // the map.
        Assert.False(Program.Shown("reviewAlert") || PlayerInMap.instance.LockUserInputMove);
    }
}
