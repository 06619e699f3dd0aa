using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: loads the title as the engine would, plays it frame by frame, feeds the input a
/// player would give and prints what happens.
/// </summary>
public static class Program {
    public static void Main() {
        UnityEngine.Random.InitState(1);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-example");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);

        Console.WriteLine("== Title animation");
        StartTitle();
        WatchTitle();

        Console.WriteLine("== Touch to start (opening not watched yet)");
        TouchToStart();

        Console.WriteLine("== Touch to start again (opening watched)");
        StartTitle();
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();

        Console.WriteLine("== Keyboard play in stage w1s1, as the girl");
        StartStage(PlayerCharacterState.girl);
        KeyboardPlay();
        Console.WriteLine("== The rabbit's double jump");
        StartStage(PlayerCharacterState.rabbit);
        DoubleJump();
        Console.WriteLine("== Stage camera");
        StartStage(PlayerCharacterState.girl);
        StageCamera();

        Console.WriteLine("== The world map and entering a stage");
        MapAndEnter();
        Console.WriteLine("== Unlocking after a clear");
        ClearAndUnlock();
        Console.WriteLine("== Walking to another box, and no lives left");
        WalkAndEnter();
        Console.WriteLine("== A portal opens after a clear");
        ClearStage2();
        Console.WriteLine("== Map camera");
        MapCamera();
        Console.WriteLine("== Through the canon to the boss box; its clear opens the next world");
        CanonAndBoss();
        Console.WriteLine("== Saved progress, after the game is started again");
        int lives = GameMngr.PlayerLife;
        StartTitle();
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();
        SavedProgress(lives);
        Console.WriteLine("== World change");
        WorldChange();
    }

    static void StartTitle() {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("title");
        Engine.Step();
    }

    static string Pos(Transform t) {
        return string.Format("({0:F2}, {1:F2})", t.position.x, t.position.y);
    }

    static void WatchTitle() {
        Transform[] letters = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("titleletter-" + l).transform);
        Transform[] targets = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("letterTargetPos" + l).transform);
        bool[] landed = new bool[letters.Length];
        PlayerInMap player = PlayerInMap.instance;
        Transform witch = GameObject.Find("Witch").transform;
        Vector3 witchStart = witch.position;
        Transform[] points = Array.ConvertAll(new[] { 0, 1, 2 }, i => GameObject.Find("movePoint" + i).transform);
        bool jumping = false, witchFlying = false, witchGone = false, buttonShown = false, playerLanded = false;
        int point = 0;

        for (int frame = 1; frame <= 60 * 25 && !(witchGone && playerLanded && !player.IsMoving); frame++) {
            Engine.Step();
            for (int i = 0; i < letters.Length; i++) {
                if (!landed[i] && letters[i].position.y - targets[i].position.y <= 0.001f && letters[i].rotation.z == 0f) {
                    landed[i] = true;
                    Console.WriteLine("frame {0}: letter {1} landed at {2}, unrotated", frame, Scenes.Letters[i], Pos(letters[i]));
                }
            }
            if (!buttonShown && GameObject.Find("btnTouch") != null) {
                buttonShown = true;
                Console.WriteLine("frame {0}: the touch button appears", frame);
            }
            if (player.isOnJumpTrigger != jumping) {
                jumping = player.isOnJumpTrigger;
                playerLanded |= !jumping;
                Console.WriteLine("frame {0}: the player {1} at {2}", frame, jumping ? "jumps" : "lands", Pos(player.transform));
            }
            // The player stops about 0.4 short of each point.
            if (point < points.Length && Mathf.Abs(player.transform.position.x - points[point].position.x) < 0.45f)
                Console.WriteLine("frame {0}: the player reached point {1} at {2}", frame, point++, Pos(player.transform));
            if (!witchFlying && witch.position != witchStart) {
                witchFlying = true;
                Console.WriteLine("frame {0}: the witch starts flying from {1}", frame, Pos(witch));
            }
            if (playerLanded && !player.IsMoving && point == points.Length) {
                point++;
                Console.WriteLine("frame {0}: the player stops at the jump's end {1}", frame, Pos(player.transform));
            }
            if (witchFlying && !witchGone && witch.position.y - 0.5f > Camera.main.transform.position.y + Camera.main.orthographicSize) {
                witchGone = true;
                Console.WriteLine("frame {0}: the witch leaves the top of the screen at {1}", frame, Pos(witch));
            }
        }
    }

    static void TouchToStart() {
        Vector3 button = Camera.main.WorldToScreenPoint(GameObject.Find("btnTouch").transform.position);
        Console.WriteLine("opening watched before: {0}", GameMngr.OpeningWatched);
        Input.SetMouse(button, true);
        Engine.Step();
        Input.SetMouse(button, false);
        Engine.Step();
        Engine.RunUntil(() => SceneManager.GetActiveScene().name != "title", 5f);
        Console.WriteLine("opening watched after: {0}; scene: {1}", GameMngr.OpeningWatched, SceneManager.GetActiveScene().name);
    }

    public static void StartStage(PlayerCharacterState form) {
        GameMngr.CurPlayerCharacter = (int)form;
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("w1s1");
        Engine.Step();
        Engine.RunFor(0.5f);
    }

    static void Print(string what) {
        PlayerController p = PlayerController.instance;
        Console.WriteLine("{0,-28} pos ({1,6:F2}, {2,5:F2})  vel ({3,5:F2}, {4,5:F2})  {5,-10} grounded {6}{7}", what,
            p.transform.position.x, p.transform.position.y, p.Velocity.x, p.Velocity.y, p.MoveState, p.Grounded, p.FacingRight ? "" : "  facing left");
    }

    // Holds the keys for the time given and returns the top horizontal speed and height seen.
    public static Vector2 Hold(float seconds, params KeyCode[] keys) {
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        Vector2 top = new Vector2(0f, float.MinValue);
        for (float t = 0f; t < seconds; t += Time.captureDeltaTime) {
            Engine.Step();
            top = Vector2.Max(top, new Vector2(Mathf.Abs(PlayerController.instance.Velocity.x), PlayerController.instance.transform.position.y));
        }
        foreach (KeyCode key in keys)
            Input.SetKey(key, false);
        return top;
    }

    public static float JumpHeight(float holdSeconds) {
        float start = PlayerController.instance.transform.position.y;
        float top = Hold(holdSeconds, KeyCode.Space).y;
        Engine.RunUntil(() => PlayerController.instance.Velocity.y < 0f, 3f);
        top = Mathf.Max(top, PlayerController.instance.transform.position.y);
        Engine.RunUntil(() => PlayerController.instance.Grounded, 3f);
        Engine.Step(5);
        return top - start;
    }

    public static void Teleport(float x, float y, float settle = 0.5f) {
        PlayerController.instance.transform.position = new Vector3(x, y);
        PlayerController.instance.Velocity = Vector2.zero;
        Engine.RunFor(settle);
    }

    static void KeyboardPlay() {
        PlayerController player = PlayerController.instance;
        Print("standing");
        Console.WriteLine("walk right: top speed {0:F2} (walk cap {1})", Hold(1.5f, KeyCode.RightArrow).x, player.walkMaxSpeed);
        Print("after walking right");
        Engine.RunFor(0.5f);
        Hold(0.4f, KeyCode.LeftArrow);
        Print("after walking left");
        Console.WriteLine("run right: top speed {0:F2} (run cap {1})", Hold(1.5f, KeyCode.RightArrow, KeyCode.F).x, player.runMaxSpeed);
        Print("after running");
        Engine.RunFor(1f);
        Console.WriteLine("tapped jump rises {0:F2}, held jump rises {1:F2}", JumpHeight(0.02f), JumpHeight(0.6f));
        Print("landed");

        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Step(2);
        Console.WriteLine("down held: head collider on {0}", player.HeadCollider.enabled);
        Input.SetKey(KeyCode.DownArrow, false);
        Engine.Step(2);
        Console.WriteLine("down released: head collider on {0}", player.HeadCollider.enabled);

        Teleport(17f, 0.7f);
        Hold(4.5f, KeyCode.RightArrow);
        Engine.RunFor(0.5f);
        Print("walked up the slope");

        Teleport(10f, 0.7f);
        JumpHeight(0.6f);
        Print("jumped through the platform");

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
        Input.SetKey(KeyCode.Space, true);
        Engine.Step();
        Input.SetKey(KeyCode.Space, false);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.RunFor(0.2f);
        Print("wall jump");
    }

    static void DoubleJump() {
        PlayerController player = PlayerController.instance;
        Hold(0.3f, KeyCode.Space);
        Print("first jump");
        Engine.Step(3);
        Hold(0.05f, KeyCode.Space);
        Print("second jump in the air");
        Engine.RunUntil(() => player.Grounded, 3f);
        Engine.Step(5);
        Print("landed");
    }

    static void StageCamera() {
        PlayerController player = PlayerController.instance;
        CameraFollow cam = Camera.main.GetComponent<CameraFollow>();
        Transform parallax = GameObject.Find("ParallaxMountains").transform;
        Func<string> camera = () => string.Format("camera ({0:F2}, {1:F2}) size {2:F2}, anchor ({3:F2}, {4:F2}), parallax x {5:F2}",
            cam.transform.position.x, cam.transform.position.y, Camera.main.orthographicSize, player.cameraFollowAnchor.position.x, player.cameraFollowAnchor.position.y, parallax.position.x);
        AudioSource bgm = SoundManager.instance.bgmSource;
        Console.WriteLine("start: {0}; music {1} playing {2}", camera(), bgm.clip ? bgm.clip.name : "none", bgm.isPlaying);
        Hold(3f, KeyCode.RightArrow, KeyCode.F);
        Engine.RunFor(1f);
        Console.WriteLine("after running right: {0}", camera());
        Teleport(-19f, 0.7f);
        Engine.RunFor(2f);
        Console.WriteLine("at the left end: {0}", camera());
        Vector3 before = cam.transform.position;
        cam.StartCoroutine(cam.ShakeCamera(0.5f, 0.3f));
        Engine.Step(3);
        Console.WriteLine("shaking: moved {0:F2} from ({1:F2}, {2:F2})", Vector3.Distance(cam.transform.position, before), before.x, before.y);
        Engine.RunFor(1f);
        Console.WriteLine("after the shake: {0}", camera());
        cam.ZoomInOut(3f);
        Engine.RunFor(3f);
        Console.WriteLine("zoomed in: {0}", camera());
        cam.RevertCameraSize();
        Engine.RunFor(3f);
        Console.WriteLine("size reverted: {0}", camera());
        cam.MoveTo(new Vector3(30f, 4f));
        Console.WriteLine("MoveTo (30, 4): {0}", camera());
        Engine.RunFor(2f);
        Console.WriteLine("music {0} playing {1}", bgm.clip.name, bgm.isPlaying);
    }

    #region World
    public static StageBox Box(int stage) {
        return WorldManager.instance.GetStageBox(stage);
    }

    static string BoxState(StageBox box) {
        Transform score = box.score;
        if (box.boss)
            return string.Format("{0}: boss box, theme {1}, {2}{3}", box.stageName, (StageTheme)box.GetStageInfo.stageTheme, box.GetStageInfo.unlocked ? "unlocked" : "locked",
                box.score.gameObject.activeSelf ? ", best score " + box.GetStageInfo.scoreMax : "");
        return string.Format("{0}: number {1}-{2}, theme {3}, {4}{5}", box.stageName,
            box.worldNumObj.GetComponent<SpriteRenderer>().sprite ? box.worldNumObj.GetComponent<SpriteRenderer>().sprite.name : "-",
            box.stageNumObj.GetComponent<SpriteRenderer>().sprite ? box.stageNumObj.GetComponent<SpriteRenderer>().sprite.name : "-",
            (StageTheme)box.GetStageInfo.stageTheme, box.GetStageInfo.unlocked ? "unlocked" : "locked",
            score.gameObject.activeSelf ? string.Format(", best score {0} shown at height {1:F2}", box.GetStageInfo.scoreMax, score.localPosition.y) : "");
    }

    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    // Taps the stage box where it shows, with the mouse.
    public static void TapBox(StageBox box) {
        Vector3 screen = Camera.main.WorldToScreenPoint(box.stageBox.position);
        Input.SetMouse(screen, true);
        Engine.Step();
        Input.SetMouse(screen, false);
        Engine.Step();
    }

    static void MapAndEnter() {
        StartTitle();
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();
        PlayerInMap player = PlayerInMap.instance;
        Engine.Step();
        Engine.RunUntil(() => Box(1).playerEntered, 5f);
        for (int i = 1; i <= 3; i++)
            Console.WriteLine(BoxState(Box(i)));
        Console.WriteLine("the player walked onto the current stage {0}: at {1}, on it {2}", GameMngr.CurStageName, Pos(player.transform), Box(1).playerEntered);
        TapBox(Box(1));
        Engine.RunUntil(() => Scene != "world1", 5f);
        Console.WriteLine("tap on it: scene {0}, current stage {1}", Scene, GameMngr.CurStageName);
    }

    static readonly System.Collections.Generic.Dictionary<Animator, int> started = new System.Collections.Generic.Dictionary<Animator, int>();

    // What a clip does: an animator set off by that trigger sends its clip's event once, a frame
    // after it started.
    static bool Clip(Transform t, string trigger, string clipEvent) {
        Animator anim = t ? t.GetComponent<Animator>() : null;
        if (!anim || !anim.GetBool(trigger))
            return false;
        if (!started.ContainsKey(anim))
            started[anim] = Time.frameCount;
        if (Time.frameCount <= started[anim])
            return false;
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
            GameObject fake = GameObject.Find("fakeStage");
            if (fake && Clip(fake.GetComponent<FakeStageBox>().way, "OpenWay", "WayBuilt"))
                Console.WriteLine("the decoy box's way is built");
            GameObject canon = GameObject.Find("canonPortalTrigger");
            if (canon && Clip(canon.transform, "Shoot", "ShootPlayer"))
                Console.WriteLine("the canon shoots");
            GameObject vine = GameObject.Find("vineLadderPortalTrigger");
            if (vine)
                foreach (Transform brick in vine.transform)
                    if (brick.GetComponent<LadderBrick>())
                        brick.SendMessage("GrowEnd");
            return done();
        }, maxSeconds);
    }

    /// <summary>
    /// In the stage: marks it cleared with that score and candies as a clear does, and goes back
    /// to the world until its fade has ended.
    /// </summary>
    public static void ClearStageAndReturn(int score, bool candies) {
        StageInfo info = GameMngr.StageInfos.Find(s => s.stageName == Scene);
        info.cleared = true;
        info.clearTimes++;
        info.score = info.scoreMax = score;
        info.cottoncandy_red = info.cottoncandy_blue = info.cottoncandy_purple = candies;
        WorldManager.instance.IsStageDirty = true;
        WorldManager.instance.LiftScore = true;
        GameMngr.GoWorld();
        Engine.RunUntil(() => Scene.StartsWith("world"), 5f);
        Engine.Step();
    }

    // The clear on the map: it locks the input once the fade has ended and unlocks it at its end.
    public static void PlayClear() {
        RunMap(() => PlayerInMap.instance.LockUserInputMove, 5f);
        RunMap(() => !PlayerInMap.instance.LockUserInputMove, 10f);
    }

    static void ClearAndUnlock() {
        PlayerInMap player = PlayerInMap.instance;
        ClearStageAndReturn(85, true);
        StageBox box = Box(1);
        Console.WriteLine("back on the map: player at {0} on {1}, score shown {2}, input locked {3}", Pos(PlayerInMap.instance.transform), box.stageName, box.score.gameObject.activeSelf, PlayerInMap.instance.LockUserInputMove);
        RunMap(() => PlayerInMap.instance.LockUserInputMove, 5f);
        Console.WriteLine("the fade ends: the player jumps from {0}", Pos(PlayerInMap.instance.transform));
        RunMap(() => box.score.gameObject.activeSelf, 5f);
        Console.WriteLine("it hits the box (bounced {0}): the score shows at height {1:F2}", box.IsBoxBounced, box.score.localPosition.y);
        RunMap(() => !PlayerInMap.instance.LockUserInputMove, 10f);
        Console.WriteLine("the score lifted to {0:F2}; candies red {1} blue {2} purple {3}", box.score.localPosition.y, box.candyRed.gameObject.activeSelf, box.candyBlue.gameObject.activeSelf, box.candyPurple.gameObject.activeSelf);
        Console.WriteLine(BoxState(Box(2)));
    }

    static void WalkAndEnter() {
        PlayerInMap player = PlayerInMap.instance;
        TapBox(Box(2));
        RunMap(() => Box(2).playerEntered, 5f);
        Console.WriteLine("tap on w1s2: the player walks to {0}, current stage {1}", Pos(player.transform), GameMngr.CurStageName);
        int lives = GameMngr.PlayerLife;
        GameMngr.AddLife(-lives);
        TapBox(Box(2));
        Engine.RunFor(1f);
        Console.WriteLine("tap on it with {0} lives: scene {1}", GameMngr.PlayerLife, Scene);
        GameMngr.AddLife(lives);
        TapBox(Box(2));
        Engine.RunUntil(() => Scene != "world1", 5f);
        Console.WriteLine("tap on it with {0} lives: scene {1}, current stage {2}", GameMngr.PlayerLife, Scene, GameMngr.CurStageName);
    }

    static void ClearStage2() {
        ClearStageAndReturn(100, false);
        StagePortal canon = GameObject.Find("canonPortal").GetComponent<StagePortal>();
        Console.WriteLine("back on the map: canon portal open {0}, decoy box shown {1}", canon.IsPortalActive, canon.fakeStage.gameObject.activeSelf);
        PlayClear();
        Console.WriteLine("after the clear: canon portal open {0}, decoy box shown {1}; {2}", canon.IsPortalActive, canon.fakeStage.gameObject.activeSelf, BoxState(Box(2)));
        Console.WriteLine(BoxState(Box(3)));
    }

    static void CanonAndBoss() {
        PlayerInMap player = PlayerInMap.instance;
        TapBox(Box(3));
        RunMap(() => player.isInPortal, 5f);
        Console.WriteLine("tap on w1s3: the player walks and jumps into the canon at {0}", Pos(player.transform));
        RunMap(() => Box(3).playerEntered, 10f);
        Console.WriteLine("the canon carries it to {0} on floor {1}; current stage {2}, {3}", Pos(player.transform), player.PlayerFloor, GameMngr.CurStageName, Cam());
        TapBox(Box(3));
        Engine.RunUntil(() => Scene != "world1", 5f);
        ClearStageAndReturn(42, false);
        WorldChangeTrigger next = GameObject.Find("nextWorld").GetComponent<WorldChangeTrigger>();
        PlayClear();
        RunMap(() => Box(3).StageBoss.wayEndWorld_extend.gameObject.activeSelf, 3f);
        Console.WriteLine("after the boss clear: world 2 unlocked {0}, next world trigger active {1}; {2}", GameMngr.GetWorldUnlocked(2), next.IsActive, BoxState(Box(3)));
    }

    static string Cam() {
        CameraFollowInMap follow = WorldManager.instance.cameraFollow;
        return string.Format("camera {0} (x limits {1:F2} to {2:F2})", Pos(follow.transform), follow.MinX, follow.MaxX);
    }

    // A finger from one screen point to another over some frames; the mouse follows it.
    public static void Swipe(Vector2 from, Vector2 to, int frames) {
        Input.SetTouches(new Touch() { position = from, phase = TouchPhase.Began });
        Input.SetMouse(from, true);
        Engine.Step();
        for (int i = 1; i <= frames; i++) {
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
        Swipe(new Vector2(Screen.width * 0.8f, Screen.height * 0.3f), new Vector2(Screen.width * 0.2f, Screen.height * 0.3f), 10);
        Engine.RunFor(2f);
        Console.WriteLine("finger swiped leftwards: {0}", Cam());
        Swipe(new Vector2(Screen.width * 0.2f, Screen.height * 0.3f), new Vector2(Screen.width * 0.9f, Screen.height * 0.3f), 10);
        Engine.RunFor(2f);
        Console.WriteLine("finger swiped rightwards: {0}", Cam());
        foreach (string floor in new[] { "map_ground", "map_sky" })
            Console.WriteLine("{0} shows {1}", floor, GameObject.Find(floor).GetComponent<SpriteRenderer>().sprite.name);
        Console.WriteLine("editor helpers left in play: {0}", GameObject.Find("w1s1").GetComponent<StageBoxInEditor>() || GameObject.Find("map_ground").GetComponent<MapBackgroundInEditor>()
            || GameObject.Find("w1s1").GetComponent<SnapGridInEditor>());
    }

    static void SavedProgress(int lives) {
        Engine.Step();
        RunMap(() => Box(3).playerEntered && !PlayerInMap.instance.isInPortal, 15f);
        Console.WriteLine("the player walks from the world's start to the current box: at {0}, current stage {1}", Pos(PlayerInMap.instance.transform), GameMngr.CurStageName);
        for (int i = 1; i <= 3; i++)
            Console.WriteLine(BoxState(Box(i)) + (Box(i).GetStageInfo.cleared ? ", cleared" : ""));
        Console.WriteLine("lives {0} (before {1}), current stage {2}, world 2 unlocked {3}", GameMngr.PlayerLife, lives, GameMngr.CurStageName, GameMngr.GetWorldUnlocked(2));
    }

    static void WorldChange() {
        PlayerInMap player = PlayerInMap.instance;
        player.GoMoveTo(GameObject.Find("nextWorld").transform.position + Vector3.right);
        Engine.RunUntil(() => Scene != "world1", 10f);
        Console.WriteLine("the player walks past the boss box into the world change: scene {0}, current stage {1}", Scene, GameMngr.CurStageName);
    }
    #endregion
}
