/*
 * Drives the game without a player: Main seeds the random generator, points the save folder at an
 * emptied temp folder, then runs a fixed list of scenarios that each print labelled lines to the
 * console. The scenarios share a few kinds of helper. Load, StartStage and StartWorld load scenes.
 * Hold, Teleport and JumpHeight move the stage player with simulated keys. Click, ClickUi,
 * TouchPads and Swipe press the mouse and touch screen. RunMap steps the world map and sends the
 * events its clips would send. Order matters: the save folder, GameMngr's values, the lives and
 * the active scene carry from one scenario into the next.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: loads the title as the engine would, plays it frame by frame, feeds the input a
/// player would give and prints what happens.
/// </summary>
public static class Program {
    /// <summary>
    /// The sections run in one fixed order. Several depend on what an earlier one left behind, such
    /// as the opening flag, the clears saved on the map or the current stage, so one can't be moved
    /// or dropped without checking what the following ones read.
    /// </summary>
    public static void Main() {
        // A fixed seed of 1 makes every random choice repeat from run to run, so the printed lines
        // can be compared between runs.
        UnityEngine.Random.InitState(1);
        // The save folder is placed under the temp path and deleted if it exists, so the first
        // touch below finds no save and prints the opening as not yet watched.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-example");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);

        Console.WriteLine("== Title animation");
        // StartTitle gives the title scene one frame; WatchTitle then steps it until the animation
        // is over.
        StartTitle();
        WatchTitle();

        Console.WriteLine("== Touch to start (opening not watched yet)");
        // This first touch starts from the empty save; whatever it saves is what the second touch
        // below reads.
        TouchToStart();

        Console.WriteLine("== Touch to start again (opening watched)");
        // StartFromTitle reloads the title, waits for its button and touches it, this time with
        // the opening marked as watched.
        StartFromTitle();

        Console.WriteLine("== Keyboard play in stage w1s1, as the girl");
        // Each stage scenario starts with StartStage, so it begins from a freshly loaded stage
        // with the form given. Only what GameMngr holds, such as lives and coins, carries over
        // from the scenario before.
        StartStage(PlayerCharacterState.girl);
        KeyboardPlay();
        Console.WriteLine("== The rabbit's double jump");
        StartStage(PlayerCharacterState.rabbit);
        DoubleJump();
        Console.WriteLine("== Stage camera");
        StartStage(PlayerCharacterState.girl);
        StageCamera();

        Console.WriteLine("== Touch pad in stage w1s1, as the girl");
        StartStage(PlayerCharacterState.girl);
        TouchPad();
        Console.WriteLine("== Pad layout editor");
        // PadLayout works in the stage TouchPad ends in, which is w1s1 reloaded with the squirrel.
        PadLayout();
        Console.WriteLine("== Music and options");
        Music();
        Console.WriteLine("== Lives from ads");
        // LifeUp needs the world map, so StartWorld loads world1 directly without the title.
        StartWorld();
        LifeUp();
        Console.WriteLine("== Donations");
        // Donate uses the map that LifeUp left loaded.
        Donate();
        Console.WriteLine("== Bricks");
        Bricks();
        Console.WriteLine("== Coins, cotton candy and the HUD");
        CoinsCandyHud();
        Console.WriteLine("== Pickups change the form; the star shield; the cat's water action");
        Pickups();
        Console.WriteLine("== Bouncer, stool, floating cloud and the holding box");
        BouncersAndPlatforms();
        Console.WriteLine("== The squirrel's acorns");
        Acorns();

        Console.WriteLine("== The world map and entering a stage");
        // From here to FallPortals each section continues where the last one left the scene and
        // the save. MapAndEnter ends inside w1s1, ClearAndUnlock clears it, WalkAndEnter enters
        // w1s2, and so on up to the boss box.
        MapAndEnter();
        Console.WriteLine("== Unlocking after a clear");
        ClearAndUnlock();
        Console.WriteLine("== Walking to another box");
        WalkAndEnter();
        Console.WriteLine("== A portal opens after a clear");
        ClearStage2();
        Console.WriteLine("== Map camera");
        MapCamera();
        Console.WriteLine("== Through the canon to the boss box; its clear opens the next world and asks for a review");
        CanonAndBoss();
        Console.WriteLine("== Saved progress, after the game is started again");
        // The lives are read before the restart so SavedProgress can print them next to the count
        // the reloaded save gives.
        int lives = GameMngr.PlayerLife;
        StartFromTitle();
        // SavedProgress starts on the world1 map that StartFromTitle just loaded from the save.
        SavedProgress(lives);
        Console.WriteLine("== World change");
        WorldChange();
        Console.WriteLine("== World change back, after the game is started again in world 2");
        // The game is started again while world 2 is current, so the title leads into world 2,
        // where WorldChangeBack begins.
        StartFromTitle();
        WorldChangeBack();
        Console.WriteLine("== Map portals in world 2: the hole, the log path and the propeller cliff; the vine ladder in world 1 after a new run");
        FallPortals();

        Console.WriteLine("== Boss fight in stage w1s3, as the girl");
        StartStage(PlayerCharacterState.girl, "w1s3");
        // The boss and enemy sections each reload their stage, so they don't depend on the map
        // sections above. They still share GameMngr's values, lives included.
        BossFight();

        Console.WriteLine("== Enemy movement (stage w1s2)");
        StartStage(PlayerCharacterState.girl, "w1s2");
        EnemyMovement();
        Console.WriteLine("== Stomp, grab and throw (stage w1s2)");
        StartStage(PlayerCharacterState.girl, "w1s2");
        StompGrabThrow();
        Console.WriteLine("== Walking and running into a walker's side (stage w1s2)");
        StartStage(PlayerCharacterState.girl, "w1s2");
        IntoTheSide("walnut", 4.1f, KeyCode.RightArrow, KeyCode.F);
        StartStage(PlayerCharacterState.girl, "w1s2");
        IntoTheSide("Enemies-chestnut", 227.2f, KeyCode.RightArrow);
        Console.WriteLine("== Shooters and spawners (stage w1s2)");
        StartStage(PlayerCharacterState.girl, "w1s2");
        ShootersAndSpawners();
        Console.WriteLine("== The enemy spawner (stage w1s2, as the squirrel)");
        StartStage(PlayerCharacterState.squirrel, "w1s2");
        Spawner();
        Console.WriteLine("== Hurt, death and the checkpoint (stage w1s2)");
        StartStage(PlayerCharacterState.girl, "w1s2");
        HurtAndDeath();

        Console.WriteLine("== A new game: from the map into stage w1s1; help on its first play");
        // NewGame deletes the save folder again, so w1s1 counts as never played and its help
        // opens. Help, Warp, LogPath and Ending then all run in that one load of the stage.
        NewGame();
        EnterStage(1);
        Help();
        Console.WriteLine("== The warp pipe");
        Warp();
        Console.WriteLine("== The log path");
        LogPath();
        Console.WriteLine("== The ending flag and stone, back to the map");
        Ending(false);
        Console.WriteLine("== Second play: no help, all candies, running, a score of 100");
        // Ending returned to the map with box 1 still current, so EnterStage(1) starts the stage's
        // second play; ClearTrigger's third play starts the same way.
        EnterStage(1);
        SecondPlay();
        Console.WriteLine("== Third play: the stage clear trigger");
        EnterStage(1);
        ClearTrigger();
    }

    /// <summary>
    /// Starts the game from nothing on this scene, as the engine loads it, for one frame.
    /// </summary>
    public static void Load(string scene) {
        // Engine.Reset runs before the scene is registered and loaded, so nothing from the
        // previous scenario's scene is left. The single Step after LoadScene gives the new scene
        // one frame before the caller inspects it.
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    static void StartTitle() {
        Load("title");
    }

    static string Pos(Transform t) {
        return string.Format("({0:F2}, {1:F2})", t.position.x, t.position.y);
    }

    static void WatchTitle() {
        // Letters and their targets are looked up by name and paired by index in Scenes.Letters,
        // so letters[i] is checked against targets[i].
        Transform[] letters = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("titleletter-" + l).transform);
        Transform[] targets = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("letterTargetPos" + l).transform);
        // landed marks the letters already reported, so each landing prints once even though the
        // test keeps passing afterwards.
        bool[] landed = new bool[letters.Length];
        PlayerInMap player = PlayerInMap.instance;
        Transform witch = GameObject.Find("Witch").transform;
        Vector3 witchStart = witch.position;
        Transform[] points = Array.ConvertAll(new[] { 0, 1, 2 }, i => GameObject.Find("movePoint" + i).transform);
        // The flags turn each event into a one-time print. playerLanded and witchGone together end
        // the loop.
        bool jumping = false, witchFlying = false, witchGone = false, buttonShown = false, playerLanded = false;
        int point = 0;

        // The loop runs at most 1500 frames. It ends early once the witch has left the screen and
        // the player has landed and stopped moving.
        for (int frame = 1; frame <= 60 * 25 && !(witchGone && playerLanded && !player.IsMoving); frame++) {
            Engine.Step();
            for (int i = 0; i < letters.Length; i++) {
                // A letter counts as landed when it is no more than 0.001 above its target and its
                // rotation's quaternion z component is zero. For a turn about the screen axis
                // alone, that component is zero only when the letter is unturned.
                if (!landed[i] && letters[i].position.y - targets[i].position.y <= 0.001f && letters[i].rotation.z == 0f) {
                    landed[i] = true;
                    Console.WriteLine("frame {0}: letter {1} landed at {2}, unrotated", frame, Scenes.Letters[i], Pos(letters[i]));
                }
            }
            // GameObject.Find finds only active objects, so the button is reported on the first
            // frame it is active. Shown works the same way.
            if (!buttonShown && GameObject.Find("btnTouch") != null) {
                buttonShown = true;
                Console.WriteLine("frame {0}: the touch button appears", frame);
            }
            // Only changes of isOnJumpTrigger are printed. jumping starts false, so the first
            // change is to true, and playerLanded turns true only at the following change back to
            // false.
            if (player.isOnJumpTrigger != jumping) {
                jumping = player.isOnJumpTrigger;
                playerLanded |= !jumping;
                Console.WriteLine("frame {0}: the player {1} at {2}", frame, jumping ? "jumps" : "lands", Pos(player.transform));
            }
            // The player stops about 0.4 short of each point.
            if (point < points.Length && Mathf.Abs(player.transform.position.x - points[point].position.x) < 0.45f)
                Console.WriteLine("frame {0}: the player reached point {1} at {2}", frame, point++, Pos(player.transform));
            // The witch counts as flying on the first frame its position differs from where it
            // started.
            if (!witchFlying && witch.position != witchStart) {
                witchFlying = true;
                Console.WriteLine("frame {0}: the witch starts flying from {1}", frame, Pos(witch));
            }
            // This test passes only while point equals the number of points. Raising point past
            // that makes the stop print once and keeps the point test above from matching again.
            if (playerLanded && !player.IsMoving && point == points.Length) {
                point++;
                Console.WriteLine("frame {0}: the player stops at the jump's end {1}", frame, Pos(player.transform));
            }
            // The camera's y plus its orthographicSize is the top edge of the view in world units,
            // and the witch must pass it by 0.5. For example, with the camera at y 0 and size 5,
            // the witch is gone above y 5.5.
            if (witchFlying && !witchGone && witch.position.y - 0.5f > Camera.main.transform.position.y + Camera.main.orthographicSize) {
                witchGone = true;
                Console.WriteLine("frame {0}: the witch leaves the top of the screen at {1}", frame, Pos(witch));
            }
        }
    }

    // The game started again: the title until its touch button shows, then the touch.
    static void StartFromTitle() {
        StartTitle();
        // The title may take up to 30 seconds before its touch button is active.
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();
    }

    static void TouchToStart() {
        Console.WriteLine("opening watched before: {0}", GameMngr.OpeningWatched);
        // The touch button's position is taken as a world point and turned into a screen point
        // through the main camera, unlike the buttons that ClickUi presses by their pixel
        // position.
        Click(GameObject.Find("btnTouch").transform.position);
        // The scene printed afterwards is wherever the touch led; the opening flag is printed
        // again to show whether the touch changed it.
        Engine.RunUntil(() => SceneManager.GetActiveScene().name != "title", 5f);
        Console.WriteLine("opening watched after: {0}; scene: {1}", GameMngr.OpeningWatched, SceneManager.GetActiveScene().name);
    }

    public static void StartStage(PlayerCharacterState form, string scene = "w1s1") {
        // The form is stored, as the enum's integer value, before Load, so the stage finds it when
        // it loads.
        GameMngr.CurPlayerCharacter = (int)form;
        Load(scene);
        // Half a second passes after loading before the scenario gives its first input.
        Engine.RunFor(0.5f);
    }

    static void Print(string what) {
        PlayerController p = PlayerController.instance;
        // The fixed column widths keep the printed states aligned, and the facing note appears
        // only when the player faces left.
        Console.WriteLine("{0,-28} pos ({1,6:F2}, {2,5:F2})  vel ({3,5:F2}, {4,5:F2})  {5,-10} grounded {6}{7}", what,
            p.transform.position.x, p.transform.position.y, p.Velocity.x, p.Velocity.y, p.MoveState, p.Grounded, p.FacingRight ? "" : "  facing left");
    }

    // Holds the keys for the time given and returns the top horizontal speed and height seen.
    public static Vector2 Hold(float seconds, params KeyCode[] keys) {
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        // x compares absolute speeds, so it starts at 0. y starts at float.MinValue, so the first
        // frame's height is kept even if it is below zero.
        Vector2 top = new Vector2(0f, float.MinValue);
        // The loop advances by captureDeltaTime each step. With a delta of 0.02, 1.5 seconds is 75
        // steps, and Hold(Time.captureDeltaTime) steps exactly once, which is a one-frame press.
        for (float t = 0f; t < seconds; t += Time.captureDeltaTime) {
            Engine.Step();
            top = Vector2.Max(top, new Vector2(Mathf.Abs(PlayerController.instance.Velocity.x), PlayerController.instance.transform.position.y));
        }
        // Only the keys passed in are released. A key set by the caller before the call, such as F
        // in StompGrabThrow, stays held.
        foreach (KeyCode key in keys)
            Input.SetKey(key, false);
        return top;
    }

    public static float JumpHeight(float holdSeconds) {
        float start = PlayerController.instance.transform.position.y;
        // The height seen while Space is held may not be the top, because the player can keep
        // rising after the release.
        float top = Hold(holdSeconds, KeyCode.Space).y;
        // The frame where the vertical speed first turns negative gives the apex, which is
        // compared with the top seen during the hold.
        Engine.RunUntil(() => PlayerController.instance.Velocity.y < 0f, 3f);
        top = Mathf.Max(top, PlayerController.instance.transform.position.y);
        // The method waits for the landing plus five more frames, so the next action starts from
        // the ground and the following JumpHeight measures from a resting height.
        Engine.RunUntil(() => PlayerController.instance.Grounded, 3f);
        Engine.Step(5);
        return top - start;
    }

    public static void Teleport(float x, float y, float settle = 0.5f) {
        // The velocity is zeroed so speed from before the move doesn't carry into the new spot. A
        // settle of 0 leaves the player in the air for drop tests.
        PlayerController.instance.transform.position = new Vector3(x, y);
        PlayerController.instance.Velocity = Vector2.zero;
        Engine.RunFor(settle);
    }

    static void KeyboardPlay() {
        PlayerController player = PlayerController.instance;
        Print("standing");
        // Holding right for 1.5 seconds gives the walk time to reach its top speed, which is
        // printed next to walkMaxSpeed for comparison.
        Console.WriteLine("walk right: top speed {0:F2} (walk cap {1})", Hold(1.5f, KeyCode.RightArrow).x, player.walkMaxSpeed);
        Print("after walking right");
        Engine.RunFor(0.5f);
        Hold(0.4f, KeyCode.LeftArrow);
        Print("after walking left");
        // Holding F with right is the run; its top speed is compared with runMaxSpeed the same
        // way.
        Console.WriteLine("run right: top speed {0:F2} (run cap {1})", Hold(1.5f, KeyCode.RightArrow, KeyCode.F).x, player.runMaxSpeed);
        Print("after running");
        Engine.RunFor(1f);
        // The arguments run left to right, so the tapped jump goes first and the held jump starts
        // from where the tap landed.
        Console.WriteLine("tapped jump rises {0:F2}, held jump rises {1:F2}", JumpHeight(0.02f), JumpHeight(0.6f));
        Print("landed");

        // Down is held for two frames and released for two, and the head collider's state is
        // printed after each.
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Step(2);
        Console.WriteLine("down held: head collider on {0}", player.HeadCollider.enabled);
        Input.SetKey(KeyCode.DownArrow, false);
        Engine.Step(2);
        Console.WriteLine("down released: head collider on {0}", player.HeadCollider.enabled);

        // From x 17 on the ground, 4.5 seconds of walking right is used to climb the slope; the
        // half second after it lets the player stop.
        Teleport(17f, 0.7f);
        Hold(4.5f, KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        Print("walked up the slope");

        // The held jump from x 10 is used to pass up through the platform; the printed state shows
        // where the player came to rest.
        Teleport(10f, 0.7f);
        JumpHeight(0.6f);
        Print("jumped through the platform");

        // Right is held from a high start until the player slides on the wall, then for 0.3
        // seconds more, so the slide is under way before it is printed.
        Teleport(38.5f, 8f, 0f);
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.RunUntil(() => player.SlidingWall, 3f);
        Engine.RunFor(0.3f);
        Print("sliding down the wall");
        AudioSource slideSound = GameObject.Find("slidingWallSmoke").GetComponent<AudioSource>();
        Transform smoke = GameObject.Find("RedySmoke").transform;
        Console.WriteLine("wall slide: smoke puffs {0}, sound {1} playing {2}", smoke.childCount, slideSound.clip.name, slideSound.isPlaying);
        // Each puff's animation ends with the VanishSmoke event.
        foreach (Transform puff in smoke)
            puff.SendMessage("VanishSmoke");
        // One frame of Space while right is still held is the wall jump; right is released only
        // afterwards.
        Hold(Time.captureDeltaTime, KeyCode.Space);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.RunFor(0.2f);
        Print("wall jump");
    }

    static void DoubleJump() {
        PlayerController player = PlayerController.instance;
        // The first jump is held for 0.3 seconds. After three more frames a short second press
        // comes while the rabbit is still in the air.
        Hold(0.3f, KeyCode.Space);
        Print("first jump");
        Engine.Step(3);
        Hold(0.05f, KeyCode.Space);
        Print("second jump in the air");
        // After landing, five frames pass before the last print.
        Engine.RunUntil(() => player.Grounded, 3f);
        Engine.Step(5);
        Print("landed");
    }

    static void StageCamera() {
        PlayerController player = PlayerController.instance;
        CameraFollow cam = Camera.main.GetComponent<CameraFollow>();
        Transform parallax = GameObject.Find("ParallaxMountains").transform;
        // The delegate reads the camera, the player's follow anchor and the parallax layer again
        // on each call, so each print shows the current values.
        Func<string> camera = () => string.Format("camera ({0:F2}, {1:F2}) size {2:F2}, anchor ({3:F2}, {4:F2}), parallax x {5:F2}",
            cam.transform.position.x, cam.transform.position.y, Camera.main.orthographicSize, player.cameraFollowAnchor.position.x, player.cameraFollowAnchor.position.y, parallax.position.x);
        AudioSource bgm = SoundManager.instance.bgmSource;
        Console.WriteLine("start: {0}; music {1} playing {2}", camera(), bgm.clip ? bgm.clip.name : "none", bgm.isPlaying);
        // A 3-second run right and 1 second of rest let the camera follow before it is printed.
        Hold(3f, KeyCode.RightArrow, KeyCode.F);
        Engine.RunFor(1f);
        Console.WriteLine("after running right: {0}", camera());
        // The teleport to x -19 and the 2-second wait show the camera and the music at the stage's
        // left end.
        Teleport(-19f, 0.7f);
        Engine.RunFor(2f);
        Console.WriteLine("at the left end: {0}; music {1} playing {2}", camera(), bgm.clip.name, bgm.isPlaying);
    }

    #region Menus
    public static void StartWorld() {
        Load("world1");
        Engine.RunFor(0.5f);
    }

    public static bool Shown(string name) {
        return GameObject.Find(name) != null;
    }

    // A click at a screen point (the UI's units are screen pixels).
    public static void ClickAt(Vector3 screen) {
        // The button is down for one frame and up for the next, so the UI sees both the press and
        // the release at the same point.
        Input.SetMouse(screen, true);
        Engine.Step();
        Input.SetMouse(screen, false);
        Engine.Step();
    }

    // A click on a point of the world, where the main camera shows it.
    public static void Click(Vector3 worldPosition) {
        // WorldToScreenPoint turns the world point into pixels as the main camera shows it, the
        // units ClickAt expects.
        ClickAt(Camera.main.WorldToScreenPoint(worldPosition));
    }

    public static void ClickUi(string name) {
        // The element has to be active, because GameObject.Find returns null for hidden objects
        // and reading its transform would throw.
        ClickAt(GameObject.Find(name).transform.position);
    }

    public static void ClickSlider(string name, float value) {
        RectTransform slider = (RectTransform)GameObject.Find(name).transform;
        // The slider's position is taken as its centre, so a value from 0 to 1 maps across its
        // width. For example, with a width of 400 and a value of 0.3, the click lands 80 pixels
        // left of the centre.
        ClickAt(slider.position + new Vector3((value - 0.5f) * slider.rect.width, 0f));
    }

    public static void DragUi(string name, Vector3 to) {
        // The drag is three frames: a press on the element, a move to the target with the button
        // still down, then the release there.
        Input.SetMouse(GameObject.Find(name).transform.position, true);
        Engine.Step();
        Input.SetMouse(to, true);
        Engine.Step();
        Input.SetMouse(to, false);
        Engine.Step();
    }

    public static Vector3 PadPoint(string pad) {
        // Stage pads are world objects named "pad_" plus the pad's name; the result is in screen
        // pixels.
        return Camera.main.WorldToScreenPoint(GameObject.Find("pad_" + pad).transform.position);
    }

    /// <summary>
    /// Puts a finger on each named pad (a touch screen), or lifts them; one frame passes.
    /// </summary>
    public static void TouchPads(bool held, params string[] pads) {
        // GameMngr.pointerId is set to 0 while fingers are down and back to -1 after they are
        // lifted.
        GameMngr.pointerId = 0;
        // Each finger's id is its name's index in pads, so a name listed twice gets its first
        // index. Every finger has the Began phase when held and Ended when lifted.
        Input.SetTouches(Array.ConvertAll(pads, pad => new Touch() { fingerId = Array.IndexOf(pads, pad), position = PadPoint(pad), phase = held ? TouchPhase.Began : TouchPhase.Ended }));
        Engine.Step();
        if (!held)
            GameMngr.pointerId = -1;
    }

    // Drags a finger from the run pad onto the jump pad and holds it there.
    public static void DragRunPadOntoJump() {
        Vector3 from = PadPoint("run"), to = PadPoint("jump");
        TouchPads(true, "run");
        // The finger moves in ten steps from 0.1 to 1.0 of the way. No Ended phase is sent, so the
        // finger stays on the jump pad until TouchPads(false, "jump") lifts it.
        for (int i = 1; i <= 10; i++) {
            Input.SetTouches(new Touch() { fingerId = 0, position = Vector3.Lerp(from, to, i / 10f), phase = TouchPhase.Moved });
            Engine.Step();
        }
    }

    static string Viewport(Vector3 screen) {
        // Viewport coordinates run from 0 to 1 across the screen, so pad and image positions print
        // the same for any resolution.
        Vector3 v = Camera.main.ScreenToViewportPoint(screen);
        return string.Format("({0:F2}, {1:F2})", v.x, v.y);
    }

    static void TouchPad() {
        PlayerController player = PlayerController.instance;
        float x = player.transform.position.x;
        // The mouse stays pressed on the right pad while Hold, given no keys, only steps frames.
        Input.SetMouse(PadPoint("right"), true);
        float top = Hold(1.5f).x;
        Console.WriteLine("mouse on the right pad: top speed {0:F2}, moved {1:F2} right, {2}", top, player.transform.position.x - x, player.MoveState);
        Input.SetMouse(PadPoint("right"), false);
        Engine.Step(2);
        Console.WriteLine("mouse released: {0}", player.MoveState);
        // TouchPads takes a frame both to put the finger down and to lift it, and the 0.4-second
        // Hold between them gives the left pad time to turn the player.
        TouchPads(true, "left");
        Hold(0.4f);
        TouchPads(false, "left");
        Console.WriteLine("left pad touched: facing right {0}", player.FacingRight);
        TouchPads(true, "right", "run");
        top = Hold(1.5f).x;
        TouchPads(false, "right", "run");
        Console.WriteLine("right and run pads touched: top speed {0:F2} (run cap {1}); released: {2}", top, player.runMaxSpeed, player.MoveState);
        Engine.RunFor(1f);
        float y = player.transform.position.y;
        // Jump is held through the pad for 0.6 seconds; the printed height comes from Hold's top
        // y, not JumpHeight.
        TouchPads(true, "jump");
        top = Hold(0.6f).y;
        TouchPads(false, "jump");
        Engine.RunUntil(() => player.Grounded, 3f);
        Console.WriteLine("jump pad held 0.6 s: rose {0:F2}, landed {1}", top - y, player.Grounded);
        TouchPads(true, "down");
        Engine.Step();
        Console.WriteLine("down pad touched: head collider on {0}", player.HeadCollider.enabled);
        TouchPads(false, "down");
        Engine.Step();
        Console.WriteLine("down pad lifted: head collider on {0}", player.HeadCollider.enabled);
        // GrowVine bumps the ladder brick so that a vine stands at Scenes.LadderBrickX before the
        // up pad is tried there.
        GrowVine();
        Teleport(Scenes.LadderBrickX, 3.7f);
        TouchPads(true, "up");
        Hold(0.3f);
        Console.WriteLine("up pad at the vine: {0}, vertical speed {1:F2}", player.MoveState, player.Velocity.y);
        TouchPads(false, "up");

        // The run pad's home is recorded before the drag, so the return can be checked to within 1
        // pixel after the finger is lifted.
        Vector3 home = PadPoint("run");
        y = player.transform.position.y;
        DragRunPadOntoJump();
        Console.WriteLine("run pad dragged onto the jump pad: run pad at {0}, jump held {1}, rising {2}", Viewport(PadPoint("run")), GameMngr.IsTouchingJump, player.transform.position.y > y);
        TouchPads(false, "jump");
        Engine.RunFor(0.5f);
        Console.WriteLine("finger lifted: jump held {0}, run pad back home {1}", GameMngr.IsTouchingJump, Vector3.Distance(PadPoint("run"), home) < 1f);
        // The stage is reloaded with the squirrel, the form that has a shoot pad. It stands 3 to
        // the left of the acorn wall, and a touch and a lift of the pad fire.
        StartStage(PlayerCharacterState.squirrel);
        Teleport(Scenes.AcornWallX - 3f, 0.7f);
        TouchPads(true, "shoot");
        TouchPads(false, "shoot");
        Console.WriteLine("the squirrel touches the shoot pad: an acorn flies {0}", GameObject.Find("shootingItem_acorn") != null);

        // The right pad is touched while the options panel is open, to show whether the stage
        // still takes pad input under it.
        ClickUi("btnOption");
        TouchPads(true, "right");
        Console.WriteLine("right pad touched under the open options: right held {0}", GameMngr.IsTouchingRight);
        TouchPads(false, "right");
        ClickUi("btnOptionClose");
    }

    // Opens the pad layout editor from the user options; its images take their places a frame later.
    public static void OpenPadLayout() {
        ClickUi("btnOption");
        ClickUi("btnPadLayout");
        // The extra frame gives the editor's images time to take their places before they are
        // read.
        Engine.Step();
    }

    static void PadLayout() {
        OpenPadLayout();
        Console.WriteLine("layout editor open {0}, options open {1}, stage pads shown {2}", Shown("buttonSetting"), Shown("userOption"), GameObject.Find("pad_jump").GetComponent<SpriteRenderer>().enabled);
        Console.WriteLine("jump image at {0}", Viewport(GameObject.Find("padUI_jump").transform.position));
        // The jump image is first dragged to a point off the screen, and where it ends up is
        // printed; a second drag then moves it to a point on the screen.
        DragUi("padUI_jump", new Vector3(2500f, -300f));
        Console.WriteLine("dragged off the screen: jump image at {0}", Viewport(GameObject.Find("padUI_jump").transform.position));
        DragUi("padUI_jump", new Vector3(1400f, 500f));
        Console.WriteLine("dragged: jump image at {0}", Viewport(GameObject.Find("padUI_jump").transform.position));
        // Saving is what writes the new place into GameMngr.UserPadPosition and the stage pad; the
        // printed flags show whether the editor and options closed.
        ClickUi("btnSave");
        Console.WriteLine("saved jump ({0:F2}, {1:F2}); stage jump pad at {2}; editor open {3}, options open {4}, pads shown {5}", GameMngr.UserPadPosition.jumpX, GameMngr.UserPadPosition.jumpY,
            Viewport(PadPoint("jump")), Shown("buttonSetting"), Shown("userOption"), GameObject.Find("pad_jump").GetComponent<SpriteRenderer>().enabled);
        // Reloading the stage shows whether the saved place is used by a new run.
        StartStage(PlayerCharacterState.girl);
        Console.WriteLine("new run: stage jump pad at {0}", Viewport(PadPoint("jump")));
        OpenPadLayout();
        ClickUi("btnRevert");
        Console.WriteLine("reverted: jump image at {0}", Viewport(GameObject.Find("padUI_jump").transform.position));
        ClickUi("btnSave");
        Console.WriteLine("saved jump ({0:F2}, {1:F2}); stage jump pad at {2}", GameMngr.UserPadPosition.jumpX, GameMngr.UserPadPosition.jumpY, Viewport(PadPoint("jump")));
    }

    static string Music(AudioSource source) {
        string clip = source.clip ? source.clip.name : "none";
        // The clip's index in the stage music list is shown in brackets. FindIndex gives -1 for a
        // clip not in that list, such as the title music, and then no index is printed.
        int theme = Array.FindIndex(SoundInventory.instance.bgm_stage, info => info.clip == source.clip);
        return string.Format("{0}{1} playing {2}, volume {3:F2}, muted {4}", clip, theme >= 0 ? "[" + theme + "]" : "", source.isPlaying, source.volume, source.mute);
    }

    static void Music() {
        StartTitle();
        Engine.RunFor(1.5f);
        AudioSource bgm = SoundManager.instance.bgmSource;
        Console.WriteLine("title: {0}", Music(bgm));
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();
        // First the music is given up to 2 seconds to fall below 0.02 volume, then up to 3 seconds
        // to reach full volume again; what RunUntil returns is printed for each.
        bool faded = Engine.RunUntil(() => bgm.volume < 0.02f, 2f);
        Console.WriteLine("world: faded out {0}, back in {1}: {2}", faded, Engine.RunUntil(() => bgm.volume >= 1f, 3f), Music(bgm));
        StartStage(PlayerCharacterState.girl);
        Engine.RunFor(1.5f);
        bgm = SoundManager.instance.bgmSource;
        Console.WriteLine("stage w1s1 ({0}): {1}", StageManager.instance.GetCurTheme(), Music(bgm));

        StartWorld();
        bgm = SoundManager.instance.bgmSource;
        ClickUi("btnOption");
        // Clicks at 0.3 and 0.6 of the two sliders' widths set the volumes. The saved values and
        // the sources' volumes are printed to compare them.
        ClickSlider("bgmSlider", 0.3f);
        ClickSlider("efxSlider", 0.6f);
        Console.WriteLine("sliders at 0.3 and 0.6: saved {0:F2} and {1:F2}; music volume {2:F2}, effects volume {3:F2}", GameMngr.BgmVolumn, GameMngr.EfxVolumn, bgm.volume, SoundManager.instance.efxSource.volume);
        ClickUi("btnMuteBgm");
        ClickUi("btnMuteEfx");
        Console.WriteLine("mute buttons: music muted {0}, effects muted {1}; saved {2}, {3}", bgm.mute, SoundManager.instance.efxSource.mute, GameMngr.MuteBgm, GameMngr.MuteEfx);
        ClickUi("btnOptionClose");
        ClickUi("btnOption");
        Console.WriteLine("options opened again: {0}", Sliders());
        // A fresh load of the title shows whether the saved volumes and mutes are applied when the
        // game starts again.
        StartTitle();
        Engine.RunFor(1.5f);
        Console.WriteLine("new run, title: music {0}; effects volume {1:F2}, muted {2}", Music(SoundManager.instance.bgmSource), SoundManager.instance.efxSource.volume, SoundManager.instance.efxSource.mute);
        StartWorld();
        ClickUi("btnOption");
        Console.WriteLine("new run, options opened on the map: {0}", Sliders());
    }

    static string Sliders() {
        return string.Format("sliders show {0:F2} and {1:F2}", GameObject.Find("bgmSlider").GetComponent<Slider>().value, GameObject.Find("efxSlider").GetComponent<Slider>().value);
    }

    static void LifeUp() {
        int lives = GameMngr.PlayerLife;
        Click(GameObject.Find("Life1UpBox").transform.position);
        // Clicking the 1-up box is given up to 3 seconds to raise the lives.
        Engine.RunUntil(() => GameMngr.PlayerLife > lives, 3f);
        Console.WriteLine("1-up box clicked: rewarded ad watched, lives {0} -> {1}", lives, GameMngr.PlayerLife);
        // The mouse button is released at the screen's corner, away from the map.
        Input.SetMouse(Vector3.zero, false);
        Engine.RunFor(1f);
        Engine.RunUntil(() => Box(1).playerEntered, 5f);
        // AddLife with the negative of the current count brings the lives to zero; with 5 lives,
        // AddLife(-5) leaves 0.
        GameMngr.AddLife(-GameMngr.PlayerLife);
        TapBox(Box(1));
        Console.WriteLine("tap on the current box with no lives: scene {0}, out-of-lives panel open {1}, map player locked {2}", Scene, Shown("lifeAlert"), PlayerInMap.instance.LockUserInputMove);
        lives = GameMngr.PlayerLife;
        ClickUi("btn3up");
        // The panel's button is given up to 6 seconds to add three lives.
        Engine.RunUntil(() => GameMngr.PlayerLife >= lives + 3, 6f);
        Engine.RunFor(1f);
        Console.WriteLine("its button: rewarded ad watched, lives {0} -> {1}; panel open {2}, map player locked {3}", lives, GameMngr.PlayerLife, Shown("lifeAlert"), PlayerInMap.instance.LockUserInputMove);
    }

    static void Donate() {
        ClickUi("btnDonate");
        Console.WriteLine("donate button: donate panel open {0}", Shown("donatePanel"));
        ClickUi("btnDonate1");
        Engine.Step();
        Console.WriteLine("donate 1: billing answered unpaid; thanks panel open {0}, donate panel open {1}", Shown("thanksPanel"), Shown("donatePanel"));
        ClickUi("btnDonateClose");
        Engine.Step();
        Console.WriteLine("close: donate panel open {0}, map player locked {1}", Shown("donatePanel"), PlayerInMap.instance.LockUserInputMove);
        ClickUi("btnDonate");
        Console.WriteLine("donate button again: donate panel open {0}, map player locked {1}", Shown("donatePanel"), PlayerInMap.instance.LockUserInputMove);
        // A click at pixel (100, 100), which lies outside the donate panel, shows whether such a
        // click closes it.
        ClickAt(new Vector3(100f, 100f));
        Console.WriteLine("a click outside it: donate panel open {0}, map player locked {1}", Shown("donatePanel"), PlayerInMap.instance.LockUserInputMove);
    }

    #endregion
    // Jumps from under the brick with a tap and returns how high the brick bounced.
    public static float Bump(string brick) {
        Transform t = GameObject.Find(brick).transform;
        float start = t.position.y, top = start;
        // The player is placed on the ground under the brick, at y 0.7, and given 0.3 seconds to
        // settle.
        Teleport(t.position.x, 0.7f, 0.3f);
        Input.SetKey(KeyCode.Space, true);
        // Space is pressed for six frames, then released for the rest of the 90 frames, so the
        // jump is a short tap.
        for (int frame = 0; frame < 90; frame++) {
            Engine.Step();
            if (frame == 5)
                Input.SetKey(KeyCode.Space, false);
            // The brick's transform reads as false once it is destroyed, as when a breakable brick
            // breaks, so its last height seen is kept. A brick that doesn't rise returns 0.
            if (t)
                top = Mathf.Max(top, t.position.y);
        }
        return top - start;
    }

    static string Smoke(string brick) {
        Transform smoke = GameObject.Find(brick).transform.Find("smokePos");
        // The brick's smokePos child shows smoke through its Animator's Smoke flag.
        return smoke.GetComponent<Animator>().GetBool("Smoke") ? "smoke" : "no smoke";
    }

    // Bumps the ladder brick and lets its vine grow; each piece's grow animation ends with the
    // GrowEnd event.
    public static LadderBrick[] GrowVine() {
        Bump("ladderBrick");
        BlockController ladder = GameObject.Find("ladderBrick").GetComponent<BlockController>();
        // The ladder brick's parent holds the vine pieces, and its LadderGrowEnd flag tells when
        // the vine is fully grown.
        return GrowVine(ladder.transform.parent, () => ladder.LadderGrowEnd);
    }

    public static LadderBrick[] GrowVine(Transform holder, Func<bool> grown) {
        LadderBrick[] vine = null;
        Engine.RunUntil(() => {
            // The pieces are looked up again each frame, so pieces added since the last frame also
            // get their GrowEnd. The loop stops when grown returns true or after 10 seconds, and
            // returns the last set of pieces found.
            vine = holder.GetComponentsInChildren<LadderBrick>();
            foreach (LadderBrick piece in vine)
                piece.SendMessage("GrowEnd");
            return grown();
        }, 10f);
        return vine;
    }

    static void Bricks() {
        // The mini bumps each brick first, to show what a small form does to a breakable brick and
        // an item brick.
        StartStage(PlayerCharacterState.mini);
        Console.WriteLine("mini bumps the breakable brick: bounce {0:F2}, {1}, brick still there {2}", Bump("breakBrick"), Smoke("breakBrick"), GameObject.Find("breakBrick") != null);
        Console.WriteLine("mini bumps the item brick: bounce {0:F2}, item out: {1}", Bump("itemBrick0"), GameObject.Find("item_potion") != null ? "potion" : "none");
        StartStage(PlayerCharacterState.girl);
        Teleport(Scenes.BreakBrickX, 0.7f, 0.3f);
        Hold(0.1f, KeyCode.Space);
        // The girl's bump is given up to a second to remove the brick; its pieces are then counted
        // under stonebreak-parts.
        Engine.RunUntil(() => GameObject.Find("breakBrick") == null, 1f);
        Transform pieces = GameObject.Find("stonebreak-parts").transform;
        Console.WriteLine("girl bumps the breakable brick: brick gone, {0} pieces flying", pieces.childCount);
        Engine.RunFor(1.5f);
        Console.WriteLine("pieces left after they reach the ground: {0}", pieces.childCount);
        // The coin brick is bumped four times, with the coin count printed after each bump.
        for (int i = 1; i <= 4; i++)
            Console.WriteLine("coin brick bump {0}: bounce {1:F2}, coins {2}", i, Bump("coinBrick"), GameMngr.CoinCount);
        // With &&, the carrot is looked for only if the brick moved up.
        Console.WriteLine("girl bumps the item brick: item out: {0}", Bump("itemBrick1") > 0f && GameObject.Find("item_carrot") != null ? "carrot" : "none");
        LadderBrick[] vine = GrowVine();
        Console.WriteLine("ladder brick: vine of {0} pieces grown up to y {1:F2}", vine.Length, vine[vine.Length - 1].transform.position.y);
        Teleport(Scenes.LadderBrickX, 3.7f);
        Hold(1f, KeyCode.UpArrow);
        Print("climbing up the vine");
        Hold(0.5f, KeyCode.DownArrow);
        Print("climbing down the vine");
        GrowLadderTrigger portal = GameObject.Find("growLadderTrigger").GetComponent<GrowLadderTrigger>();
        // Up is held while GrowVine waits on the portal's own flag. Each new vine piece gets its
        // GrowEnd as the player climbs into the portal.
        Input.SetKey(KeyCode.UpArrow, true);
        vine = GrowVine(portal.transform, () => portal.LadderTriggered);
        Input.SetKey(KeyCode.UpArrow, false);
        Console.WriteLine("climbing into the vine portal grew a vine of {0} pieces up to y {1:F2}", vine.Length, vine[vine.Length - 1].transform.position.y);
        // After the new vine grows, the portal is given 3 seconds to finish carrying the player.
        Engine.RunUntil(() => portal.IsLadderTriggerEnd, 3f);
        Print("carried up the new vine");
    }

    // The digits a HUD number shows, from its hundreds image to its ones image.
    public static string Hud(GameInfoNumber.InfoType type) {
        // The digits come from the sprite names of the hud_ images for hundreds, tens and ones,
        // with the "gameInfoNumber_" prefix cut off. Sprites named gameInfoNumber_0,
        // gameInfoNumber_4 and gameInfoNumber_2 give "042".
        return string.Concat(Array.ConvertAll(new[] { 100, 10, 1 }, d => GameObject.Find("hud_" + type + d).GetComponent<Image>().sprite.name.Substring("gameInfoNumber_".Length)));
    }

    static void CoinsCandyHud() {
        StartStage(PlayerCharacterState.girl);
        PlayerController player = PlayerController.instance;
        // The coins are set two below lifeupCoinCount, so walking over the three coins passes that
        // count. With a count of 100, the coins start at 98.
        GameMngr.CoinCount = player.lifeupCoinCount - 2;
        int lives = GameMngr.PlayerLife;
        // One frame lets the HUD show the changed coin count before it is read.
        Engine.Step();
        Console.WriteLine("HUD: lives {0}, coins {1}, time {2}", Hud(GameInfoNumber.InfoType.life), Hud(GameInfoNumber.InfoType.coin), Hud(GameInfoNumber.InfoType.time));
        Teleport(Scenes.CoinX - 2f, 0.7f, 0.2f);
        Hold(1.2f, KeyCode.RightArrow);
        Console.WriteLine("walked over 3 coins from {0}: coins {1}, lives {2} -> {3}", player.lifeupCoinCount - 2, GameMngr.CoinCount, lives, GameMngr.PlayerLife);
        Console.WriteLine("HUD: lives {0}, coins {1}, time {2}", Hud(GameInfoNumber.InfoType.life), Hud(GameInfoNumber.InfoType.coin), Hud(GameInfoNumber.InfoType.time));
        Engine.RunFor(0.5f);
        // Coins that were collected no longer exist, so only the ones not picked up are counted.
        Console.WriteLine("ground coins left: {0}", Array.FindAll(new[] { "coin0", "coin1", "coin2" }, c => GameObject.Find(c) != null).Length);
        CottoncandyStatus status = GameObject.Find("CottoncandyStatus").GetComponent<CottoncandyStatus>();
        // Cottoncandy[0] is the red candy, matched here with the red image of the HUD's candy
        // status.
        Console.WriteLine("before the candy: red candy {0}, HUD red {1}", player.Cottoncandy[0], status.red.enabled);
        Hold(0.6f, KeyCode.RightArrow);
        GameObject candy = GameObject.Find("cottoncandy_red");
        Console.WriteLine("touched the candy: red candy {0}, HUD red {1} blue {2} purple {3}, vanishing {4}", player.Cottoncandy[0], status.red.enabled, status.blue.enabled, status.purple.enabled, candy.GetComponent<Animator>().GetBool("Vanish"));
        // The vanish animation ends with the Vanished event.
        candy.SendMessage("Vanished");
        // One frame after Vanished lets the candy's removal take effect before it is looked for.
        Engine.Step();
        Console.WriteLine("after its vanish animation the candy is gone: {0}", GameObject.Find("cottoncandy_red") == null);
    }

    // Walks right into the item that a brick let out; returns whether the stage froze for a change.
    public static bool Collect(string item) {
        Input.SetKey(KeyCode.RightArrow, true);
        // Walking continues until the item object no longer exists, which means it was picked up,
        // or until 5 seconds have passed.
        Engine.RunUntil(() => GameObject.Find(item) == null, 5f);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Step();
        // Freezing is sampled one frame after the pickup. The method then waits for it to end and
        // 0.3 seconds more, so the next bump starts in the new form.
        bool frozen = StageManager.instance.Freezing;
        Engine.RunUntil(() => !StageManager.instance.Freezing, 3f);
        Engine.RunFor(0.3f);
        return frozen;
    }

    static void Pickups() {
        StartStage(PlayerCharacterState.mini);
        PlayerController player = PlayerController.instance;
        string[] items = { "item_potion", "item_carrot", "item_mouse" };
        // Brick i lets out items[i], so the mini picks up the potion, the carrot and the mouse in
        // turn, and the form before and after each pickup is printed.
        for (int i = 0; i < items.Length; i++) {
            PlayerCharacterState before = player.CharacterState;
            Bump("itemBrick" + i);
            bool frozen = Collect(items[i]);
            Console.WriteLine("{0} picks up {1}: stage frozen during the change {2}, now {3}, stage frozen {4}", before, items[i], frozen, player.CharacterState, StageManager.instance.Freezing);
        }

        // The player, a cat after the mouse, is placed 2.5 to the left of the water trigger and
        // walks right into it.
        Teleport(Scenes.WaterX - 2.5f, 0.7f, 0.2f);
        Hold(1f, KeyCode.RightArrow);
        Console.WriteLine("cat holds right into the water trigger: water action {0}, physics on {1}", player.IsCatWater, player.Rb2dSimulated);
        // The water action's animation ends with the WaterActionFinished event.
        player.SendMessage("WaterActionFinished");
        // After the event the player is given one frame before its state is printed.
        Engine.Step();
        Print("after the water action");

        // The acorn comes from the fourth item brick and the star from the fifth.
        Bump("itemBrick3");
        Console.WriteLine("{0} picks up item_acorn: stage frozen during the change {1}, now {2}", PlayerCharacterState.cat, Collect("item_acorn"), player.CharacterState);
        Bump("itemBrick4");
        Collect("item_star");
        StarShieldController shield = player.starShield.GetComponent<StarShieldController>();
        // The catch animation switches the shield on with the StarShieldOn event.
        shield.SendMessage("StarShieldOn");
        Console.WriteLine("star picked up: super {0}, shield shown {1}", player.IsSuper, shield.gameObject.activeSelf);
        EnemyContoller walnut = GameObject.Find("walnut_shield").GetComponent<EnemyContoller>();
        // With the shield on, the player walks into a walnut from 2 to the left, and both states
        // are printed.
        Teleport(Scenes.ShieldWalnutX - 2f, 0.7f, 0.1f);
        Hold(0.6f, KeyCode.RightArrow);
        Console.WriteLine("the shield touches a walnut: walnut {0}, player {1}", walnut.State, player.State);
        Animator anim = shield.GetComponent<Animator>();
        // First the shield's warning flag is awaited, then the end of the super state, each for at
        // most 5 seconds.
        Engine.RunUntil(() => anim.GetBool("ShieldOffSoon"), 5f);
        Console.WriteLine("the shield warns it ends soon: super {0}", player.IsSuper);
        Engine.RunUntil(() => !player.IsSuper, 5f);
        Console.WriteLine("the shield ended: super {0}, ShieldOn {1}", player.IsSuper, anim.GetBool("ShieldOn"));
    }

    static void BouncersAndPlatforms() {
        StartStage(PlayerCharacterState.girl);
        PlayerController player = PlayerController.instance;
        foreach (bool jumpHeld in new[] { false, true }) {
            // The player is dropped onto the bouncer with no settle, once without and once with
            // jump held. The top height over 1.5 seconds is printed for each.
            Teleport(Scenes.BouncerX, 3f, 0f);
            Console.WriteLine("falling on the bouncer{0}: rises to y {1:F2}", jumpHeld ? " with jump held" : "", (jumpHeld ? Hold(1.5f, KeyCode.Space) : Hold(1.5f)).y);
            Engine.RunUntil(() => player.Grounded, 3f);
        }

        Transform stool = GameObject.Find("stool").transform;
        // The player lands on the stool, then its x and the player's are printed 2 and 5 seconds
        // later to show the player carried along.
        Teleport(Scenes.StoolX, 2.5f);
        Console.WriteLine("stepped on the stool at x {0:F2}: on a moving object {1}", stool.position.x, player.IsOnMovingObject);
        Engine.RunFor(2f);
        Console.WriteLine("2 s later: stool x {0:F2}, player x {1:F2}", stool.position.x, player.transform.position.x);
        Engine.RunFor(3f);
        Console.WriteLine("3 s later, on the way back: stool x {0:F2}, player x {1:F2}", stool.position.x, player.transform.position.x);

        Transform cloud = GameObject.Find("floatingCloud").transform;
        float min = cloud.position.x, max = min;
        // The cloud's lowest and highest x over 4 seconds give the range of its swing.
        for (float t = 0f; t < 4f; t += Time.captureDeltaTime) {
            Engine.Step();
            min = Mathf.Min(min, cloud.position.x);
            max = Mathf.Max(max, cloud.position.x);
        }
        Console.WriteLine("floating cloud from x {0:F2}: swings between {1:F2} and {2:F2}", Scenes.FloatX, min, max);

        // The player is dropped from above the box. The method waits until it is held, then 0.5
        // seconds more so the state has settled.
        Teleport(Scenes.BoxX, 4f, 0f);
        Engine.RunUntil(() => player.IsConnectedToEnemy, 3f);
        Engine.RunFor(0.5f);
        Print("fell into the box");
        Console.WriteLine("held: in the box {0}, body shown {1}", player.IsInEnemyBox, player.Body.GetComponent<SpriteRenderer>().enabled);
        // Jump with right held for half a second is the way out of the box.
        Hold(0.5f, KeyCode.Space, KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        Print("jumped out of the box");
        Console.WriteLine("let out: held {0}, in the box {1}, body shown {2}", player.IsConnectedToEnemy, player.IsInEnemyBox, player.Body.GetComponent<SpriteRenderer>().enabled);
    }

    static void Acorns() {
        StartStage(PlayerCharacterState.squirrel);
        Teleport(Scenes.AcornWallX - 3f, 0.7f);
        // A one-frame press of G shoots an acorn. The sign of its localScale.x is printed as the
        // way it faces.
        Hold(Time.captureDeltaTime, KeyCode.G);
        Transform acorn = GameObject.Find("shootingItem_acorn").transform;
        Console.WriteLine("G: an acorn flies from x {0:F2} facing {1}", acorn.position.x, acorn.localScale.x);
        // The acorn's localScale.x turning negative marks its turn after hitting the wall.
        Engine.RunUntil(() => acorn.localScale.x < 0f, 2f);
        Console.WriteLine("it bounced off the wall at x {0:F2}: now facing {1}", acorn.position.x, acorn.localScale.x);
        EnemyContoller walnut = GameObject.Find("walnut_acorn").GetComponent<EnemyContoller>();
        // The destroyed acorn's transform reads as false, so the wait ends when the acorn is
        // removed.
        Engine.RunUntil(() => !acorn, 5f);
        Console.WriteLine("after its ground bounces the acorn is gone: {0}", !acorn);
        Hold(0.1f, KeyCode.LeftArrow);
        // After a short walk left, the next acorn flies toward the walnut, which is awaited until
        // it is dead; one more frame lets the acorn's removal take effect.
        Hold(0.05f, KeyCode.G);
        acorn = GameObject.Find("shootingItem_acorn").transform;
        Console.WriteLine("turned left, G again: an acorn flies from x {0:F2} toward the walnut at x {1:F2}", acorn.position.x, walnut.transform.position.x);
        Engine.RunUntil(() => walnut.State == EnemyState.dead, 2f);
        Engine.Step();
        Console.WriteLine("walnut {0}, acorn gone {1}", walnut.State, !acorn);
    }

    #region World
    public static StageBox Box(int stage) {
        // Boxes are numbered from 1 within the world that is loaded.
        return WorldManager.instance.GetStageBox(stage);
    }

    static string BoxState(StageBox box) {
        Transform score = box.score;
        // The boss box has no number images, so it prints only its theme, its lock state and the
        // best score if its score is shown.
        if (box.boss)
            return string.Format("{0}: boss box, theme {1}, {2}{3}", box.stageName, (StageTheme)box.GetStageInfo.stageTheme, box.GetStageInfo.unlocked ? "unlocked" : "locked",
                box.score.gameObject.activeSelf ? ", best score " + box.GetStageInfo.scoreMax : "");
        // A box with no number sprite prints "-". The best score and its height are printed only
        // while the score object is active.
        return string.Format("{0}: number {1}-{2}, theme {3}, {4}{5}", box.stageName,
            box.worldNumObj.GetComponent<SpriteRenderer>().sprite ? box.worldNumObj.GetComponent<SpriteRenderer>().sprite.name : "-",
            box.stageNumObj.GetComponent<SpriteRenderer>().sprite ? box.stageNumObj.GetComponent<SpriteRenderer>().sprite.name : "-",
            (StageTheme)box.GetStageInfo.stageTheme, box.GetStageInfo.unlocked ? "unlocked" : "locked",
            score.gameObject.activeSelf ? string.Format(", best score {0} shown at height {1:F2}", box.GetStageInfo.scoreMax, score.localPosition.y) : "");
    }

    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    // Taps the stage box where it shows, with the mouse.
    public static void TapBox(StageBox box) {
        // The tap uses the box's stageBox child, taken as a world point, through Click.
        Click(box.stageBox.position);
    }

    static void MapAndEnter() {
        StartFromTitle();
        PlayerInMap player = PlayerInMap.instance;
        Engine.Step();
        // After the map loads, the player walks onto the current box by itself; the method waits
        // up to 5 seconds for that.
        Engine.RunUntil(() => Box(1).playerEntered, 5f);
        for (int i = 1; i <= 3; i++)
            Console.WriteLine(BoxState(Box(i)));
        Console.WriteLine("the player walked onto the current stage {0}: at {1}, on it {2}", GameMngr.CurStageName, Pos(player.transform), Box(1).playerEntered);
        EnterStage(1);
        Console.WriteLine("tap on it: scene {0}, current stage {1}", Scene, GameMngr.CurStageName);
    }

    /// <summary>
    /// The frame each animator was first seen with its trigger set is recorded. The dictionary
    /// lasts for the whole run.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<Animator, int> started = new System.Collections.Generic.Dictionary<Animator, int>();

    // What a clip does: an animator set off by that trigger sends its clip's event once, a frame
    // after it started.
    static bool Clip(Transform t, string trigger, string clipEvent) {
        // A missing transform or animator, or a trigger not set, sends nothing.
        Animator anim = t ? t.GetComponent<Animator>() : null;
        if (!anim || !anim.GetBool(trigger))
            return false;
        if (!started.ContainsKey(anim))
            started[anim] = Time.frameCount;
        // The event waits one frame: a trigger first seen at frame 100 returns false at frame 100
        // and sends the event at frame 101.
        if (Time.frameCount <= started[anim])
            return false;
        // Setting the entry to int.MaxValue keeps frameCount at or below it, so each animator
        // sends its event once for the rest of the run.
        started[anim] = int.MaxValue;
        t.SendMessage(clipEvent);
        return true;
    }

    /// <summary>
    /// Runs the map until done, playing the map's clips: the candy shade's pop, the ways' build,
    /// the canon's shot and the vine bricks' growth.
    /// </summary>
    public static bool RunMap(Func<bool> done, float maxSeconds) {
        return Engine.RunUntil(() => {
            // WorldManager.instance is checked on each pass because the map may be unloaded while
            // this runs, for example when a tap enters a stage.
            for (int i = 1; i <= 3 && WorldManager.instance; i++) {
                StageBox box = Box(i);
                if (!box)
                    continue;
                if (Clip(box.candyShade, "PopShade", "ShadeOn"))
                    Console.WriteLine("{0}: the candy shade pops", box.stageName);
                if (Clip(box.way, "OpenWay", "WayBuilt"))
                    Console.WriteLine("{0}: its way is built", box.stageName);
                if (box.StageBoss && Clip(box.StageBoss.wayEndWorld, "OpenWay", "WayBuilt"))
                    Console.WriteLine("{0}: the way to the next world is built", box.stageName);
            }
            // The decoy box and the canon are looked up each frame, since they can become active
            // during the wait.
            GameObject fake = GameObject.Find("fakeStage");
            if (fake && Clip(fake.GetComponent<FakeStageBox>().way, "OpenWay", "WayBuilt"))
                Console.WriteLine("the decoy box's way is built");
            GameObject canon = GameObject.Find("canonPortalTrigger");
            if (canon && Clip(canon.transform, "Shoot", "ShootPlayer"))
                Console.WriteLine("the canon shoots");
            GameObject vine = GameObject.Find("vineLadderPortalTrigger");
            // The vine bricks get GrowEnd every frame, including new ones, so the vine ladder
            // grows as far as it can while the map runs.
            if (vine)
                foreach (Transform brick in vine.transform)
                    if (brick.GetComponent<LadderBrick>())
                        brick.SendMessage("GrowEnd");
            return done();
        }, maxSeconds);
    }

    // Drops the player into the stage's clear trigger: the stage clears and ends, and the map loads.
    public static void ClearThroughTrigger() {
        Transform trigger = GameObject.Find("StageClearTrigger").transform;
        // The player is dropped 2 above the trigger with no settle.
        Teleport(trigger.position.x, trigger.position.y + 2f, 0f);
        // The method waits up to 8 seconds for any world scene, then steps once so the map has had
        // its first frame.
        Engine.RunUntil(() => Scene.StartsWith("world"), 8f);
        Engine.Step();
    }

    // The clear on the map: it locks the input once the fade has ended and unlocks it at its end.
    public static void PlayClear() {
        // The first wait ends when the map locks the input; the second ends when it is unlocked
        // again at the clear's end.
        RunMap(() => PlayerInMap.instance.LockUserInputMove, 5f);
        RunMap(() => !PlayerInMap.instance.LockUserInputMove, 10f);
    }

    static void ClearAndUnlock() {
        // Past the help, which opens on the first play, the player walks into the stone from the
        // log path's end: the stage clears with its score.
        Teleport(Scenes.LogExitX + 1f, 0.7f);
        // With the help closed, RunAndJump walks from the log path's end and jumps under the stone
        // at WalkJumpX.
        ClickUi("btnHelpClose");
        RunAndJump(Scenes.LogExitX + 1f, false, WalkJumpX);
        // Going from the clear back to the map is given up to 15 seconds.
        Engine.RunUntil(() => Scene.StartsWith("world"), 15f);
        Engine.Step();
        StageBox box = Box(1);
        Console.WriteLine("back on the map: player at {0} on {1}, score shown {2}, input locked {3}", Pos(PlayerInMap.instance.transform), box.stageName, box.score.gameObject.activeSelf, PlayerInMap.instance.LockUserInputMove);
        // Each wait ends at one step of the clear on the map: the input lock, then the score
        // shown, then the unlock. The printed values show the state at each step.
        RunMap(() => PlayerInMap.instance.LockUserInputMove, 5f);
        Console.WriteLine("the fade ends: the player jumps from {0}", Pos(PlayerInMap.instance.transform));
        RunMap(() => box.score.gameObject.activeSelf, 5f);
        Console.WriteLine("it hits the box (bounced {0}): the score shows at height {1:F2}", box.IsBoxBounced, box.score.localPosition.y);
        RunMap(() => !PlayerInMap.instance.LockUserInputMove, 10f);
        Console.WriteLine("the score lifted to {0:F2}; candies red {1} blue {2} purple {3}", box.score.localPosition.y, box.candyRed.gameObject.activeSelf, box.candyBlue.gameObject.activeSelf, box.candyPurple.gameObject.activeSelf);
        // Box 2's state shows whether w1s1's clear unlocked it.
        Console.WriteLine(BoxState(Box(2)));
    }

    static void WalkAndEnter() {
        PlayerInMap player = PlayerInMap.instance;
        // The tap on box 2 makes the player walk to it; RunMap keeps the map's clips going during
        // the walk.
        TapBox(Box(2));
        RunMap(() => Box(2).playerEntered, 5f);
        Console.WriteLine("tap on w1s2: the player walks to {0}, current stage {1}", Pos(player.transform), GameMngr.CurStageName);
        // With box 2 current, the second tap on it enters stage w1s2, and the lives, scene and
        // stage are printed.
        EnterStage(2);
        Console.WriteLine("tap on it with {0} lives: scene {1}, current stage {2}", GameMngr.PlayerLife, Scene, GameMngr.CurStageName);
    }

    static void ClearStage2() {
        ClearThroughTrigger();
        // The canon portal and its decoy box are read before and after PlayClear, to show the
        // portal opening during the clear.
        StagePortal canon = GameObject.Find("canonPortal").GetComponent<StagePortal>();
        Console.WriteLine("back on the map: canon portal open {0}, decoy box shown {1}", canon.IsPortalActive, canon.fakeStage.gameObject.activeSelf);
        PlayClear();
        Console.WriteLine("after the clear: canon portal open {0}, decoy box shown {1}; {2}", canon.IsPortalActive, canon.fakeStage.gameObject.activeSelf, BoxState(Box(2)));
        Console.WriteLine(BoxState(Box(3)));
    }

    static void CanonAndBoss() {
        PlayerInMap player = PlayerInMap.instance;
        TapBox(Box(3));
        // Tapping box 3 makes the player walk to the canon; the first wait ends when it is inside
        // a portal, the second when it stands on box 3.
        RunMap(() => player.isInPortal, 5f);
        Console.WriteLine("tap on w1s3: the player walks and jumps into the canon at {0}", Pos(player.transform));
        RunMap(() => Box(3).playerEntered, 10f);
        Console.WriteLine("the canon carries it to {0} on floor {1}; current stage {2}, {3}", Pos(player.transform), player.PlayerFloor, GameMngr.CurStageName, Cam());
        EnterStage(3);
        // Two seconds in the boss stage give its music time to start before it is printed.
        Engine.RunFor(2f);
        Console.WriteLine("stage w1s3 ({0}): {1}", StageManager.instance.GetCurTheme(), Music(SoundManager.instance.bgmSource));
        ClearThroughTrigger();
        WorldChangeTrigger next = GameObject.Find("nextWorld").GetComponent<WorldChangeTrigger>();
        // After the boss clear, the review alert is given up to 15 seconds to open.
        RunMap(() => Shown("reviewAlert"), 15f);
        Console.WriteLine("after the clear the review alert opens: {0}, map player locked {1}", Shown("reviewAlert"), PlayerInMap.instance.LockUserInputMove);
        ClickUi("btnReviewLater");
        Console.WriteLine("later: review alert open {0}, map player locked {1}", Shown("reviewAlert"), PlayerInMap.instance.LockUserInputMove);
        // The world's end way becoming active marks the end of the boss box's clear, after which
        // world 2's unlock is read.
        RunMap(() => Box(3).StageBoss.wayEndWorld_extend.gameObject.activeSelf, 3f);
        Console.WriteLine("after the boss clear: world 2 unlocked {0}, next world trigger active {1}; {2}", GameMngr.GetWorldUnlocked(2), next.IsActive, BoxState(Box(3)));
    }

    static string Cam() {
        CameraFollowInMap follow = WorldManager.instance.cameraFollow;
        // The map camera's position and its x limits are printed together.
        return string.Format("camera {0} (x limits {1:F2} to {2:F2})", Pos(follow.transform), follow.MinX, follow.MaxX);
    }

    // A finger from one screen point to another over some frames; the mouse follows it.
    public static void Swipe(Vector2 from, Vector2 to, int frames) {
        // Every touch has fingerId 0. The mouse is moved and pressed along with it, so whichever
        // input the map reads sees the same drag.
        Input.SetTouches(new Touch() { position = from, phase = TouchPhase.Began });
        Input.SetMouse(from, true);
        Engine.Step();
        for (int i = 1; i <= frames; i++) {
            // The finger reaches the end point on the last of the given frames; with 10 frames it
            // moves a tenth of the way each frame.
            Vector2 at = Vector2.Lerp(from, to, (float)i / frames);
            Input.SetTouches(new Touch() { position = at, phase = TouchPhase.Moved });
            Input.SetMouse(at, true);
            Engine.Step();
        }
        Input.SetTouches(new Touch() { position = to, phase = TouchPhase.Ended });
        Input.SetMouse(to, false);
        Engine.Step();
    }

    static void MapCamera() {
        PlayerInMap player = PlayerInMap.instance;
        Console.WriteLine("player on floor {0} at {1}: {2}", player.PlayerFloor, Pos(player.transform), Cam());
        // The first swipe goes from 80% to 20% of the screen's width at 30% of its height; the
        // second goes from 20% to 90%.
        Swipe(new Vector2(Screen.width * 0.8f, Screen.height * 0.3f), new Vector2(Screen.width * 0.2f, Screen.height * 0.3f), 10);
        Engine.RunFor(2f);
        Console.WriteLine("finger swiped leftwards: {0}", Cam());
        Swipe(new Vector2(Screen.width * 0.2f, Screen.height * 0.3f), new Vector2(Screen.width * 0.9f, Screen.height * 0.3f), 10);
        Engine.RunFor(2f);
        Console.WriteLine("finger swiped rightwards: {0}", Cam());
        foreach (string floor in new[] { "map_ground", "map_sky" })
            Console.WriteLine("{0} shows {1}", floor, GameObject.Find(floor).GetComponent<SpriteRenderer>().sprite.name);
        // The three editor components are read through Unity's implicit bool, so the line prints
        // true if any of them is on its object.
        Console.WriteLine("editor helpers left in play: {0}", GameObject.Find("w1s1").GetComponent<StageBoxInEditor>() || GameObject.Find("map_ground").GetComponent<MapBackgroundInEditor>()
            || GameObject.Find("w1s1").GetComponent<SnapGridInEditor>());
    }

    static void SavedProgress(int lives) {
        Engine.Step();
        // After the reload the player walks from the world's start to box 3, which is current. It
        // may pass through the canon, so the wait also needs the player to be out of the portal.
        RunMap(() => Box(3).playerEntered && !PlayerInMap.instance.isInPortal, 15f);
        Console.WriteLine("the player walks from the world's start to the current box: at {0}, current stage {1}", Pos(PlayerInMap.instance.transform), GameMngr.CurStageName);
        for (int i = 1; i <= 3; i++)
            Console.WriteLine(BoxState(Box(i)) + (Box(i).GetStageInfo.cleared ? ", cleared" : ""));
        Console.WriteLine("lives {0} (before {1}), current stage {2}, world 2 unlocked {3}", GameMngr.PlayerLife, lives, GameMngr.CurStageName, GameMngr.GetWorldUnlocked(2));
        PlayerInMap player = PlayerInMap.instance;
        // Tapping box 1 from box 3's floor makes the player walk down; the wait ends when it stops
        // moving.
        TapBox(Box(1));
        RunMap(() => !player.IsMoving, 10f);
        Console.WriteLine("tap on w1s1 from the sky floor: the player walks to {0} on floor {1}, current stage {2}", Pos(player.transform), player.PlayerFloor, GameMngr.CurStageName);
        TapBox(Box(3));
        RunMap(() => Box(3).playerEntered, 10f);
        Console.WriteLine("tap on w1s3: the player walks back onto it at {0}", Pos(player.transform));
        // Box 3 is entered and cleared again to bring back the review alert, this time answered
        // with rate.
        EnterStage(3);
        ClearThroughTrigger();
        RunMap(() => Shown("reviewAlert"), 15f);
        Console.WriteLine("cleared again: review alert open {0}", Shown("reviewAlert"));
        ClickUi("btnReviewRate");
        Console.WriteLine("rate: review alert open {0}, map player locked {1}, saved rated {2}", Shown("reviewAlert"), player.LockUserInputMove, GameMngr.Rated);
    }

    static void WorldChange() {
        // The next world object is tapped as a world point, and the map is given 10 seconds to
        // load another scene.
        Click(GameObject.Find("nextWorld").transform.position);
        Engine.RunUntil(() => Scene != "world1", 10f);
        Console.WriteLine("tap where the way to the next world ends: the player walks into the world change: scene {0}, current stage {1}", Scene, GameMngr.CurStageName);
    }

    static void WorldChangeBack() {
        Engine.Step();
        PlayerInMap player = PlayerInMap.instance;
        // The previous world trigger turns active once the player stands at world 2's first box.
        WorldChangeTrigger prv = GameObject.Find("prvWorld").GetComponent<WorldChangeTrigger>();
        RunMap(() => prv.IsActive, 10f);
        Console.WriteLine("the player walks onto {0} at {1}: previous world trigger active {2}", GameMngr.CurStageName, Pos(player.transform), prv.IsActive);
        Click(prv.transform.position);
        Engine.RunUntil(() => Scene != "world2", 10f);
        Console.WriteLine("tap on it: the player walks left into the world change: scene {0}, current stage {1}", Scene, GameMngr.CurStageName);
        // Box 3 may not exist at first while world1 loads, so it is checked before playerEntered
        // is read.
        RunMap(() => Box(3) && Box(3).playerEntered && !PlayerInMap.instance.isInPortal, 15f);
        Console.WriteLine("it walks from the world's start through the canon to the last box: at {0}, current stage {1}", Pos(PlayerInMap.instance.transform), GameMngr.CurStageName);
        EnterStage(3);
        ClearThroughTrigger();
        // After the game has been rated, a third clear of w1s3 shows whether the review alert
        // opens again.
        PlayClear();
        Console.WriteLine("w1s3 cleared once more, the game rated: review alert open {0}, map player locked {1}", Shown("reviewAlert"), PlayerInMap.instance.LockUserInputMove);
    }

    // Walks as given, then waits until the portal has carried the player onto the box.
    static void ThroughPortal(string portal, Action walk, StageBox to) {
        PlayerInMap player = PlayerInMap.instance;
        walk();
        // The first wait ends when the player enters the portal, whose position is kept as the
        // entry point. The second wait ends once it has been carried onto the target box and out
        // of the portal.
        RunMap(() => player.isInPortal, 10f);
        string entry = Pos(player.transform);
        RunMap(() => to.playerEntered && !player.isInPortal, 15f);
        Console.WriteLine("into the {0} at {1}: carried to {2} on floor {3}, current stage {4}", portal, entry, Pos(player.transform), player.PlayerFloor, GameMngr.CurStageName);
    }

    static void FallPortals() {
        // As after clears of w2s1 and w2s2: the boxes after them are unlocked.
        WorldManager.instance.GetStageInfo("w2s2").unlocked = WorldManager.instance.GetStageInfo("w2s3").unlocked = true;
        // Tapping the next world's object on the world1 map loads world 2, where the player walks
        // onto box 1.
        Click(GameObject.Find("nextWorld").transform.position);
        Engine.RunUntil(() => Scene == "world2", 10f);
        RunMap(() => Box(1) && Box(1).playerEntered, 10f);
        // Tapping box 2 makes the player walk into the hole, and tapping box 3 leads it into the
        // log path.
        ThroughPortal("hole", () => TapBox(Box(2)), Box(2));
        ThroughPortal("log path", () => TapBox(Box(3)), Box(3));
        // The world loads again with w2s2 current, as after a return from that stage.
        PlayerInMap player = PlayerInMap.instance;
        // UpdateCurrentStage makes w2s2 current and GoWorld reloads the map. The wait ends when a
        // new PlayerInMap exists and box 2 is found.
        GameMngr.UpdateCurrentStage(2, 2);
        GameMngr.GoWorld();
        Engine.RunUntil(() => PlayerInMap.instance != player && Box(2), 5f);
        // No tap is given: after the reload the player walks from the world's start by itself,
        // through the hole onto box 2.
        ThroughPortal("hole", () => { }, Box(2));
        // Tapping box 1 from box 2 sends the player over the propeller cliff, and it ends on box
        // 3.
        ThroughPortal("propeller cliff", () => TapBox(Box(1)), Box(3));
        // A new run in world 1 with w1s2 current: the vine ladder has been open since w1s3 was unlocked.
        GameMngr.UpdateCurrentStage(1, 2);
        // StartFromTitle loads world 1 from the save with w1s2 current, and the player walks onto
        // box 2.
        StartFromTitle();
        Engine.Step();
        RunMap(() => Box(2).playerEntered, 10f);
        GameObject vine = GameObject.Find("vineLadderPortalTrigger");
        Console.WriteLine("vine ladder open {0}, its bricks {1}", vine.GetComponent<PortalActionTrigger>().IsActive, vine.GetComponentsInChildren<LadderBrick>().Length);
    }
    #endregion

    #region Boss stage
    static string BossCamera() {
        // The boss stage camera is read through StageManager; its follow target's name shows whom
        // it follows.
        CameraFollow cam = StageManager.instance.StageCamera;
        return string.Format("camera follows {0} at ({1:F2}, {2:F2}), size {3:F2}", cam.followAnchor.name, cam.transform.position.x, cam.transform.position.y, Camera.main.orthographicSize);
    }

    // Fires each brick's animation event (CloseShutter or OpenShutter) half a second after it starts
    // to move, as its clip would, and prints how many bricks were moving before the event.
    public static void Shutter(Transform parent, bool open) {
        // When opening, a brick counts as moving once its animator's OpenShutter flag is set and
        // it isn't opened yet. When closing, any brick not yet closed counts.
        Func<ShutterBrick[]> moving = () => Array.FindAll(parent.GetComponentsInChildren<ShutterBrick>(),
            b => open ? b.GetComponent<Animator>().GetBool("OpenShutter") && !b.ShutterOpened : !b.ShutterClosed);
        // The loop takes three bricks, one per round. In each round the first moving brick gets
        // its event half a second after it starts, and the count of bricks moving before the event
        // is printed.
        for (int i = 0; i < 3; i++) {
            Engine.RunUntil(() => moving().Length > 0, 5f);
            Engine.RunFor(0.5f);
            ShutterBrick[] bricks = moving();
            bricks[0].SendMessage(open ? "OpenShutter" : "CloseShutter");
            Console.WriteLine("brick at {0} {1}: {2} brick moving before its event, wall {3}", Pos(bricks[0].transform), open ? "opened" : "closed", bricks.Length, bricks[0].GetComponent<EdgeCollider2D>().enabled ? "on" : "off");
        }
    }

    // Drops the player onto the boss's head once the player may touch enemies again.
    public static void Stomp(EnemyBossController boss) {
        // The drop waits until the player can be hurt again and the boss isn't jumping, for at
        // most 10 seconds.
        Engine.RunUntil(() => PlayerController.instance.State == PlayerState.active && !boss.GetComponent<Animator>().GetBool("Jumping"), 10f);
        // The player is placed 1 above the top of the boss's body collider with no settle, so it
        // falls straight onto the boss.
        Teleport(boss.transform.position.x, boss.bodyCollider.bounds.max.y + 1f, 0f);
        int power = boss.enemyPower;
        // The wait ends when the boss's power changes, which is a stomp, or when the player stops
        // being active, which means it was hit; it lasts at most 2 seconds.
        Engine.RunUntil(() => boss.enemyPower != power || PlayerController.instance.State != PlayerState.active, 2f);
    }

    static void BossFight() {
        PlayerController player = PlayerController.instance;
        BossStageTrigger trigger = GameObject.Find("BossStageTrigger").GetComponent<BossStageTrigger>();
        EnemyBossController boss = trigger.myBoss;
        Animator bossAnim = boss.GetComponent<Animator>();
        CameraFollow cam = StageManager.instance.StageCamera;
        AudioSource bgm = SoundManager.instance.bgmSource;
        Vector3 start = boss.transform.position;
        Input.SetKey(KeyCode.RightArrow, true);
        // Right is held until the trigger locks the control pad, then released; the trigger then
        // moves the player to its start point.
        Engine.RunUntil(() => player.LockControllPad, 5f);
        Input.SetKey(KeyCode.RightArrow, false);
        Console.WriteLine("foot in the trigger at x {0:F2}: pad locked {1}, pushed at {2:F2} toward the start point x {3:F2}", player.transform.position.x, player.LockControllPad, player.Velocity.x, trigger.playerStartPos.position.x);
        Engine.RunUntil(() => trigger.PlayerEntered, 5f);
        Console.WriteLine("at the start point x {0:F2}: pad locked {1}, boss attacking {2}", player.transform.position.x, player.LockControllPad, bossAnim.GetBool("StartAttack"));
        Engine.RunFor(1.5f);
        Console.WriteLine("music {0}; {1}", bgm.clip.name, BossCamera());
        // The entrance shutter closes behind the player, one brick at a time.
        Shutter(trigger.transform, false);

        float top = float.MinValue;
        // The highest y is updated inside the condition on every frame. The wait ends once the
        // boss has been above y 0 and has at least one jump counted.
        Engine.RunUntil(() => (top = Mathf.Max(top, boss.transform.position.y)) > 0f && boss.JumpCount > 0, 15f);
        // traceOn turned off is printed as the camera shaking.
        Console.WriteLine("the boss walked from ({0:F2}, {1:F2}) to {2} and jumped {3:F2} high; landed: camera shaking {4}, jumps {5}", start.x, start.y, Pos(boss.transform), top - start.y, !cam.traceOn, boss.JumpCount);
        int power = boss.enemyPower;
        Stomp(boss);
        Console.WriteLine("stomped: boss power {0} -> {1}, hurt {2}, player bounced up at {3:F2}", power, boss.enemyPower, bossAnim.GetBool("Hurt"), player.Velocity.y);
        // The spin is awaited, then a change of FacingDir marks the boss hitting the wall and
        // turning.
        Engine.RunUntil(() => bossAnim.GetBool("Spin"), 5f);
        float facing = boss.FacingDir;
        Engine.RunUntil(() => boss.FacingDir != facing, 5f);
        Console.WriteLine("spinning at {0:F2}, hit the wall at {1}: turned {2}, camera shaking {3}", boss.GetComponent<Rigidbody2D>().velocity.x, Pos(boss.transform), boss.FacingDir > 0 ? "right" : "left", !cam.traceOn);
        PlayerCharacterState form = player.CharacterState;
        // The player's form before the hit and after it, once the player is recovering, shows what
        // the boss's side hit took.
        Engine.RunUntil(() => player.State == PlayerState.recovering, 5f);
        Console.WriteLine("the boss ran into the player's side at x {0:F2}: player {1}, {2} -> {3}", player.transform.position.x, player.State, form, player.CharacterState);
        Engine.RunUntil(() => !bossAnim.GetBool("Spin"), 5f);

        // The second stomp follows the end of the spin. Three seconds later the method checks
        // whether the boss object has been destroyed.
        Stomp(boss);
        Console.WriteLine("stomped again: boss power {0}, colliders on {1}", boss.enemyPower, boss.bodyCollider.enabled);
        Engine.RunFor(3f);
        Console.WriteLine("boss gone {0}; music {1}; {2}", !boss, bgm.clip.name, BossCamera());
        // The exit shutter opens brick by brick, and the player walks right through it for 3
        // seconds.
        Shutter(GameObject.Find("BossStageExit").transform, true);
        float x = player.transform.position.x;
        Hold(3f, KeyCode.RightArrow);
        Console.WriteLine("walked right from x {0:F2} through the open exit to x {1:F2}", x, player.transform.position.x);
    }
    #endregion

    #region Enemies
    public static EnemyContoller Enemy(string name) {
        GameObject go = GameObject.Find(name);
        // A missing enemy gives null, so the callers test it before use.
        return go ? go.GetComponent<EnemyContoller>() : null;
    }

    static string Seen(string name) {
        EnemyContoller enemy = Enemy(name);
        // An enemy that no longer exists prints as gone; a facing note is added only when it faces
        // right.
        return enemy ? string.Format("{0} {1} at ({2:F2}, {3:F2}){4}", name, enemy.State, enemy.transform.position.x, enemy.transform.position.y, enemy.IsFacingLeft ? "" : " facing right") : name + " gone";
    }

    static string PlayerSeen() {
        PlayerController p = PlayerController.instance;
        return string.Format("player {0} {1} at ({2:F2}, {3:F2}) vel ({4:F2}, {5:F2})", p.CharacterState, p.State, p.transform.position.x, p.transform.position.y, p.Velocity.x, p.Velocity.y);
    }

    static void StompGrabThrow() {
        PlayerController player = PlayerController.instance;
        // The player is dropped onto the walnut with no settle; the wait ends when the walnut
        // becomes a shell that can be thrown.
        Teleport(7.4f, 3f, 0f);
        Engine.RunUntil(() => Enemy("walnut").State == EnemyState.canThrow, 2f);
        Console.WriteLine("dropped onto the walnut: {0}; the player bounces up at {1:F2}", Seen("walnut"), player.Velocity.y);
        Teleport(3f, 0.7f);
        // F stays held through the Hold, because Hold releases only the keys it was given, so the
        // player runs into the shell and holds it. Releasing F one frame later throws it.
        Input.SetKey(KeyCode.F, true);
        Hold(1f, KeyCode.RightArrow);
        Console.WriteLine("run held against the shell: grabbing {0}, {1}", player.Grabbing, Seen("walnut"));
        Input.SetKey(KeyCode.F, false);
        Engine.Step();
        Console.WriteLine("run released: grabbing {0}, {1}", player.Grabbing, Seen("walnut"));
        // The thrown shell turning to face left means it hit the wall, and the other enemies'
        // states show what it struck.
        Engine.RunUntil(() => Enemy("walnut").IsFacingLeft, 3f);
        Console.WriteLine("the shell hit the wall: {0}; {1}; {2}", Seen("walnut"), Seen("chestnut"), Seen("chestnutStanding"));
        Engine.RunUntil(() => player.State != PlayerState.active, 3f);
        Console.WriteLine("it comes back into the player: {0}", PlayerSeen());
        Teleport(25f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        // Walking right into the second shell sends it off. Its fall into the mud is awaited until
        // it is dead, and one second later it is shown again.
        Engine.RunUntil(() => Enemy("shell").State == EnemyState.thrown, 2f);
        Input.SetKey(KeyCode.RightArrow, false);
        Console.WriteLine("walked into the second shell: {0}", Seen("shell"));
        Engine.RunUntil(() => Enemy("shell").State == EnemyState.dead, 2f);
        Console.WriteLine("it slides into the mud: {0}, absorbed {1}", Seen("shell"), Enemy("shell").GetComponent<Animator>().GetBool("Absorbed"));
        Engine.RunFor(1f);
        Console.WriteLine("then: {0}", Seen("shell"));
    }

    // Walks right from fromX, or runs with F, into the walker until one of the two is hit.
    static void IntoTheSide(string walker, float fromX, params KeyCode[] keys) {
        PlayerController player = PlayerController.instance;
        Teleport(fromX, 0.7f);
        EnemyContoller enemy = Enemy(walker);
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        // The walk ends when the player is hurt, the enemy is gone, or the enemy's state comes
        // after attack in EnemyState, which this code takes as the enemy being hit.
        Engine.RunUntil(() => player.State != PlayerState.active || !enemy || enemy.State > EnemyState.attack, 3f);
        foreach (KeyCode key in keys)
            Input.SetKey(key, false);
        Console.WriteLine("{0} into the {1}'s side from x {2}: {3}; {4}", keys.Length > 1 ? "ran" : "walked", walker, fromX, PlayerSeen(), Seen(walker));
    }

    // Waits for the stage to fail and load again (or the map), and tells what the player starts with.
    static string AfterFail(int lives) {
        PlayerController before = PlayerController.instance;
        // A reload of the stage gives a new PlayerController instance, and a failure that goes to
        // the map changes the scene; either ends the wait.
        Engine.RunUntil(() => PlayerController.instance != before || SceneManager.GetActiveScene().name != "w1s2", 8f);
        Engine.RunFor(0.5f);
        PlayerController p = PlayerController.instance;
        // On the map there is no PlayerController, so only the lives and the scene are printed.
        return string.Format("lives {0} -> {1}, scene {2}{3}", lives, GameMngr.PlayerLife, SceneManager.GetActiveScene().name,
            p ? string.Format(", the {0} starts at ({1:F2}, {2:F2}) holding candies {3}", p.CharacterState, p.transform.position.x, p.transform.position.y, string.Join(" ", p.Cottoncandy)) : "");
    }

    static void HurtAndDeath() {
        PlayerController player = PlayerController.instance;
        // At x 36 a walker reaches the girl, and the states printed after the hit show the
        // recovery.
        Teleport(36f, 0.7f);
        Engine.RunUntil(() => player.State != PlayerState.active, 3f);
        Console.WriteLine("a walker touches the girl from the side: {0}", PlayerSeen());
        Engine.RunUntil(() => player.State == PlayerState.recovering, 3f);
        Engine.RunFor(0.5f);
        Console.WriteLine("{0}; {1}", PlayerSeen(), Seen("chestnutWalker"));
        Engine.RunUntil(() => player.State == PlayerState.active, 5f);
        // The lives are read before each failure, so AfterFail can print the count before and
        // after.
        int lives = GameMngr.PlayerLife;
        Teleport(44f, 0.7f);
        Hold(1f, KeyCode.RightArrow);
        Console.WriteLine("the mini walks into the enemy platform: {0}", PlayerSeen());
        Console.WriteLine("the stage fails: {0}", AfterFail(lives));

        player = PlayerController.instance;
        Teleport(52f, 0.7f);
        // As a candy pickup does.
        player.SetCottoncandy(1, true);
        // The jump up into the crystal ball from below sets the checkpoint, which is read from
        // StageManager.RevivalPos.
        JumpHeight(0.6f);
        Vector3 revival = StageManager.instance.RevivalPos;
        Console.WriteLine("jumped into the crystal ball from below: checkpoint ({0:F2}, {1:F2})", revival.x, revival.y);
        lives = GameMngr.PlayerLife;
        Hold(1.5f, KeyCode.RightArrow);
        Console.WriteLine("walked into the death tile: {0}; {1}", PlayerSeen(), AfterFail(lives));

        lives = GameMngr.PlayerLife;
        // The press at x 62.5 crushes the player, and IsStuckInGround is read before the next
        // failure is awaited.
        Teleport(62.5f, 0.7f);
        Hold(0.5f, KeyCode.RightArrow);
        Console.WriteLine("walked under the press: crushed {0}; {1}", PlayerController.instance.IsStuckInGround, AfterFail(lives));

        // The last life: the timer runs out.
        GameMngr.AddLife(1 - GameMngr.PlayerLife);
        // AddLife with 1 minus the lives leaves exactly one; with 4 lives it adds -3. A time limit
        // of 1 second then ends the stage, to show what happens when the last life is lost.
        StageManager.instance.timeLimit = 1f;
        Console.WriteLine("time limit set to 1 s with one life left: {0}", AfterFail(1));
    }

    // Steps while watching an enemy: its x and y ranges and where it turned.
    static string Track(string name, float seconds) {
        EnemyContoller e = Enemy(name);
        Vector2 min = e.transform.position, max = min;
        bool left = e.IsFacingLeft;
        string turns = "";
        // The loop stops early if the enemy is destroyed, and the last state is then printed as
        // gone.
        for (float t = 0f; t < seconds && e; t += Time.captureDeltaTime) {
            Engine.Step();
            min = Vector2.Min(min, e.transform.position);
            max = Vector2.Max(max, e.transform.position);
            // Each change of facing appends the x where it happened, so a walker that turns twice
            // prints two positions.
            if (e.IsFacingLeft != left) {
                left = e.IsFacingLeft;
                turns += string.Format(" {0:F2}", e.transform.position.x);
            }
        }
        return string.Format("{0} {1}: x {2:F2}..{3:F2}, y {4:F2}..{5:F2}, turned at x [{6} ]", name, e ? e.State.ToString() : "gone", min.x, max.x, min.y, max.y, turns);
    }

    static void EnemyMovement() {
        EnemyContoller walker = Enemy("walker");
        // The walker far from the player is checked for a switched-off body and a stopped
        // animation.
        Console.WriteLine("the walker 123 away sleeps: simulated {0}, animation speed {1}", walker.Rb2d.simulated, walker.GetComponent<Animator>().speed);
        // Each teleport with no settle puts the player near one enemy, and Track follows that
        // enemy for the given seconds.
        Teleport(117f, 0.7f, 0f);
        Console.WriteLine("{0}; simulated {1}", Track("walker", 6f), walker.Rb2d.simulated);
        Teleport(141f, 0.7f, 0f);
        Console.WriteLine("{0}", Track("pingpongH", 6f));
        Teleport(131f, 0.7f, 0f);
        // The follower is tracked from two player positions, to compare how it moves as the player
        // gets nearer.
        Console.WriteLine("player at 131: {0}", Track("follower", 1f));
        Teleport(139f, 0.7f, 0f);
        Console.WriteLine("player at 139: {0}", Track("follower", 1.5f));
        Teleport(151f, 0.7f, 0f);
        Console.WriteLine("{0}", Track("pingpongV", 4f));
        Teleport(161f, 0.7f, 0f);
        Console.WriteLine("{0}", Track("pingpongGround", 6f));

        EnemyContoller root = Enemy("root");
        Teleport(171f, 0.7f);
        Console.WriteLine("root approached: {0}, body collider on {1}, GroundThrough {2}", root.State, root.BodyCollider.enabled, root.GetComponent<Animator>().GetBool("GroundThrough"));
        // The events of its coming-out animation.
        root.SendMessage("OutOfGround");
        root.SendMessage("Land");
        Console.WriteLine("out of the ground and landed: body collider on {0}, moving type {1}; {2}", root.BodyCollider.enabled, root.enemyMovingType, Track("root", 1f));
        Teleport(181f, 0.7f);
        Console.WriteLine("{0}", Track("faller", 1f));
        // StartFallDown is sent to the faller by hand, and it is tracked for a second before and
        // after the event.
        Enemy("faller").SendMessage("StartFallDown");
        Console.WriteLine("StartFallDown: {0}", Track("faller", 1f));
        Teleport(191f, 0.7f, 0f);
        Console.WriteLine("{0}", Track("ghost", 1f));
        Teleport(201f, 0.7f);
        EnemyContoller jumper = Enemy("scarecrow");
        Console.WriteLine("scarecrow approached: {0}, Jump {1}", jumper.State, jumper.GetComponent<Animator>().GetBool("Jump"));
        // ReadyToJump is sent to the scarecrow by hand, and it is tracked for 1.5 seconds after.
        jumper.SendMessage("ReadyToJump");
        Console.WriteLine("ReadyToJump: {0}", Track("scarecrow", 1.5f));

        SpriteRenderer passing = GameObject.Find("FadeWhenPassed").GetComponent<SpriteRenderer>();
        // The object's alpha is read 0.2 seconds after the player passes it, and whether it still
        // exists a second later.
        Teleport(213f, 0.7f, 0.2f);
        Console.WriteLine("passed the fading object: alpha {0:F2}", passing.color.a);
        Engine.RunFor(1f);
        Console.WriteLine("a second later: shown {0}", Shown("FadeWhenPassed"));

        EnemyContoller toRight = Enemy("walkerToRight"), toLeft = Enemy("walkerToLeft");
        Teleport(Scenes.MeetX - 6f, 0.7f, 0f);
        // The wait ends when either walker turns: toRight facing left or toLeft facing right.
        Engine.RunUntil(() => toRight.IsFacingLeft || !toLeft.IsFacingLeft, 3f);
        Console.WriteLine("two walkers meet head-on and turn apart: {0}; {1}", Seen("walkerToRight"), Seen("walkerToLeft"));
    }

    static void Spawner() {
        Teleport(Scenes.SpawnerX - 6f, 0.7f);
        EnemyContoller chestnut = Enemy("Enemies-chestnut");
        Console.WriteLine("the spawner's enemy: {0}", Seen("Enemies-chestnut"));
        // The spawner's chestnut is stomped from 3 above; the time of its removal is kept to
        // measure how long it takes to come back.
        Teleport(chestnut.transform.position.x, 3f, 0f);
        Engine.RunUntil(() => !chestnut, 3f);
        float gone = Time.time;
        Console.WriteLine("stomped: gone {0}", !chestnut);
        // Enemy returns null until the spawner brings back an object with the same name, which
        // ends the wait.
        Engine.RunUntil(() => Enemy("Enemies-chestnut"), 5f);
        Console.WriteLine("{0:F1} s later it is back: {1}", Time.time - gone, Seen("Enemies-chestnut"));
        Teleport(Scenes.SpawnerX - 4f, 0.7f);
        // The squirrel shoots one acorn from 4 to the left of the spawner. Five seconds after the
        // chestnut dies, the method shows whether it came back again.
        Hold(Time.captureDeltaTime, KeyCode.G);
        chestnut = Enemy("Enemies-chestnut");
        Engine.RunUntil(() => !chestnut, 3f);
        Engine.RunFor(5f);
        Console.WriteLine("G: the acorn kills it; 5 s later: {0}", Seen("Enemies-chestnut"));
    }

    static int Bullets() {
        GameObject bullets = GameObject.Find("EnemyBullet");
        // With no EnemyBullet object the count is 0.
        return bullets ? bullets.transform.childCount : 0;
    }

    static void ShootersAndSpawners() {
        PlayerController player = PlayerController.instance;
        Teleport(74f, 0.7f);
        EnemyContoller plant = Enemy("shootplant");
        Console.WriteLine("near the plant: {0}", Seen("shootplant"));
        // The attack animation's event.
        plant.SendMessage("FireBullet");
        // Half a second after FireBullet, the bullets still under EnemyBullet are counted.
        Engine.RunFor(0.5f);
        Console.WriteLine("it fires: bullets {0} (one went into the ground)", Bullets());
        // The wait ends when a bullet hits the player; one more frame lets the bullet's removal
        // show in the second count.
        Engine.RunUntil(() => player.State != PlayerState.active, 3f);
        Engine.Step();
        Console.WriteLine("the other reaches the player: {0}; bullets {1}", PlayerSeen(), Bullets());

        Teleport(88f, 3f, 0f);
        // The player is dropped into the cannon, which is given 2 seconds to take it.
        Engine.RunUntil(() => player.InCanon, 2f);
        Console.WriteLine("dropped into the cannon: in cannon {0}, {1}", player.InCanon, PlayerSeen());
        // The shoot animation's event.
        GameObject.Find("Canon").SendMessage("ShootPlayer");
        // Ten frames after ShootPlayer, the player is read again to show it left the cannon.
        Engine.Step(10);
        Console.WriteLine("the cannon shoots: in cannon {0}, {1}", player.InCanon, PlayerSeen());
        Engine.RunUntil(() => player.Grounded, 4f);

        Teleport(91f, 0.7f);
        // Three seconds beside the pot give it time to throw walnuts; their count is printed next
        // to the limit of 2.
        Engine.RunFor(3f);
        Console.WriteLine("near the magic pot 3 s: walnuts {0} (limit 2)", Walnuts().Length);
        EnemyContoller first = Walnuts()[0];
        // A stomp makes it a shell, an acorn then knocks the shell away.
        first.TakeDamage("player", player.DamagePoint);
        // The second call, with the "playerweapon" source, hits the shell that the first call
        // made.
        first.TakeDamage("playerweapon", player.DamagePoint);
        Engine.RunFor(1f);
        Console.WriteLine("one is beaten: it is gone {0}, the pot throws another: walnuts {1}", first == null, Walnuts().Length);
        Teleport(99f, 0.7f);
        // The spawners left under SpawnerGroup and the walnuts are counted once the player is near
        // the group.
        Console.WriteLine("near the spawner group: spawners left {0}, walnuts {1}", GameObject.Find("SpawnerGroup").transform.childCount, Walnuts().Length);
    }

    // The walnuts that the pot and the spawners have thrown out.
    public static EnemyContoller[] Walnuts() {
        // Any enemy under Enemies whose name ends with "walnut" counts, whether the pot or a
        // spawner made it.
        return Array.FindAll(GameObject.Find("Enemies").GetComponentsInChildren<EnemyContoller>(), e => e.name.EndsWith("walnut"));
    }
    #endregion

    #region Stage end
    // A new game as after installing: no save, the map of world 1, the player on the first box.
    public static void NewGame() {
        // Deleting the save folder gives the state of a first install; StartWorld then loads
        // world1 with no save.
        Directory.Delete(Application.persistentDataPath, true);
        StartWorld();
        Engine.RunUntil(() => Box(1).playerEntered, 5f);
    }

    // Taps the box the player stands on and plays until the stage's fade-in has ended.
    public static void EnterStage(int stage) {
        TapBox(Box(stage));
        // The scene name must start with "w", the current world number and "s". In world 1 that is
        // "w1s", so map scenes such as world1 don't count.
        Engine.RunUntil(() => Scene.StartsWith("w" + GameMngr.CurWorld + "s"), 5f);
        // The method returns only after the screen fader has finished fading the stage in.
        Engine.RunUntil(() => !GameMngr.instance.GetComponent<ScreenFader>().IsFading, 5f);
    }

    public static StageInfo StageInfoOf(string stage) {
        // A stage name that isn't in the list gives a null result.
        return GameMngr.StageInfos.Find(s => s.stageName == stage);
    }

    public static string HelpPage() {
        // The help page is read from the sprite shown on the help panel's image.
        return GameObject.Find("helpPanel").GetComponent<Image>().sprite.name;
    }

    static void Help() {
        PlayerController player = PlayerController.instance;
        Console.WriteLine("stage {0}, played {1} times before", Scene, StageManager.instance.Playtimes);
        // Walking right from 3 to the left of the help trigger continues until the game pauses for
        // the help.
        Teleport(Scenes.HelpX - 3f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.RunUntil(() => !GameMngr.IsPlaying, 3f);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Step();
        Console.WriteLine("walked to x {0:F2}: help panel open {1} at page {2}, game paused {3}, {4}", player.transform.position.x, Shown("helpPanel"), HelpPage(), !GameMngr.IsPlaying, player.MoveState);
        float x = player.transform.position.x;
        // With the help open, the player's move over one second and the timer on the HUD show
        // whether the stage is paused.
        Engine.RunFor(1f);
        Console.WriteLine("1 s later: player moved {0:F2}, time shown {1}", player.transform.position.x - x, Hud(GameInfoNumber.InfoType.time));
        ClickUi("btnHelpPage2");
        Console.WriteLine("page 2 button: page {0}", HelpPage());
        ClickUi("btnHelpPage1");
        Console.WriteLine("page 1 button: page {0}", HelpPage());
        // The swipes span pixels 1500 to 500 at height 540, leftwards and then back, each over 10
        // frames.
        Swipe(new Vector2(1500f, 540f), new Vector2(500f, 540f), 10);
        Console.WriteLine("swiped leftwards: page {0}", HelpPage());
        Swipe(new Vector2(500f, 540f), new Vector2(1500f, 540f), 10);
        Console.WriteLine("swiped rightwards: page {0}", HelpPage());
        ClickUi("btnHelpClose");
        Console.WriteLine("close button: help panel open {0}, game paused {1}", Shown("helpPanel"), !GameMngr.IsPlaying);
        Engine.RunFor(1f);
        Print("1 s later");
    }

    // The screen's darkness: the fader's alpha, the last colour drawn.
    static float Dark() {
        // GUI.color's alpha is read as the fader's darkness: 0 when clear and higher as the screen
        // darkens.
        return GUI.color.a;
    }

    static void Warp() {
        PlayerController player = PlayerController.instance;
        // The player is dropped onto the pipe with no settle. The printed steps follow the warp:
        // it starts, physics turns off when the player moves, it is pushed out, the warp ends, and
        // the player lands.
        Teleport(Scenes.WarpInX, 4f, 0f);
        Engine.RunUntil(() => player.IsWarping, 3f);
        Console.WriteLine("dropped onto the pipe: warping at {0}, screen darkness {1:F2}", Pos(player.transform), Dark());
        Engine.RunUntil(() => !player.Rb2dSimulated, 3f);
        Console.WriteLine("faded out to {0:F2}: the player is moved to {1}, camera to {2}", Dark(), Pos(player.transform), Pos(Camera.main.transform));
        Engine.RunUntil(() => player.Velocity.y > 0f, 3f);
        Console.WriteLine("the exit pushes the player out: velocity ({0:F2}, {1:F2}), screen darkness {2:F2}", player.Velocity.x, player.Velocity.y, Dark());
        Engine.RunUntil(() => !player.IsWarping, 3f);
        Engine.RunUntil(() => player.Grounded, 3f);
        Engine.RunFor(0.5f);
        Console.WriteLine("warp over: player at {0}, screen darkness {1:F2}", Pos(player.transform), Dark());
    }

    static void LogPath() {
        PlayerController player = PlayerController.instance;
        Teleport(Scenes.LogPathX - 2f, 0.7f);
        Input.SetKey(KeyCode.RightArrow, true);
        // Walking right stops as soon as the log path takes the player.
        Engine.RunUntil(() => player.IsOnLogPath, 3f);
        Input.SetKey(KeyCode.RightArrow, false);
        Console.WriteLine("walked into the log's mouth: on the log path at {0}, masked {1}, pad locked {2}", Pos(player.transform), GameObject.Find("logPath").GetComponent<LogPathEntree>().IsPlayerMaskOn, player.LockControllPad);
        float top = float.MinValue;
        // The top y is updated inside the condition; the wait ends once the player has been above
        // y 0 and has left the path. What RunUntil returns is printed as whether the player was
        // let out.
        bool moved = Engine.RunUntil(() => (top = Mathf.Max(top, player.transform.position.y)) > 0f && !player.IsOnLogPath, 10f);
        Console.WriteLine("carried over the wall (top y {0:F2}), let out {1} at {2} with velocity ({3:F2}, {4:F2})", top, moved, Pos(player.transform), player.Velocity.x, player.Velocity.y);
        Engine.RunUntil(() => player.Grounded, 3f);
        Engine.RunFor(0.3f);
        Print("landed after the log path");
    }

    /// <summary>
    /// The run starts its jump 1.4 before the stone and the walk 1.1 before it, 0.3 earlier for the
    /// faster run.
    /// </summary>
    public const float WalkJumpX = Scenes.StoneX - 1.1f, RunJumpX = Scenes.StoneX - 1.4f;

    // Runs (or walks) right from x and jumps at jumpX under the stone.
    // Returns the top speeds before and after the ending flag.
    public static Vector2 RunAndJump(float x, bool run, float jumpX) {
        PlayerController player = PlayerController.instance;
        Teleport(x, 0.7f, 0.2f);
        float top = 0f, flagTop = 0f;
        Input.SetKey(KeyCode.RightArrow, true);
        // F is held only for a run, so the same path serves the walk.
        Input.SetKey(KeyCode.F, run);
        Engine.RunUntil(() => {
            float speed = Mathf.Abs(player.Velocity.x);
            // Speeds are split by EnterStageEnding, so the top speed before the ending flag and
            // the top speed after it are kept apart.
            if (player.EnterStageEnding)
                flagTop = Mathf.Max(flagTop, speed);
            else
                top = Mathf.Max(top, speed);
            return player.transform.position.x >= jumpX;
        }, 5f);
        Input.SetKey(KeyCode.Space, true);
        // Space is held until the player touches the stone or 1 second has passed; all keys are
        // released after.
        Engine.RunUntil(() => player.TouchEndingStone, 1f);
        Input.SetKey(KeyCode.Space, false);
        Input.SetKey(KeyCode.RightArrow, false);
        Input.SetKey(KeyCode.F, false);
        Console.WriteLine("{0} right: top speed {1:F2} before the flag, {2:F2} after it; stone hit {3} at head x {4:F2}", run ? "ran" : "walked", top, flagTop, player.TouchEndingStone, player.HeadCollider.bounds.center.x);
        return new Vector2(top, flagTop);
    }

    static string Digits() {
        // The three score digits are read left to right, with "-" for a digit that has no sprite.
        return string.Join(" ", Array.ConvertAll(new[] { "scoreLeft", "scoreCenter", "scoreRight" }, d => {
            Sprite sprite = GameObject.Find(d).GetComponent<SpriteRenderer>().sprite;
            return sprite ? sprite.name : "-";
        }));
    }

    // After the stone: the score, the clear, the way back to the map and the box's clear there.
    static void Ending(bool run) {
        PlayerController player = PlayerController.instance;
        int lives = GameMngr.PlayerLife;
        // Running uses the earlier jump point and walking the later one, both from just past the
        // log path's exit.
        RunAndJump(Scenes.LogExitX + 1f, run, run ? RunJumpX : WalkJumpX);
        StageInfo info = StageInfoOf(Scene);
        Engine.RunFor(0.5f);
        Console.WriteLine("digits spinning: {0}; music fading {1}", Digits(), SoundManager.instance.bgmSource.volume < 1f);
        // The score counts once it is above zero; the stage's info is read after that, with its
        // clear count and best score.
        Engine.RunUntil(() => player.Score > 0, 3f);
        Console.WriteLine("score {0} shown as {1}; lives {2} -> {3}; {4} cleared {5} times, score {6}, best {7}, candies {8}{9}{10}", player.Score, Digits(), lives, GameMngr.PlayerLife,
            info.stageName, info.clearTimes, info.score, info.scoreMax, info.cottoncandy_red ? "R" : "-", info.cottoncandy_blue ? "B" : "-", info.cottoncandy_purple ? "P" : "-");
        float x = player.transform.position.x;
        // The player's walk after the clear is measured until the screen starts fading out.
        Engine.RunUntil(() => GameMngr.instance.GetComponent<ScreenFader>().IsFading, 10f);
        Console.WriteLine("after the clear sound the player walked {0:F2} right; the stage ends (played {1} times)", player.transform.position.x - x, info.playtimes);
        Engine.RunUntil(() => Scene.StartsWith("world"), 5f);
        // The map's flags show whether the stage was just cleared and whether the score should
        // lift, before the clear plays.
        Console.WriteLine("scene {0}: stage just cleared {1}, lift score {2}", Scene, WorldManager.instance.IsStageDirty, WorldManager.instance.LiftScore);
        Engine.Step();
        PlayClear();
        Engine.RunFor(1f);
        Console.WriteLine(BoxState(Box(1)));
        Console.WriteLine(BoxState(Box(2)));
    }

    static void SecondPlay() {
        Console.WriteLine("stage {0}, played {1} times before", Scene, StageManager.instance.Playtimes);
        // This time the help trigger is crossed from 1 to its left, to show whether the help opens
        // on a second play.
        Teleport(Scenes.HelpX - 1f, 0.7f);
        Hold(1f, KeyCode.RightArrow);
        Console.WriteLine("walked past the help trigger: help panel open {0}, game paused {1}", Shown("helpPanel"), !GameMngr.IsPlaying);
        // Walking right from 1.5 before the candy picks it up, and the held candies are printed.
        Teleport(Scenes.CandyX - 1.5f, 0.7f);
        Hold(1f, KeyCode.RightArrow);
        Console.WriteLine("walked through the red candy: candies {0}", string.Join(" ", PlayerController.instance.Cottoncandy));
        // Ending(true) runs, using the earlier jump point.
        Ending(true);
    }

    static void ClearTrigger() {
        // The stage info is taken before the clear and printed after it, to show what the
        // trigger's clear changed.
        StageInfo info = StageInfoOf(Scene);
        ClearThroughTrigger();
        Console.WriteLine("fell into the clear trigger: {0} cleared {1} times, score {2}, best {3}", info.stageName, info.clearTimes, info.score, info.scoreMax);
        PlayClear();
        Console.WriteLine("scene {0}: {1}", Scene, BoxState(Box(1)));
    }
    #endregion
}
