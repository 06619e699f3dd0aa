using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: there are no scene files, so this builds on each scene load what the scene
/// would hold (objects, components, field values, blank placeholder art).
/// </summary>
public static class Scenes {
    public static void Register() {
        SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
    }

    static void Build(string sceneName) {
        BuildManagers();
        if (sceneName == "title")
            BuildTitle();
        else if (sceneName.StartsWith("world"))
            BuildWorld(int.Parse(sceneName.Substring("world".Length)));
        else if (sceneName == "w1s1")
            BuildStage();
        else if (sceneName == "w1s2")
            BuildEnemyStage();
        else if (sceneName == "w1s3")
            BuildBossStage();
        if (sceneName != "title")
            BuildMenus(sceneName.StartsWith("world"));
    }

    #region Helpers
    // Objects are made inactive and switched on once their fields are set, as a scene loads them.
    public static GameObject Make(string name, Vector3 position, Transform parent = null, string layer = null) {
        GameObject go = new GameObject(name);
        if (parent == null)
            go.SetActive(false);
        go.transform.SetParent(parent);
        go.transform.position = position;
        if (layer != null)
            go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    public static SpriteRenderer Art(GameObject go, float width, float height) {
        SpriteRenderer sprd = go.AddComponent<SpriteRenderer>();
        sprd.sprite = Sprite.Create(go.name, width, height);
        return sprd;
    }

    public static BoxCollider2D Box(GameObject go, Vector2 size, bool isTrigger = false) {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = isTrigger;
        return box;
    }

    public static GameObject Solid(string name, Vector3 position, Vector2 size, string layer) {
        GameObject go = Make(name, position, null, layer);
        Box(go, size);
        go.SetActive(true);
        return go;
    }

    // Left inactive, so that scripts added beside it get their fields before Awake.
    public static Camera MainCamera(Vector3 position) {
        GameObject go = Make("Main Camera", new Vector3(position.x, position.y, -10f));
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographicSize = 5f;
        return cam;
    }

    // Fills every asset field of an inventory with a blank placeholder named after the field.
    static void Fill(object inventory) {
        foreach (FieldInfo field in inventory.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
            if (field.FieldType == typeof(AudioClip))
                field.SetValue(inventory, Clip(field.Name));
            else if (field.FieldType == typeof(AudioClipInfo))
                field.SetValue(inventory, new AudioClipInfo() { clip = Clip(field.Name) });
            else if (field.FieldType == typeof(AudioClipInfo[]))
                field.SetValue(inventory, Array.ConvertAll(new int[4], i => new AudioClipInfo() { clip = Clip(field.Name) }));
            else if (field.FieldType == typeof(RuntimeAnimatorController))
                field.SetValue(inventory, new RuntimeAnimatorController(field.Name));
            else if (field.FieldType == typeof(PhysicsMaterial2D))
                field.SetValue(inventory, new PhysicsMaterial2D(field.Name) { friction = field.Name == "zeroFriction" ? 0f : 0.4f });
            else if (field.FieldType == typeof(Sprite))
                field.SetValue(inventory, Sprite.Create(field.Name, 1f, 1f));
            else if (field.FieldType == typeof(Sprite[]))
                field.SetValue(inventory, Array.ConvertAll(new int[4], i => Sprite.Create(field.Name + "_" + i, 1f, 1f)));
        }
    }

    static AudioClip Clip(string name) {
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }
    #endregion

    /// <summary>
    /// The persistent object of the game manager, the sound, the fader and the inventories; it is
    /// made once and kept across scenes.
    /// </summary>
    static void BuildManagers() {
        if (GameMngr.instance)
            return;
        GameObject go = Make("GameManager", Vector3.zero);
        SoundManager sound = go.AddComponent<SoundManager>();
        sound.bgmSource = go.AddComponent<AudioSource>();
        sound.efxSource = go.AddComponent<AudioSource>();
        SoundInventory sounds = go.AddComponent<SoundInventory>();
        Fill(sounds);
        // The clip the title's music leaves in the source, for a stage started without the title.
        sound.bgmSource.clip = sounds.bgm_world[0].clip;
        Fill(go.AddComponent<AnimInventory>());
        Fill(go.AddComponent<MaterialInventory>());
        SpriteInventory sprites = go.AddComponent<SpriteInventory>();
        Fill(sprites);
        PrefabInventory prefabs = go.AddComponent<PrefabInventory>();
        // Prefabs are templates under an inactive holder: they never run, their clones do.
        Transform holder = Make("Prefabs", Vector3.zero, go.transform).transform;
        holder.gameObject.SetActive(false);
        prefabs.playerCamAnchor = Make("playerCamAnchor", Vector3.zero, holder).AddComponent<PlayerCameraAnchor>().gameObject;
        prefabs.pongpong_smoke = Make("pongpong_smoke", Vector3.zero, holder);
        Art(prefabs.pongpong_smoke, 0.4f, 0.4f);
        prefabs.pongpong_smoke.AddComponent<Animator>();
        prefabs.pongpong_smoke.AddComponent<PongpongSmoke>();
        ShutterPrefabs(prefabs, holder);
        EnemyPrefabs(prefabs, holder);
        StageObjectAssets(prefabs, sprites, holder);
        go.AddComponent<ScreenFader>().fadeTexture = new Texture2D(1, 1);
        go.AddComponent<AdManager>();
        go.AddComponent<VibeManager>();
        go.AddComponent<GameMngr>();
        go.SetActive(true);
    }

    #region Menus
    /// <summary>
    /// The screen-space canvas of a world or stage scene (UI units are screen pixels of 1920x1080):
    /// the option button and the user options (volume sliders, mutes), the review alert; on the map
    /// the lives and the donations, in a stage the pad layout editor.
    /// </summary>
    static void BuildMenus(bool world) {
        GameObject canvas = Make("Canvas", Vector3.zero);
        UserMenu menu = canvas.AddComponent<UserMenu>();
        Transform ui = canvas.transform;
        UiButton("btnOption", ui, new Vector2(1860f, 1020f), () => menu.SetActiveUserOption(true));

        GameObject option = Ui("userOption", ui, new Vector2(960f, 540f), new Vector2(1920f, 1080f));
        UserOptionManager options = option.AddComponent<UserOptionManager>();
        options.bgmSlider = VolumeSlider("bgmSlider", option.transform, 700f, AudioVolumnSlider.AudioType.bgm);
        options.efxSlider = VolumeSlider("efxSlider", option.transform, 600f, AudioVolumnSlider.AudioType.effect);
        UiButton("btnMuteBgm", option.transform, new Vector2(1360f, 700f), options.ToggleMuteBgm);
        UiButton("btnMuteEfx", option.transform, new Vector2(1360f, 600f), options.ToggleMuteEfx);
        UiButton("btnOptionClose", option.transform, new Vector2(1400f, 830f), () => menu.SetActiveUserOption(false));
        menu.userOption = option;
        menu.userOptionManager = options;
        options.helpManager = HelpPanel(ui);

        menu.reviewAlert = Ui("reviewAlert", ui, new Vector2(960f, 540f), new Vector2(800f, 400f));
        UiButton("btnReviewRate", menu.reviewAlert.transform, new Vector2(760f, 420f), menu.RateGame);
        UiButton("btnReviewLater", menu.reviewAlert.transform, new Vector2(1160f, 420f), () => menu.SetActiveReviewAlert(false));

        if (world) {
            BuildLifeUp(menu);
            BuildDonate(ui);
        }
        else
            BuildPadLayout(menu, option);
        option.SetActive(false);
        menu.reviewAlert.SetActive(false);
        canvas.SetActive(true);
    }

    // A UI element with a blank image; it stays active, as its parent is.
    public static GameObject Ui(string name, Transform parent, Vector2 pixels, Vector2 size) {
        GameObject go = Make(name, pixels, parent);
        go.AddComponent<RectTransform>().sizeDelta = size;
        go.AddComponent<Image>().sprite = Sprite.Create(name, size.x / 100f, size.y / 100f);
        return go;
    }

    static Button UiButton(string name, Transform parent, Vector2 pixels, UnityEngine.Events.UnityAction onClick = null) {
        Button button = Ui(name, parent, pixels, new Vector2(160f, 80f)).AddComponent<Button>();
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    static Slider VolumeSlider(string name, Transform parent, float y, AudioVolumnSlider.AudioType type) {
        GameObject go = Ui(name, parent, new Vector2(960f, y), new Vector2(600f, 60f));
        go.AddComponent<AudioVolumnSlider>().audioType = type;
        return go.AddComponent<Slider>();
    }

    /// <summary>
    /// The 1-up box on the map and the out-of-lives panel, whose button shows a rewarded ad.
    /// </summary>
    static void BuildLifeUp(UserMenu menu) {
        GameObject box = Make("Life1UpBox", new Vector3(5f, 2f));
        Art(box, 1f, 1f);
        Box(box, Vector2.one);
        box.AddComponent<Life1UpBox>();
        box.SetActive(true);

        GameObject alert = Ui("lifeAlert", menu.transform, new Vector2(960f, 540f), new Vector2(800f, 400f));
        alert.SetActive(false);
        LifeUpManager lifeUp = alert.AddComponent<LifeUpManager>();
        lifeUp.lifeAlertPanel = alert;
        lifeUp.btn3up = UiButton("btn3up", alert.transform, new Vector2(960f, 420f));
        menu.lifeAlert = alert;
    }

    /// <summary>
    /// The donate button and panel, the store's purchases and the thanks panel.
    /// </summary>
    static void BuildDonate(Transform ui) {
        GameObject donate = Make("donate", new Vector3(960f, 540f), ui);
        donate.AddComponent<RectTransform>();
        donate.SetActive(false);
        DonateManager manager = donate.AddComponent<DonateManager>();
        manager.donatePanel = Ui("donatePanel", donate.transform, new Vector2(960f, 540f), new Vector2(900f, 500f));
        manager.btnDonate1 = UiButton("btnDonate1", manager.donatePanel.transform, new Vector2(800f, 500f));
        manager.btnDonate10 = UiButton("btnDonate10", manager.donatePanel.transform, new Vector2(1120f, 500f));
        manager.btnClose = UiButton("btnDonateClose", manager.donatePanel.transform, new Vector2(1340f, 720f));
        // The panel holds the map player until it or the thanks panel closes.
        UiButton("btnDonate", ui, new Vector2(1740f, 1020f), () => {
            donate.SetActive(true);
            PlayerInMap.instance.LockUserInputMove = true;
        });

        ThanksManager thanks = ui.gameObject.AddComponent<ThanksManager>();
        thanks.panel = Ui("thanksPanel", ui, new Vector2(960f, 540f), new Vector2(800f, 400f));
        UiButton("btnThanksClose", thanks.panel.transform, new Vector2(960f, 420f), thanks.ClosePanel);
        thanks.panel.SetActive(false);
        ui.gameObject.AddComponent<IAPManager>().donateManager = manager;
    }

    static readonly MonoBehaviourExtend.ControllButtonType[] padTypes = (MonoBehaviourExtend.ControllButtonType[])Enum.GetValues(typeof(MonoBehaviourExtend.ControllButtonType));

    /// <summary>
    /// The stage's control pad: a sprite per button under the camera, placed from the saved layout;
    /// the run pad is draggable onto the jump and shoot pads.
    /// </summary>
    static void BuildPad(Transform cam) {
        if (!ControllPadManager.instance)
            Make("ControllPadManager", Vector3.zero).AddComponent<ControllPadManager>().gameObject.SetActive(true);
        ControllPad[] pads = Array.ConvertAll(padTypes, type => {
            GameObject go = Make("pad_" + type, cam.position, null, "ControllPad");
            Art(go, 1.2f, 1.2f);
            Box(go, new Vector2(1.2f, 1.2f), true);
            go.transform.SetParent(cam);
            ControllPad pad = go.AddComponent<ControllPad>();
            pad.buttonType = type;
            pad.triggerType = pad.overlapTriggerType = ControllPad.TriggerTyper.continuous;
            return pad;
        });
        ControllPad run = pads[(int)MonoBehaviourExtend.ControllButtonType.run];
        run.dragable = true;
        run.dragBounds = Box(Make("padDragBounds", cam.position, cam, "Ignore Raycast"), Vector2.one, true);
        run.dragBoundsMargin = new Vector2(0.3f, 0.3f);
        run.dragContact1 = pads[(int)MonoBehaviourExtend.ControllButtonType.jump].GetComponent<Collider2D>();
        run.dragContact2 = pads[(int)MonoBehaviourExtend.ControllButtonType.shoot].GetComponent<Collider2D>();
        // The run pad fits its drag box around the others, so it is placed last.
        Array.ForEach(pads, pad => pad.gameObject.SetActive(pad != run));
        run.gameObject.SetActive(true);
    }

    /// <summary>
    /// The pad layout editor, opened from the user options: an image per pad button that can be
    /// dragged, and Revert, Save and Close.
    /// </summary>
    static void BuildPadLayout(UserMenu menu, GameObject option) {
        GameObject panel = Ui("buttonSetting", menu.transform, new Vector2(960f, 540f), new Vector2(1920f, 1080f));
        panel.SetActive(false);
        ButtonSettingManager manager = panel.AddComponent<ButtonSettingManager>();
        manager.buttonSettingPanel = panel;
        manager.btnRevert = UiButton("btnRevert", panel.transform, new Vector2(760f, 900f));
        manager.btnSave = UiButton("btnSave", panel.transform, new Vector2(960f, 900f));
        manager.btnClose = UiButton("btnLayoutClose", panel.transform, new Vector2(1160f, 900f));
        // In the order left, right, up, down, run, jump, shoot, as Save reads them.
        manager.padButtons = Array.ConvertAll(padTypes, type => {
            ControllPadUI pad = Ui("padUI_" + type, panel.transform, Vector2.zero, new Vector2(130f, 130f)).AddComponent<ControllPadUI>();
            pad.buttonType = type;
            return pad;
        });
        UiButton("btnPadLayout", option.transform, new Vector2(960f, 350f), manager.OpenPanel);
    }
    #endregion

    #region Title
    public static readonly string[] Letters = { "R", "E", "D", "Y", "AND", "FOREST" };
    static readonly Vector2[] letterTargets = { new Vector2(-3f, 3f), new Vector2(-1.5f, 3f), new Vector2(0f, 3f), new Vector2(1.5f, 3f), new Vector2(-1f, 1.6f), new Vector2(1.2f, 1.6f) };

    static void BuildTitle() {
        MainCamera(Vector3.zero).gameObject.SetActive(true);
        Solid("Ground", new Vector3(0f, -4.5f), new Vector2(60f, 1f), "Ground");

        GameObject title = Make("TitleManager", Vector3.zero);
        TitleManager manager = title.AddComponent<TitleManager>();
        manager.letterSpeed = 2f;
        manager.letterRotateSpeed = 6f;
        manager.letterStartPosY = 7f;
        manager.forestDelay = manager.andDelay = manager.rDelay = manager.dDelay = manager.eDelay = manager.yDelay = 0.3f;
        Transform[] letters = new Transform[Letters.Length];
        Transform[] targets = new Transform[Letters.Length];
        for (int i = 0; i < Letters.Length; i++) {
            GameObject letter = Make("titleletter-" + Letters[i], new Vector3(letterTargets[i].x, 0f), title.transform);
            letter.transform.rotation = Quaternion.Euler(0f, 0f, 20f);
            Art(letter, 1f, 1f);
            letters[i] = letter.transform;
            targets[i] = Make("letterTargetPos" + Letters[i], letterTargets[i], title.transform).transform;
        }
        manager.letterR = letters[0]; manager.letterE = letters[1]; manager.letterD = letters[2];
        manager.letterY = letters[3]; manager.letterAnd = letters[4]; manager.letterForest = letters[5];
        manager.letterTargetPosR = targets[0]; manager.letterTargetPosE = targets[1]; manager.letterTargetPosD = targets[2];
        manager.letterTargetPosY = targets[3]; manager.letterTargetPosAnd = targets[4]; manager.letterTargetPosForest = targets[5];

        // The player walks the points left to right; the jump trigger lies before the last one.
        float[] pointX = { -6f, -2f, 2f, 8f };
        float[] speeds = { 4f, 6f, 5f, 6f };
        float[] delays = { 0.5f, 0f, 0.3f, 0f };
        manager.redyMovePos = new PlayerMovePoint[pointX.Length];
        for (int i = 0; i < pointX.Length; i++) {
            PlayerMovePoint point = Make("movePoint" + i, new Vector3(pointX[i], -3.5f), title.transform).AddComponent<PlayerMovePoint>();
            point.speed = speeds[i];
            point.delayTime = delays[i];
            manager.redyMovePos[i] = point;
        }
        manager.movePointIdxForWitch = 1;

        GameObject jump = Make("JumpTrigger", new Vector3(4.5f, -4.25f));
        Box(jump, new Vector2(1f, 0.5f), true);
        jump.AddComponent<JumpTrigger>().jumpToPos = Make("jumpToPos", new Vector3(12f, -2f), jump.transform).transform;

        GameObject witch = Make("Witch", new Vector3(-7f, 1f));
        Art(witch, 1f, 1f);
        witch.AddComponent<Animator>();
        WitchController witchController = witch.AddComponent<WitchController>();
        witchController.moveSpeed = 1f;
        witchController.moveVelocity = new Vector2(0.3f, 6f);
        witchController.fixedFlyVertext = new Vector2(8f, 6f);
        manager.witch = witch.transform;

        GameObject button = Make("btnTouch", new Vector3(0f, -1.5f));
        Art(button, 3f, 1f);
        Box(button, new Vector2(3f, 1f));
        FloatingObject floating = button.AddComponent<FloatingObject>();
        floating.speed = 2f;
        floating.distance = 0.2f;
        floating.vertical = true;
        button.AddComponent<TouchButton>();
        manager.btnTouch = button.transform;

        PlayerInMap player = MapPlayer(new Vector3(-10f, -3.5f));
        player.gameObject.SetActive(true);
        jump.SetActive(true);
        witch.SetActive(true);
        title.SetActive(true);
    }

    /// <summary>
    /// The small player of the title and the map: the mini and girl body parts (the feet hold the
    /// body's collider), the propeller, the camera anchor, the mask and the 1up icon.
    /// </summary>
    public static PlayerInMap MapPlayer(Vector3 position) {
        GameObject go = Make("PlayerInMap", position);
        go.AddComponent<MoveController>().collisionMask = GameMngr.GroundLayer;
        PlayerInMap player = go.AddComponent<PlayerInMap>();
        Transform[] parts = new Transform[8];
        string[] names = { "head_mini", "arm_mini", "body_mini", "foot_mini", "head_girl", "arm_girl", "body_girl", "foot_girl" };
        for (int i = 0; i < parts.Length; i++) {
            GameObject part = Make(names[i], position, go.transform, i % 4 == 3 ? "Player" : null);
            Art(part, 0.6f, 0.6f);
            part.AddComponent<Animator>();
            if (i % 4 == 3)
                Box(part, new Vector2(0.6f, GameMngr.redyHeight));
            parts[i] = part.transform;
        }
        player.head_mini = parts[0]; player.arm_mini = parts[1]; player.body_mini = parts[2]; player.foot_mini = parts[3];
        player.head_girl = parts[4]; player.arm_girl = parts[5]; player.body_girl = parts[6]; player.foot_girl = parts[7];
        player.propeller = Make("propeller", position + Vector3.up, go.transform).transform;
        player.propeller.gameObject.AddComponent<Animator>();
        player.cameraFollowAnchor = Make("cameraFollowAnchor", position, go.transform).transform;
        player.playerMask = Make("playerMask", position, go.transform).transform;
        player.playerMask.gameObject.AddComponent<SpriteMask>();
        player.life1up = Make("life1up", position + Vector3.up, go.transform).transform;
        Art(player.life1up.gameObject, 0.5f, 0.5f);
        player.life1upMask = Make("life1upMask", position + Vector3.up, go.transform).transform;
        player.lifeupPopLength = 1f;
        player.lifeupPopSpeed = 5f;
        player.lifeupStayTime = 0.5f;
        return player;
    }
    #endregion

    #region World
    public static readonly Vector3[] BoxPositions = { new Vector3(-4f, -4f), new Vector3(6f, -4f), new Vector3(22f, 6f) };
    public static readonly Vector3[] World2Boxes = { new Vector3(-4f, 6f), new Vector3(6f, -4f), new Vector3(22f, -14f) };

    /// <summary>
    /// World 1: the ground floor (y -5 to 5) and the sky floor (5 to 15) with their backgrounds,
    /// stage boxes 1 and 2 on the ground and the boss box 3 on the sky, a canon portal with its
    /// jump trigger right of stage 2 and a vine ladder portal left of stage 1, both from stage 2
    /// up to stage 3, the world change triggers at both ends, the map player left of stage 1, the
    /// map camera and the swipe area. World 2 has stage 1 on the sky, stage 2 on the ground and the
    /// boss box on the underground floor (-15 to -5), with the falling portals between them instead of the canon and the ladder.
    /// </summary>
    static void BuildWorld(int world) {
        Vector3[] positions = world == 2 ? World2Boxes : BoxPositions;
        GameObject manager = Make("WorldManager", Vector3.zero);
        WorldManager worldManager = manager.AddComponent<WorldManager>();
        ScreenMinMax bounds = Make("ScreenMinMax", Vector3.zero).AddComponent<ScreenMinMax>();
        bounds.ground = bounds.sky = true;
        bounds.underground = world == 2;
        bounds.groundMin = Make("groundMin", new Vector3(-14f, -5f), bounds.transform).transform;
        bounds.groundMax = Make("groundMax", new Vector3(34f, 5f), bounds.transform).transform;
        bounds.skyMin = Make("skyMin", new Vector3(-14f, 5f), bounds.transform).transform;
        bounds.skyMax = Make("skyMax", new Vector3(34f, 15f), bounds.transform).transform;
        bounds.underMin = Make("underMin", new Vector3(-14f, -15f), bounds.transform).transform;
        bounds.underMax = Make("underMax", new Vector3(34f, -5f), bounds.transform).transform;
        worldManager.screenMinMax = bounds;
        GameObject cam = MainCamera(Vector3.zero).gameObject;
        CameraFollowInMap follow = cam.AddComponent<CameraFollowInMap>();
        follow.ySmoothBtwFloorSlow = 2f;
        worldManager.cameraFollow = follow;
        // Where the way past world 1's boss box ends.
        worldManager.worldTriggers.Add(WorldTrigger("nextWorld", new Vector3(26.5f, 5.75f), 1));
        worldManager.worldTriggers.Add(WorldTrigger("prvWorld", new Vector3(-12f, positions[0].y - 0.25f), -1));
        manager.SetActive(true);
        bounds.gameObject.SetActive(true);
        cam.SetActive(true);

        Floor("map_ground", world, new Vector3(10f, -4.5f), 48f, StageTheme.mountain).AddComponent<ColliderInSyncSpriteHeight>();
        Floor("map_sky", world, new Vector3(11f, 5.5f), 46f, StageTheme.sky);
        if (bounds.underground)
            Floor("map_underground", world, new Vector3(10f, -14.5f), 48f, StageTheme.underground);
        StageBox[] boxes = new StageBox[positions.Length];
        for (int i = 0; i < boxes.Length; i++)
            boxes[i] = StageBoxAt(world, i + 1, positions[i]);
        // An interstitial shows on the way back from stage 1.
        boxes[0].showAd = true;
        BossStage boss = boxes[2].gameObject.AddComponent<BossStage>();
        boss.wayEndWorld = Piece("wayEndWorld", positions[2] + new Vector3(1.5f, 0.1f), boxes[2].transform, true).transform;
        boss.wayEndWorld_extend = Piece("wayEndWorld_extend", positions[2] + new Vector3(3f, 0.1f), boxes[2].transform).transform;
        foreach (StageBox box in boxes)
            box.gameObject.SetActive(true);

        if (world == 2)
            FallPortals(boxes);
        else
            CanonAndLadder(world, boxes);
        foreach (WorldChangeTrigger trigger in worldManager.worldTriggers)
            trigger.gameObject.SetActive(true);

        GameObject scroll = Make("MapScroll", new Vector3(10f, 5f, 1f));
        Box(scroll, new Vector2(50f, 22f), true);
        scroll.AddComponent<ScrollController>();
        scroll.SetActive(true);
        GameObject sign = Make("WorldSign", new Vector3(-7f, 3f));
        Art(sign, 2f, 1f);
        sign.AddComponent<FixedSizeObject>();
        sign.SetActive(true);
        MapPlayer(new Vector3(-8f, positions[0].y + GameMngr.redyHeight / 2f + 0.015f)).gameObject.SetActive(true);
    }

    static void CanonAndLadder(int world, StageBox[] boxes) {
        // The canon stands on the ground; the jump trigger before it throws the player in, and it
        // shoots the player up onto the sky floor.
        StagePortal canon = Portal("canonPortal", StagePortalType.canon, new Vector3(12f, -3.5f), new Vector2(1f, 1f), boxes[1], boxes[2]);
        canon.actionTrigger.gameObject.layer = LayerMask.NameToLayer("Ground");
        canon.actionTrigger.gameObject.AddComponent<Animator>();
        PortalActionTrigger canonTrigger = canon.actionTrigger.GetComponent<PortalActionTrigger>();
        canonTrigger.playerPos = Make("playerPos", new Vector3(12f, -3.5f), canon.actionTrigger).transform;
        canonTrigger.landingPos = Make("landingPos", new Vector3(12f, 6f), canon.actionTrigger).transform;
        canonTrigger.playerMask = Make("canonMask", new Vector3(12f, -3.5f), canon.actionTrigger).transform;
        canonTrigger.playerMask.gameObject.AddComponent<SpriteMask>();
        GameObject jump = Make("JumpTrigger", new Vector3(10f, -4.25f), canon.transform);
        Box(jump, new Vector2(1f, 0.5f), true);
        canon.jumpTrigger = jump.AddComponent<JumpTrigger>();
        canon.jumpTrigger.jumpToPos = Make("jumpToPos", new Vector3(12f, -0.5f), jump.transform).transform;
        canon.fakeStage = FakeBox(world, new Vector3(16f, 6f));
        boxes[1].openPortalAfterClear = true;
        boxes[1].portal = canon.transform;

        // The vine ladder left of stage 1 grows up to the sky floor.
        StagePortal ladder = Portal("vineLadderPortal", StagePortalType.vineLadder, new Vector3(-10f, -4.25f), new Vector2(1f, 0.5f), boxes[1], boxes[2]);
        PortalActionTrigger ladderTrigger = ladder.actionTrigger.GetComponent<PortalActionTrigger>();
        ladderTrigger.playerPos = Make("playerPos", new Vector3(-10f, -4f), ladder.actionTrigger).transform;
        ladderTrigger.landingPos = Make("landingPos", new Vector3(-10f, 6f), ladder.actionTrigger).transform;
        VineLadderPortal vine = ladder.actionTrigger.gameObject.AddComponent<VineLadderPortal>();
        vine.ladderTheme = StageTheme.mountain;
        vine.ladderEndPos = Make("ladderEndPos", new Vector3(-10f, 6f), ladder.actionTrigger).transform;
        canon.gameObject.SetActive(true);
        ladder.gameObject.SetActive(true);
    }

    // World 2: a hole in the sky floor right of stage 1 down to stage 2; from stage 2 down to the
    // boss box underground, a log path on its right and a propeller cliff on its left.
    static void FallPortals(StageBox[] boxes) {
        Portal("holePortal", StagePortalType.hole, new Vector3(1f, 5.75f), new Vector2(1f, 0.5f), boxes[0], boxes[1]).gameObject.SetActive(true);
        Portal("propellerCliffPortal", StagePortalType.propellerCliff, new Vector3(-2f, -4.25f), new Vector2(1f, 0.5f), boxes[1], boxes[2]).gameObject.SetActive(true);
        StagePortal log = Portal("logpathPortal", StagePortalType.logpath, new Vector3(12f, -4.25f), new Vector2(1f, 0.5f), boxes[1], boxes[2]);
        PortalActionTrigger logTrigger = log.actionTrigger.GetComponent<PortalActionTrigger>();
        logTrigger.validPlayerDirY = -1;
        logTrigger.playerPos = Make("playerPos", new Vector3(12f, -4f), log.actionTrigger).transform;
        log.gameObject.SetActive(true);
    }

    static GameObject Piece(string name, Vector3 position, Transform parent, bool animated = false) {
        GameObject go = Make(name, position, parent);
        Art(go, 0.5f, 0.5f);
        if (animated) {
            go.AddComponent<Animator>();
            go.AddComponent<StageWay>();
        }
        return go;
    }

    static GameObject Floor(string name, int world, Vector3 position, float width, StageTheme theme) {
        GameObject go = Make(name, position, null, "Ground");
        Art(go, width, 1f);
        Box(go, new Vector2(width, 1f));
        MapBackground background = go.AddComponent<MapBackground>();
        background.worldNum = world;
        background.theme = theme;
        go.AddComponent<MapBackgroundInEditor>().sprites = SpriteInventory.instance;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A stage box standing at position (the floor line): its circle, the box above it with the
    /// numbers, the score, the candy shade and candies, and the way to it.
    /// </summary>
    static StageBox StageBoxAt(int world, int stage, Vector3 position) {
        GameObject go = Make("w" + world + "s" + stage, position);
        StageBox box = go.AddComponent<StageBox>();
        box.stageName = go.name;
        // A box takes the theme of its floor.
        box.stageTheme = position.y > 5f ? StageTheme.sky : position.y < -5f ? StageTheme.underground : StageTheme.mountain;
        box.boss = stage == BoxPositions.Length;
        // The boss's stage asks for a review after its clear.
        box.suggestReview = box.boss;
        box.way = Piece("way", position + new Vector3(-1.5f, 0.1f), go.transform, true).transform;
        box.stageCircle = Piece("stageCircle", position + new Vector3(0f, 0.2f), go.transform).transform;
        Box(box.stageCircle.gameObject, new Vector2(1.2f, 0.4f), true);
        box.stageBox = Make("stageBox", position + new Vector3(0f, 3f), go.transform, "Ground").transform;
        Art(box.stageBox.gameObject, 1f, 1f);
        Box(box.stageBox.gameObject, new Vector2(1f, 1f));
        box.worldNumObj = Piece("worldNum", position + new Vector3(-0.2f, 3f), box.stageBox).transform;
        box.stageNumObj = Piece("stageNum", position + new Vector3(0.2f, 3f), box.stageBox).transform;
        box.candyShade = Piece("candyShade", position + new Vector3(0f, 3.8f), box.stageBox).transform;
        box.candyShade.gameObject.AddComponent<Animator>();
        box.candyShade.gameObject.AddComponent<CottoncandyShade>();
        box.candyRed = Piece("candyRed", position + new Vector3(-0.4f, 3.8f), box.stageBox).transform;
        box.candyBlue = Piece("candyBlue", position + new Vector3(0f, 3.8f), box.stageBox).transform;
        box.candyPurple = Piece("candyPurple", position + new Vector3(0.4f, 3.8f), box.stageBox).transform;
        box.score = Piece("score", position + new Vector3(0.85f, 3f), box.stageBox).transform;
        Box(box.score.gameObject, new Vector2(0.5f, 0.5f));
        ScoreBox score = box.score.gameObject.AddComponent<ScoreBox>();
        score.margin = new Vector2(0.1f, 0.1f);
        score.speed = 10f;
        score.liftDelayTime = 0.3f;
        score.digitLeft = Piece("digitLeft", box.score.position + new Vector3(-0.1f, 0f), box.score).transform;
        score.digitRight = Piece("digitRight", box.score.position + new Vector3(0.1f, 0f), box.score).transform;
        score.digitCenter = Piece("digitCenter", box.score.position, box.score).transform;
        go.AddComponent<StageBoxInEditor>().sprites = SpriteInventory.instance;
        go.AddComponent<SelectionBaseObject>();
        go.AddComponent<SnapGridInEditor>();
        go.AddComponent<SetParentInEditor>().parentName = "Stages";
        return box;
    }

    /// <summary>
    /// A portal between two boxes; its action trigger is a box of the given size at position.
    /// </summary>
    static StagePortal Portal(string name, StagePortalType type, Vector3 position, Vector2 size, StageBox prv, StageBox next) {
        GameObject go = Make(name, position);
        StagePortal portal = go.AddComponent<StagePortal>();
        portal.portalType = type;
        portal.prvStage = prv;
        portal.nextStage = next;
        GameObject trigger = Make(name + "Trigger", position, go.transform);
        Art(trigger, size.x, size.y);
        Box(trigger, size, type != StagePortalType.canon);
        trigger.AddComponent<PortalActionTrigger>().portalType = type;
        portal.actionTrigger = trigger.transform;
        return portal;
    }

    static FakeStageBox FakeBox(int world, Vector3 position) {
        GameObject go = Make("fakeStage", position);
        FakeStageBox fake = go.AddComponent<FakeStageBox>();
        fake.stageName = "w" + world + "s3";
        fake.stageTheme = StageTheme.mountain;
        fake.way = Piece("way", position + new Vector3(-1.5f, 0.1f), go.transform, true).transform;
        fake.stageCircle = Piece("stageCircle", position + new Vector3(0f, 0.2f), go.transform).transform;
        fake.stageBox = Piece("stageBox", position + new Vector3(0f, 3f), go.transform).transform;
        fake.worldNumObj = Piece("worldNum", position + new Vector3(-0.2f, 3f), fake.stageBox).transform;
        fake.stageNumObj = Piece("stageNum", position + new Vector3(0.2f, 3f), fake.stageBox).transform;
        go.AddComponent<FakeStageBoxInEditor>().sprites = SpriteInventory.instance;
        go.SetActive(true);
        return fake;
    }

    // An invisible edge of the map: its placeholder sprite goes on load.
    static WorldChangeTrigger WorldTrigger(string name, Vector3 position, int addWorldNum) {
        GameObject go = Make(name, position);
        Art(go, 1f, 0.5f);
        go.AddComponent<RemoveSpriteOnLoad>();
        Box(go, new Vector2(1f, 0.5f), true);
        WorldChangeTrigger trigger = go.AddComponent<WorldChangeTrigger>();
        trigger.addWorldNum = addWorldNum;
        return trigger;
    }
    #endregion

    #region Boss stage
    /// <summary>
    /// Stage "w1s3": flat ground from x -10 to 40 and the boss's arena between x 10 and 30. The
    /// trigger at x 10 closes its shutter behind the player (walls stand above both shutters); the
    /// exit's shutter at x 30 opens once the boss is gone, and the clear trigger lies past it.
    /// </summary>
    static void BuildBossStage() {
        StageBase(new Vector3(0f, 3f), -10f, 40f);
        Ground("WallEntrance", new Vector3(10f, 10f), new Vector2(1f, 12.3f));
        Ground("WallExit", new Vector3(30f, 10f), new Vector2(1f, 12.3f));

        // The shutter stacks down from the trigger's position, three bricks of 1.28 down to the ground.
        GameObject trigger = Make("BossStageTrigger", new Vector3(10f, 3.2f));
        Box(trigger, new Vector2(1f, 3.84f), true).offset = new Vector2(0f, -1.28f);
        BossStageTrigger stageTrigger = trigger.AddComponent<BossStageTrigger>();
        stageTrigger.shutterTheme = StageTheme.mountain;
        stageTrigger.playerStartPos = Make("playerStartPos", new Vector3(13f, 0.65f), trigger.transform).transform;
        stageTrigger.cameraAnchorPos = Make("cameraAnchorPos", new Vector3(20f, 4.5f), trigger.transform).transform;
        stageTrigger.cameraAnchorPosEnd = Make("cameraAnchorPosEnd", new Vector3(20f, 3f), trigger.transform).transform;
        stageTrigger.camZoomSize = 6f;

        GameObject exit = Make("BossStageExit", new Vector3(30f, 3.2f));
        BossStageExit stageExit = exit.AddComponent<BossStageExit>();
        stageExit.shutterTheme = StageTheme.mountain;
        stageExit.bossStageTrigger = stageTrigger;

        // The art faces left; the stomp counts on the top quarter of the body.
        GameObject go = Tagged(Make("Boss", new Vector3(25f, 1f), null, "Enemy"), "Enemy");
        Art(go, 2f, 2f);
        go.AddComponent<Animator>();
        go.AddComponent<Rigidbody2D>().gravityScale = 2f;
        BoxCollider2D body = Box(go, new Vector2(2f, 2f));
        EnemyBossController boss = go.AddComponent<EnemyBossController>();
        go.AddComponent<EnemyBossInEditor>();
        boss.bossStageTrigger = stageTrigger;
        boss.bodyCollider = boss.canKillEnemyCollider = boss.footCollider = body;
        boss.canKillEnemyOffsetY = 0.5f;
        boss.groundCheck = Make("groundCheck", new Vector3(25f, 0f), go.transform).transform;
        // A head caught under the boss dies there.
        Box(Make("playerKillZone", new Vector3(25f, 0f), go.transform), new Vector2(1.6f, 0.4f), true).gameObject.AddComponent<PlayerKillTrigger>();
        boss.groundRadius = 0.1f;
        boss.movePointL = Make("movePointL", new Vector3(11f, 1f), go.transform).transform;
        boss.movePointR = Make("movePointR", new Vector3(29f, 1f), go.transform).transform;
        boss.enemyPower = 4;
        boss.followPlayer = true;
        boss.followPlayerMargin = 0.5f;
        boss.moveForce = 10f;
        boss.moveMaxForce = 3f;
        boss.bounceForce = new Vector2(4f, 10f);
        boss.jumpForce = 12f;
        boss.jumpInterval = 3f;
        boss.jumpDelaySmoothTime = 0.5f;
        boss.jumpDelayTime = 0.3f;
        boss.jumpHangTime = 1f;
        boss.hangJumpForce = 10f;
        boss.jumpLandingDelay = 0.5f;
        boss.jumpCameraShakeDuration = boss.hitWallCameraShakeDuration = 0.3f;
        boss.jumpCameraShakeMagnitude = boss.hitWallCameraShakeMagnitude = 0.2f;
        boss.hasHurtAnimation = true;
        boss.hurtBounceBack = new Vector2(3f, 4f);
        boss.hasHurtSpin = true;
        boss.hurtSpinSpeed = 8f;
        boss.hurtSpinTime = 2f;
        boss.hurtSpinDelay = 0.3f;
        boss.deadbodyStayTime = 2f;
        boss.collisionActionTop = EnemyBossController.CollisionActionType.killEnemy;
        boss.collisionActionRight = boss.collisionActionLeft = boss.collisionActionBottom = EnemyBossController.CollisionActionType.killPlayer;
        stageTrigger.myBoss = boss;
        ClearTrigger(new Vector3(36f, 0.5f));

        StagePlayer(new Vector3(0f, 0.65f)).SetActive(true);
        trigger.SetActive(true);
        exit.SetActive(true);
        go.SetActive(true);
    }

    // A shutter brick per stage theme: 1.28 high, its edge is a wall on the ground layer.
    static void ShutterPrefabs(PrefabInventory prefabs, Transform holder) {
        GameObject[] bricks = Array.ConvertAll(new[] { "shutter_stone", "shutter_stone_hw", "shutter_stone_under" }, name => {
            GameObject brick = Tagged(Make(name, Vector3.zero, holder, "Ground"), "Ground");
            Art(brick, 1f, 1.28f);
            brick.AddComponent<Animator>();
            brick.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(0f, 0.64f), new Vector2(0f, -0.64f) };
            brick.AddComponent<ShutterBrick>();
            return brick;
        });
        prefabs.shutter_stone = bricks[0];
        prefabs.shutter_stone_hw = bricks[1];
        prefabs.shutter_stone_under = bricks[2];
    }
    #endregion

    #region Stage
    /// <summary>
    /// Stage "w1s1": flat ground from x -20 to 210, a slope from x 20 up to a ledge at x 32, a
    /// one-way platform, a wall, the stage camera inside its outline, a parallax layer and the player.
    /// </summary>
    static void BuildStage() {
        StageBase(new Vector3(0f, 3f), -20f, 210f);
        GameObject slope = Make("Slope", Vector3.zero, null, "Slope");
        slope.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(20f, 0f), new Vector2(32f, 3f) };
        Tagged(slope, "Ground").SetActive(true);
        Ground("Ledge", new Vector3(34.5f, 1.5f), new Vector2(5f, 3f));
        GameObject platform = Make("Platform", new Vector3(10f, 2.85f), null, "Platform");
        Box(platform, new Vector2(4f, 0.3f)).usedByEffector = true;
        platform.AddComponent<PlatformEffector2D>().useOneWay = true;
        Tagged(platform, "Platform").SetActive(true);
        Ground("Wall", new Vector3(40.5f, 5f), new Vector2(1f, 10f));

        GameObject parallax = Make("ParallaxMountains", new Vector3(0f, 3f, 5f));
        Art(parallax, 20f, 6f);
        Parallaxing layer = parallax.AddComponent<Parallaxing>();
        layer.parallaxScale = 0.5f;
        layer.minX = -100f;

        StagePlayer(new Vector3(0f, 0.65f)).SetActive(true);
        parallax.SetActive(true);
        StageObjects(PlayerController.instance);
        StageEndParts();
    }

    /// <summary>
    /// What every stage holds: its StageManager, the stage camera starting at cameraStart, the
    /// control pad, the outline the camera must stay inside and flat ground from left to right
    /// with its top at y 0.
    /// </summary>
    public static StageManager StageBase(Vector3 cameraStart, float left, float right) {
        GameObject stage = Make("StageManager", Vector3.zero);
        StageManager manager = stage.AddComponent<StageManager>();

        GameObject cam = MainCamera(cameraStart).gameObject;
        CameraFollow follow = cam.AddComponent<CameraFollow>();
        follow.xMargin = 0.5f;
        follow.yMargin = 1.5f;
        follow.xSmooth = 5f;
        follow.ySmooth = 5f;
        follow.ySmoothMax = 8f;
        manager.stageCamera = follow;
        stage.SetActive(true);
        cam.SetActive(true);
        BuildPad(cam.transform);

        float middle = (left + right) / 2f, width = right - left;
        Outline("outlineLeft", new Vector3(left - 1f, 5f), new Vector2(2f, 30f));
        Outline("outlineRight", new Vector3(right + 1f, 5f), new Vector2(2f, 30f));
        Outline("outlineBottom", new Vector3(middle, -6f), new Vector2(width + 4f, 2f));
        Outline("outlineTop", new Vector3(middle, 16f), new Vector2(width + 4f, 2f));
        Ground("Ground", new Vector3(middle, -0.5f), new Vector2(width, 1f));
        return manager;
    }

    // A solid block of ground.
    static GameObject Ground(string name, Vector3 position, Vector2 size) {
        return Tagged(Solid(name, position, size, "Ground"), "Ground");
    }

    static GameObject Tagged(GameObject go, string tag) {
        go.tag = tag;
        return go;
    }

    static void Outline(string name, Vector3 position, Vector2 size) {
        Solid(name, position, size, "ScreenOutline").GetComponent<BoxCollider2D>().isTrigger = true;
    }

    /// <summary>
    /// The stage player: a dynamic body whose mini and girl part sets each have a head, body, arm
    /// and foot (the colliders are on the head, body and feet), a round slope foot, a ground check
    /// point, grab and kick points, and the effect objects the controller drives.
    /// </summary>
    public static GameObject StagePlayer(Vector3 position) {
        GameObject go = Make("Player", position, null, "Player");
        go.tag = "Player";
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 2.5f;
        body.drag = 1f;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        go.AddComponent<PlayerWallSlide>();
        PlayerController player = go.AddComponent<PlayerController>();
        player.movementForce = 20f;
        player.runForce = 20f;
        player.walkMaxSpeed = 4f;
        player.runMaxSpeed = 7f;
        player.jumpForce = 11f;
        player.doubleJumpForce = 10f;
        player.hangJumpForce = 25f;
        player.jumpHangTime = 1f;
        player.doubleJumpDelay = 0.1f;
        player.minVelocityY = -20f;
        player.wallJumpForce = new Vector2(6f, 11f);
        player.climbJumpForce = new Vector2(4f, 9f);
        player.climbSpeed = 3f;
        player.slopeClimbAddSpeed = 0.3f;
        player.slopeDescendDragSpeed = 0.2f;
        player.wallSlideDrag = 10f;
        player.endingSpeedMplr = 1.5f;
        // After a hit the stage holds still a moment and the player passes through enemies a while.
        player.hurtFreezeTime = 0.5f;
        player.lifeRecoverTime = 2f;

        foreach (string form in new[] { "mini", "girl" }) {
            Transform head = Part(go, "head_" + form, new Vector2(0f, 0.4f), new Vector2(0.4f, 0.4f));
            head.gameObject.AddComponent<PlayerHead>();
            Transform bodyPart = Part(go, "body_" + form, Vector2.zero, new Vector2(0.6f, 0.6f));
            Transform arm = Part(go, "arm_" + form, Vector2.zero, Vector2.zero);
            Transform foot = Part(go, "foot_" + form, new Vector2(0f, -0.45f), new Vector2(0.4f, 0.3f));
            foot.gameObject.AddComponent<PlayerFoot>();
            // The round slope foot's bottom is the box foot's: both stand on flat ground.
            Transform footSlope = Make("footSlope_" + form, position + new Vector3(0f, -0.4f), go.transform, "Player").transform;
            footSlope.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
            Transform groundCheck = Make("groundCheck_" + form, position + new Vector3(0f, -0.5f), go.transform).transform;
            Transform grab = Make("grabPos_" + form, position + new Vector3(0.5f, 0.2f), go.transform).transform;
            Transform kick = Make("kickPos_" + form, position + new Vector3(0.5f, -0.3f), go.transform).transform;
            kick.gameObject.AddComponent<Animator>();
            if (form == "mini") {
                player.head_mini = head; player.body_mini = bodyPart; player.arm_mini = arm; player.foot_mini = foot;
                player.footSlope_mini = footSlope; player.groundCheck_mini = groundCheck; player.grabPos_mini = grab; player.kickPos_mini = kick;
            }
            else {
                player.head_girl = head; player.body_girl = bodyPart; player.arm_girl = arm; player.foot_girl = foot;
                player.footSlope_girl = footSlope; player.groundCheck_girl = groundCheck; player.grabPos_girl = grab; player.kickPos_girl = kick;
                player.shootPos_girl = Make("shootPos_girl", position + new Vector3(0.5f, 0.1f), go.transform).transform;
            }
        }
        player.jumpPongPong = Make("jumpPongPong", position + new Vector3(0f, -0.6f), go.transform).transform;
        player.jumpPongPong.gameObject.AddComponent<Animator>();
        player.catWaterAction = Make("catWaterAction", position, go.transform).transform;
        player.catWaterAction.gameObject.AddComponent<Animator>();
        player.starShield = Make("starShield", position, go.transform).transform;
        player.changeCharacter = Make("changeCharacter", position, go.transform).transform;
        player.changeCharacter.gameObject.AddComponent<PlayerChangeCharacter>();
        player.life1up = Make("life1up", position + Vector3.up, go.transform).transform;
        player.life1upMask = Make("life1upMask", position + Vector3.up, go.transform).transform;

        GameObject smoke = Make("slidingWallSmoke", position + new Vector3(0.3f, 0f), go.transform);
        PongpongSmokeMaker smokeMaker = smoke.AddComponent<PongpongSmokeMaker>();
        smokeMaker.smokeLocalPos_mini = smokeMaker.smokeLocalPos_girl = new Vector3(0.3f, 0f);
        smokeMaker.smokeInterval = 0.15f;
        smoke.AddComponent<AudioSource>();
        smoke.AddComponent<PlayerSlidingSmoke>();
        return go;
    }

    static Transform Part(GameObject player, string name, Vector2 offset, Vector2 colliderSize) {
        GameObject part = Make(name, player.transform.position + (Vector3)offset, player.transform, "Player");
        part.tag = "Player";
        Art(part, 0.6f, 0.4f);
        part.AddComponent<Animator>();
        if (colliderSize != Vector2.zero)
            Box(part, colliderSize);
        return part.transform;
    }
    #endregion

    #region Stage objects
    // Where the stage objects stand in w1s1, right of the wall (x 41) on the ground (top y 0).
    public static readonly float[] ItemBrickX = { 46f, 50f, 54f, 58f, 62f };
    public const float BreakBrickX = 66f, CoinBrickX = 70f, LadderBrickX = 74f, BrickBottom = 2.5f;
    public const float CoinX = 78f, CandyX = 82f, WaterX = 86f, AcornWallX = 96f, AcornWalnutX = 90f;
    public const float ShieldWalnutX = 104f, BouncerX = 110f, StoolX = 116f, FloatX = 126f, BoxX = 134f;

    /// <summary>
    /// The stage objects of w1s1 and the HUD: bricks of each kind, ground coins, a cotton candy, a
    /// cat water trigger, walnuts with a wall for the acorns, a bouncer, a stool on waypoints, a
    /// floating cloud and a box that holds the player; and the player's star shield.
    /// </summary>
    static void StageObjects(PlayerController player) {
        GameObject shield = player.starShield.gameObject;
        Art(shield, 1.4f, 1.4f);
        shield.AddComponent<Animator>();
        shield.AddComponent<AudioSource>();
        CircleCollider2D shieldCollider = shield.AddComponent<CircleCollider2D>();
        shieldCollider.radius = 0.8f;
        shieldCollider.isTrigger = true;
        shield.AddComponent<StarShieldController>().shieldTime = 4f;

        BlockController.PickupType[] items = { BlockController.PickupType.carrot, BlockController.PickupType.carrot, BlockController.PickupType.mouse, BlockController.PickupType.acorn, BlockController.PickupType.star };
        for (int i = 0; i < items.Length; i++) {
            BlockController itemBrick = Brick("itemBrick" + i, ItemBrickX[i], BlockController.BlockType.blockPickup, items[i], 1);
            itemBrick.itemDependsOnPlayer = items[i] == BlockController.PickupType.carrot;
            itemBrick.transform.parent.gameObject.SetActive(true);
        }
        BlockController breakBrick = Brick("breakBrick", BreakBrickX, BlockController.BlockType.blockBreakable, BlockController.PickupType.none, 1);
        breakBrick.bumpableCntMiniMultiplier = 3;
        breakBrick.breakBlock = PrefabInventory.instance.transform.Find("Prefabs/stonebreak-parts").gameObject;
        breakBrick.transform.parent.gameObject.SetActive(true);
        Brick("coinBrick", CoinBrickX, BlockController.BlockType.blockCoin, BlockController.PickupType.coin, 3).transform.parent.gameObject.SetActive(true);
        BlockController ladderBrick = Brick("ladderBrick", LadderBrickX, BlockController.BlockType.blockLadder, BlockController.PickupType.ladder, 1);
        ladderBrick.ladderTheme = StageTheme.mountain;
        ladderBrick.ladderEndPos = Make("ladderEndPos", new Vector3(LadderBrickX, 8f), ladderBrick.transform).transform;
        ladderBrick.transform.parent.gameObject.SetActive(true);
        // Climbing into this trigger near the vine's top grows another vine above it.
        GameObject portal = Make("growLadderTrigger", new Vector3(LadderBrickX, 8.1f));
        Box(portal, new Vector2(1f, 0.6f), true);
        GrowLadderTrigger grow = portal.AddComponent<GrowLadderTrigger>();
        grow.underBlock = Make("underBlock", new Vector3(LadderBrickX, 8.5f), portal.transform).transform;
        grow.ladderEndPos = Make("ladderEndPos", new Vector3(LadderBrickX, 12f), portal.transform).transform;
        portal.SetActive(true);

        for (int i = 0; i < 3; i++) {
            GameObject coin = Make("coin" + i, new Vector3(CoinX + i, 0.5f));
            Art(coin, 0.5f, 0.5f);
            coin.AddComponent<CircleCollider2D>().isTrigger = true;
            CoinController coinController = coin.AddComponent<CoinController>();
            coinController.coinType = CoinController.CoinType.onGround;
            coinController.alphaSpeed = 4f;
            coin.SetActive(true);
        }

        Candy("cottoncandy_red", CandyX, CottonCandy.CottoncandyColor.red);

        GameObject water = Make("catWaterActionTrigger", new Vector3(WaterX, 0.5f));
        Art(water, 1f, 1f);
        Box(water, new Vector2(3f, 1f), true);
        CatWaterActionTrigger waterTrigger = water.AddComponent<CatWaterActionTrigger>();
        waterTrigger.actionTriggerTime = 0.5f;
        waterTrigger.afterActionPos = Make("afterActionPos", new Vector3(WaterX + 2f, 0.5f), water.transform).transform;
        water.SetActive(true);

        Ground("acornWall", new Vector3(AcornWallX + 0.5f, 1f), new Vector2(1f, 2f));
        Activate(StandingEnemy("walnut_acorn", new Vector3(AcornWalnutX, 0.4f)));
        Activate(StandingEnemy("walnut_shield", new Vector3(ShieldWalnutX, 0.4f)));

        GameObject bouncer = Make("bouncer_sunflower", new Vector3(BouncerX, 0.25f), null, "Bouncer");
        Art(bouncer, 1f, 0.5f);
        Box(bouncer, new Vector2(1f, 0.5f));
        BouncerController bounce = bouncer.AddComponent<BouncerController>();
        bounce.bounceForce = new Vector2(0f, 14f);
        bounce.bounceAnimInterval = 0.05f;
        bounce.hasExitTime = true;
        bounce.exitTime = 1f;
        bounce.bounceAudio = AudioClip.Create("bouncer", 44100, 1, 44100, false);
        bouncer.SetActive(true);

        GameObject path = Make("stoolPath", Vector3.zero);
        float[] pathX = { StoolX, StoolX + 6f };
        for (int i = 0; i < pathX.Length; i++) {
            WayPoint point = Make("wayPoint" + i, new Vector3(pathX[i], 1.5f), path.transform).AddComponent<WayPoint>();
            point.startPoint = i == 0;
            point.stayTime = 0.3f;
        }
        GameObject stool = Tagged(Make("stool", new Vector3(StoolX, 1.5f), null, "Platform"), "Platform");
        Art(stool, 2f, 0.4f);
        Box(stool, new Vector2(2f, 0.4f));
        stool.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        StoolController stoolController = stool.AddComponent<StoolController>();
        stoolController.speed = 2f;
        stoolController.moveCondition = StoolMoveCondition.playerOnTop;
        stoolController.pathLineGroup = path.transform;
        path.SetActive(true);
        stool.SetActive(true);

        GameObject cloud = Make("floatingCloud", new Vector3(FloatX, 4f));
        Art(cloud, 2f, 1f);
        FloatingObject floating = cloud.AddComponent<FloatingObject>();
        floating.speed = 2f;
        floating.distance = 2f;
        cloud.SetActive(true);

        GameObject box = HoldingBox();
        box.SetActive(true);
        Hud().SetActive(true);
    }


    /// <summary>
    /// A brick under its own group object (a breakable brick destroys its group): an edge outline
    /// collider, the smoke and the pickup points.
    /// </summary>
    static BlockController Brick(string name, float x, BlockController.BlockType type, BlockController.PickupType pickup, int bumps) {
        Vector3 position = new Vector3(x, BrickBottom + 0.25f);
        GameObject group = Make(name + "Group", position);
        GameObject go = Tagged(Make(name, position, group.transform, "Ground"), "Ground");
        Art(go, 1f, 0.5f);
        go.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-0.5f, -0.25f), new Vector2(0.5f, -0.25f), new Vector2(0.5f, 0.25f), new Vector2(-0.5f, 0.25f), new Vector2(-0.5f, -0.25f) };
        BlockController block = go.AddComponent<BlockController>();
        block.blockType = type;
        block.pickupType = pickup;
        block.bumpableCnt = bumps;
        block.breakSprite = Sprite.Create(name + "_spent", 1f, 0.5f);
        block.smokePos = Make("smokePos", position + new Vector3(0f, -0.3f), go.transform).transform;
        block.smokePos.gameObject.AddComponent<Animator>();
        block.pickupPos = Make("pickupPos", position + Vector3.up * 0.6f, go.transform).transform;
        return block;
    }

    /// <summary>
    /// An enemy that stands still and stays idle when the player comes near.
    /// </summary>
    public static EnemyContoller StandingEnemy(string name, Vector3 position) {
        EnemyContoller enemy = Enemy(name, position, EnemyMovingType.stop, EnemyDeadType.knockBack);
        enemy.playerApproachState = EnemyState.idle;
        return enemy;
    }

    /// <summary>
    /// The box that takes in a player falling into its mouth and holds it on a slide joint until
    /// it jumps out: its floor (the joint collider) and inside trigger wake when the player enters.
    /// </summary>
    static GameObject HoldingBox() {
        GameObject go = Make("enemy_nepenthes", new Vector3(BoxX, 0.7f), null, "Platform");
        Art(go, 1.2f, 1.4f);
        Box(go, new Vector2(1.2f, 1.4f), true);
        go.AddComponent<Animator>();
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        EdgeCollider2D floor = go.AddComponent<EdgeCollider2D>();
        floor.points = new[] { new Vector2(-0.6f, -0.5f), new Vector2(0.6f, -0.5f) };
        EnemyContoller enemy = go.AddComponent<EnemyContoller>();
        enemy.groundCheck = Make("groundCheck", new Vector3(BoxX, 0f), go.transform).transform;
        enemy.enemyType = EnemyContoller.EnemyType.fly;
        enemy.enemyMovingType = EnemyMovingType.stop;
        enemy.offCollisionAction = true;
        enemy.hasSlideJoint = true;
        Box(Make("mouth", new Vector3(BoxX, 0.8f), go.transform), new Vector2(1.2f, 1.6f), true);
        SlideJointController joint = go.AddComponent<SlideJointController>();
        joint.playerInBox = go.transform;
        joint.playerPos = Make("playerPos", new Vector3(BoxX, 0.9f), go.transform).transform;
        joint.playerMask = Make("playerMask", new Vector3(BoxX, 0.7f), go.transform).transform;
        joint.playerMask.gameObject.AddComponent<SpriteMask>();
        go.AddComponent<PlayerInBox>().jointCollider = floor;
        return go;
    }

    /// <summary>
    /// The HUD: digits of the lives, coins and remaining time, and the cotton candy status icons.
    /// </summary>
    static GameObject Hud() {
        GameObject hud = Make("GameInfo", Vector3.zero);
        GameInfoNumber.InfoType[] types = { GameInfoNumber.InfoType.life, GameInfoNumber.InfoType.coin, GameInfoNumber.InfoType.time };
        foreach (GameInfoNumber.InfoType type in types) {
            foreach (GameInfoNumber.DigitGroup digit in new[] { GameInfoNumber.DigitGroup._100, GameInfoNumber.DigitGroup._10, GameInfoNumber.DigitGroup._1 }) {
                GameObject number = Make("hud_" + type + (int)digit, Vector3.zero, hud.transform);
                number.AddComponent<Image>();
                GameInfoNumber info = number.AddComponent<GameInfoNumber>();
                info.infoType = type;
                info.digitGroup = digit;
            }
        }
        CottoncandyStatus status = Make("CottoncandyStatus", Vector3.zero, hud.transform).AddComponent<CottoncandyStatus>();
        status.red = Make("red", Vector3.zero, status.transform).AddComponent<Image>();
        status.blue = Make("blue", Vector3.zero, status.transform).AddComponent<Image>();
        status.purple = Make("purple", Vector3.zero, status.transform).AddComponent<Image>();
        return hud;
    }

    /// <summary>
    /// The sprites the stage objects animate through and the prefabs they spawn, under the kept
    /// GameManager's prefab holder: the inventories are one asset that every scene uses.
    /// </summary>
    static void StageObjectAssets(PrefabInventory prefabs, SpriteInventory sprites, Transform holder) {
        sprites.coinIdle = Sheet("coinIdle", 4);
        sprites.bouncerSunflowerBounce = Sheet("bouncerSunflowerBounce", 3);
        sprites.bouncerBangbangBounce = Sheet("bouncerBangbangBounce", 3);
        sprites.gameInfoNumbers = Sheet("gameInfoNumber", 10);

        prefabs.item_potion = Item(holder, "item_potion", ItemType.potion);
        prefabs.item_carrot = Item(holder, "item_carrot", ItemType.carrot);
        prefabs.item_mouse = Item(holder, "item_mouse", ItemType.mouse);
        prefabs.item_acorn = Item(holder, "item_acorn", ItemType.acorn);
        prefabs.item_star = Item(holder, "item_star", ItemType.star);

        // The vine portal's brick: hidden, its outline only a trigger.
        BlockController vineBrick = Brick("stone_vineladder", 0f, BlockController.BlockType.blockLadder, BlockController.PickupType.ladder, 1);
        vineBrick.GetComponent<EdgeCollider2D>().isTrigger = true;
        prefabs.stone_vineladder = vineBrick.transform.parent.gameObject;
        prefabs.stone_vineladder.transform.SetParent(holder);
        prefabs.stone_vineladder.SetActive(true);

        prefabs.item_coin = Make("item_coin", Vector3.zero, holder);
        Art(prefabs.item_coin, 0.5f, 0.5f);
        CoinController coin = prefabs.item_coin.AddComponent<CoinController>();
        coin.coinType = CoinController.CoinType.inBlock;
        coin.alphaSpeed = 4f;

        prefabs.ladder_vine = Make("ladder_vine", Vector3.zero, holder);
        Art(prefabs.ladder_vine, 0.6f, 0.64f);
        prefabs.ladder_vine.AddComponent<Animator>();
        Box(prefabs.ladder_vine, new Vector2(0.6f, 0.64f), true);
        prefabs.ladder_vine.AddComponent<LadderBrick>();

        GameObject parts = Make("stonebreak-parts", Vector3.zero, holder);
        for (int i = 0; i < 4; i++) {
            GameObject part = Make("stonePart" + i, new Vector3(i % 2 * 0.5f - 0.25f, i / 2 * 0.25f - 0.125f), parts.transform, "Item");
            Art(part, 0.3f, 0.3f);
            Box(part, new Vector2(0.3f, 0.3f), true);
            part.AddComponent<Rigidbody2D>().gravityScale = 2f;
            part.AddComponent<StoneBreakPart>().breakForce = new Vector2(i % 2 * 4f - 2f, 4f + i / 2 * 2f);
        }

        prefabs.starShieldCollider = Make("starShieldCollider", Vector3.zero, holder);
        prefabs.starShieldCollider.AddComponent<CircleCollider2D>().isTrigger = true;
        prefabs.starShieldCollider.AddComponent<StarShieldCollider>();

        prefabs.shootingItem_acorn = Tagged(Make("shootingItem_acorn", Vector3.zero, holder, "PlayerWeapon"), "PlayerWeapon");
        Art(prefabs.shootingItem_acorn, 0.4f, 0.4f);
        prefabs.shootingItem_acorn.AddComponent<Rigidbody2D>().gravityScale = 1f;
        prefabs.shootingItem_acorn.AddComponent<CircleCollider2D>().radius = 0.2f;
        GameObject kill = Make("enemyKillCol", Vector3.zero, prefabs.shootingItem_acorn.transform, "PlayerWeapon");
        CircleCollider2D killCollider = kill.AddComponent<CircleCollider2D>();
        killCollider.radius = 0.25f;
        killCollider.isTrigger = true;
        ShootingItemController acorn = prefabs.shootingItem_acorn.AddComponent<ShootingItemController>();
        acorn.enemyKillCol = killCollider;
        acorn.shootForce = new Vector2(10f, 1f);
    }

    static Sprite[] Sheet(string name, int count) {
        Sprite[] sheet = new Sprite[count];
        for (int i = 0; i < count; i++)
            sheet[i] = Sprite.Create(name + "_" + i, 1f, 1f);
        return sheet;
    }

    static GameObject Item(Transform holder, string name, ItemType type) {
        GameObject go = Tagged(Make(name, Vector3.zero, holder, "Item"), "PickupItem");
        Art(go, 0.6f, 0.6f);
        PickupItemController item = go.AddComponent<PickupItemController>();
        item.item = type;
        item.popupForce = new Vector2(1.5f, 6f);
        item.speed = 1.5f;
        item.colGround = Box(go, new Vector2(0.5f, 0.5f));
        item.colTrigger = go.AddComponent<CircleCollider2D>();
        item.colTrigger.radius = 0.3f;
        item.colTrigger.isTrigger = true;
        item.groundCheck = Make("groundCheck", new Vector3(0f, -0.25f), go.transform).transform;
        return go;
    }
    #endregion

    #region Enemies
    static GameObject enemyBullet, enemyChestnut;

    /// <summary>
    /// The enemy templates: a walnut for each MagicPotCanSpawnEnemy value (its clones go under
    /// "Enemies", as its name's prefix says), the spawner's chestnut and the enemy bullet.
    /// </summary>
    static void EnemyPrefabs(PrefabInventory prefabs, Transform holder) {
        prefabs.enemy_walnut = Walnut("Enemies-walnut", Vector3.zero, holder).gameObject;
        prefabs.enemy_walnut.GetComponent<EnemyContoller>().playerApproachDistance = Vector2.zero;
        enemyChestnut = Enemy("Enemies-chestnut", Vector3.zero, EnemyMovingType.walk, EnemyDeadType.destroyAtPos, holder).gameObject;
        enemyBullet = Make("enemy_bullet", Vector3.zero, holder, "EnemyBullet");
        Art(enemyBullet, 0.3f, 0.3f);
        CircleCollider2D bullet = enemyBullet.AddComponent<CircleCollider2D>();
        bullet.radius = 0.15f;
        bullet.isTrigger = true;
        enemyBullet.AddComponent<Rigidbody2D>();
        enemyBullet.AddComponent<EnemyBulletController>();
    }

    /// <summary>
    /// An enemy standing on its box (0.8 wide and high) with its ground check under it and its hit
    /// check ahead (it faces left): it starts moving when the player comes within 5, hurts from the
    /// sides and below, dies when stomped and sleeps when 15 away.
    /// </summary>
    public static EnemyContoller Enemy(string name, Vector3 position, EnemyMovingType moving, EnemyDeadType dead, Transform parent = null) {
        GameObject go = Tagged(Make(name, position, parent, "Enemy"), "Enemy");
        Art(go, 0.8f, 0.8f);
        Box(go, new Vector2(0.8f, 0.8f));
        go.AddComponent<Animator>();
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 2.5f;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        EnemyContoller enemy = go.AddComponent<EnemyContoller>();
        enemy.groundCheck = Make("groundCheck", position + new Vector3(0f, -0.4f), go.transform).transform;
        enemy.hitCheck = Make("hitCheck", position + new Vector3(-0.5f, 0f), go.transform).transform;
        enemy.hitCheckHeightMtplr = 0.5f;
        enemy.enemyMovingType = moving;
        enemy.enemyDeadType = dead;
        enemy.playerApproachState = EnemyState.move;
        enemy.playerApproachDistance = new Vector2(5f, 4f);
        enemy.absApproachDistance = true;
        enemy.enemyVelocity = new Vector2(-1.5f, 0f);
        enemy.bounceTop = true;
        enemy.collisionActionTop = EnemyActionType.killEnemy;
        enemy.collisionActionLeft = enemy.collisionActionRight = enemy.collisionActionBottom = EnemyActionType.killPlayer;
        enemy.destroyDistance = new Vector2(15f, 10f);
        enemy.destroyState = EnemyState.anystate;
        enemy.deadbodyStayTime = 0.5f;
        return enemy;
    }

    // A walker that turns into a shell when stomped: the shell can be grabbed, kicked and thrown.
    static EnemyContoller Walnut(string name, Vector3 position, Transform parent = null) {
        EnemyContoller walnut = Enemy(name, position, EnemyMovingType.walk, EnemyDeadType.canThrow, parent);
        walnut.canGrabbed = true;
        walnut.thrownSpeed = new Vector2(8f, 0f);
        return walnut;
    }

    static GameObject Activate(Component component) {
        component.gameObject.SetActive(true);
        return component.gameObject;
    }

    /// <summary>
    /// Stage "w1s2", flat ground from x -20 to 250 with, from left to right: a walnut, a chestnut
    /// and a standing chestnut before a wall, a shell before a mud pool, a walker that hurts, an enemy
    /// platform, a death tile, a low press, a crystal ball, a shooting plant, a cannon, a magic pot,
    /// a spawner group, one enemy of each moving type and an object that goes once passed, two
    /// walkers that meet, an enemy spawner and the clear trigger.
    /// </summary>
    static void BuildEnemyStage() {
        StageBase(new Vector3(0f, 3f), -20f, 250f);
        GameObject player = StagePlayer(new Vector3(0f, 0.65f));
        PlayerController controller = player.GetComponent<PlayerController>();
        controller.enemyBounceForce = controller.enemyBounceForcePlus = new Vector2(0f, 10f);
        controller.throwForce = new Vector2(8f, 2f);
        controller.throwForceUp = new Vector2(3f, 10f);
        player.SetActive(true);

        // Stomp, grab and throw.
        Activate(Walnut("walnut", new Vector3(8f, 0.4f)));
        Activate(Enemy("chestnut", new Vector3(14f, 0.4f), EnemyMovingType.walk, EnemyDeadType.destroyAtPos));
        Activate(StandingEnemy("chestnutStanding", new Vector3(18f, 0.4f)));
        Ground("Wall", new Vector3(22.5f, 1f), new Vector2(1f, 2f));
        EnemyContoller shell = Walnut("shell", new Vector3(28f, 0.4f));
        shell.initState = EnemyState.canThrow;
        shell.collisionActionTop = shell.collisionActionLeft = shell.collisionActionRight = shell.collisionActionBottom = EnemyActionType.throwEnemy;
        Activate(shell);
        Activate(Mud(new Vector3(33f, 0.15f)));
        // Hurt, death and the checkpoint.
        Activate(Enemy("chestnutWalker", new Vector3(40f, 0.4f), EnemyMovingType.walk, EnemyDeadType.knockBack));
        GameObject platform = Tagged(Make("EnemyPlatform", new Vector3(46f, 0.25f), null, "Enemy"), "Enemy");
        Art(platform, 1f, 0.5f);
        Box(platform, new Vector2(1f, 0.5f));
        Activate(platform.AddComponent<EnemyPlatform>());
        Activate(CrystalBall(new Vector3(52f, 2.9f)));
        Activate(Tile("DeathTile", new Vector3(58f, 0.25f), false));
        Activate(Tile("Press", new Vector3(64f, 1.1f), true));
        // Shooters and spawners.
        Activate(ShootingPlant(new Vector3(80f, 0.4f)));
        Activate(Cannon(new Vector3(88f, 0.5f)));
        Activate(MagicPot(new Vector3(96f, 0.5f)));
        Activate(SpawnerGroup(new Vector3(104f, 0.4f)));
        // Moving types.
        MovingEnemies();
        // Two walkers that see each other once the player is within 10; the left one faces right, the right one left.
        foreach (float x in new[] { MeetX - 2f, MeetX + 2f }) {
            EnemyContoller walker = Enemy(x < MeetX ? "walkerToRight" : "walkerToLeft", new Vector3(x, 0.4f), EnemyMovingType.walk, EnemyDeadType.knockBack);
            walker.startFacingRight = x < MeetX;
            walker.playerApproachDistance = new Vector2(10f, 4f);
            Activate(walker);
        }
        GameObject spawner = Make("EnemySpawner", new Vector3(SpawnerX, 0.4f));
        spawner.AddComponent<EnemySpawner>().enemyPrefab = enemyChestnut;
        spawner.SetActive(true);
        ClearTrigger(new Vector3(245f, 0.5f));
    }

    public const float MeetX = 222f, SpawnerX = 234f;

    // A mud pool: a static-bodied enemy whose trigger takes in thrown shells.
    static EnemyContoller Mud(Vector3 position) {
        EnemyContoller mud = Enemy("mud", position, EnemyMovingType.stop, EnemyDeadType.notDead);
        mud.GetComponent<BoxCollider2D>().size = new Vector2(1.6f, 0.3f);
        mud.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        mud.onGroundStatic = true;
        mud.playerApproachState = EnemyState.idle;
        mud.bounceTop = false;
        mud.collisionActionTop = mud.collisionActionLeft = mud.collisionActionRight = mud.collisionActionBottom = EnemyActionType.none;
        Box(Make("mudTrigger", position + new Vector3(0f, 0.3f), mud.transform), new Vector2(2.4f, 0.9f), true);
        mud.gameObject.AddComponent<StaticBodyTrigger>().absorbEnemy = true;
        return mud;
    }

    // A death tile the feet fall into, or a press that crushes the head.
    static DeathTile Tile(string name, Vector3 position, bool press) {
        GameObject go = Make(name, position);
        Box(go, new Vector2(1f, press ? 0.3f : 0.5f), true);
        DeathTile tile = go.AddComponent<DeathTile>();
        tile.pressPlayer = press;
        return tile;
    }

    // The checkpoint: a ball to hit from below; the next try starts on the ground under it.
    static RevivalBallSwitch CrystalBall(Vector3 position) {
        GameObject go = Tagged(Make("CrystalBall", position, null, "Ground"), "Ground");
        Art(go, 0.8f, 0.8f);
        go.AddComponent<Animator>();
        RevivalBallSwitch ball = go.AddComponent<RevivalBallSwitch>();
        ball.playerSwitch = Box(go, new Vector2(0.8f, 0.8f));
        ball.playerRevivalPos = Make("playerRevivalPos", new Vector3(position.x, 0.65f), go.transform).transform;
        return ball;
    }

    // A plant that shoots from two weapon positions, ahead and down into the ground, when near.
    static EnemyContoller ShootingPlant(Vector3 position) {
        EnemyContoller plant = Enemy("shootplant", position, EnemyMovingType.stop, EnemyDeadType.destroyAtPos);
        plant.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        plant.enemyType = EnemyContoller.EnemyType.attack;
        plant.playerApproachState = EnemyState.attack;
        plant.playerApproachDistance = new Vector2(8f, 4f);
        plant.actionInterval = 1.5f;
        Weapon(plant, new Vector3(-0.6f, 0.3f), new Vector2(-1f, 0f));
        Weapon(plant, new Vector3(-0.6f, -0.1f), new Vector2(-1f, -1f));
        return plant;
    }

    static void Weapon(EnemyContoller enemy, Vector3 offset, Vector2 velocity) {
        GameObject go = Make("weaponPos", enemy.transform.position + offset, enemy.transform);
        go.tag = "WeaponPos";
        EnemyWeaponPos weapon = go.AddComponent<EnemyWeaponPos>();
        weapon.bulletPrefab = enemyBullet;
        weapon.accelType = EnemyWeaponPos.AccelerationType.constantSpeed;
        weapon.constantSpeed = 6f;
        weapon.velocity = velocity;
        weapon.freezeRotation = true;
        weapon.nextBulletInterval = 0.2f;
    }

    // A cannon the player drops into; its animation's event shoots the player out.
    static CanonController Cannon(Vector3 position) {
        GameObject go = Make("Canon", position);
        Art(go, 1f, 1f);
        go.AddComponent<Animator>();
        Box(go, Vector2.one, true);
        CanonController canon = go.AddComponent<CanonController>();
        canon.playerPos = Make("playerPos", position, go.transform).transform;
        canon.playerMask = Make("playerMask", position, go.transform).transform;
        canon.playerMask.gameObject.AddComponent<SpriteMask>();
        canon.headMaskOn = true;
        canon.shootVelocity = new Vector2(4f, 16f);
        return canon;
    }

    // A pot that throws out up to two walnuts to its right, one a second, while the player is within 6.
    static MagicPotController MagicPot(Vector3 position) {
        GameObject go = Make("MagicPot", position, null, "EnemySpawner");
        Art(go, 1f, 1f);
        go.AddComponent<Animator>();
        Box(go, Vector2.one, true);
        MagicPotController pot = go.AddComponent<MagicPotController>();
        pot.spawnPos = Make("spawnPos", position + new Vector3(0f, 1.2f), go.transform).transform;
        pot.spawnForce = new Vector2(3f, 6f);
        pot.spawnDirection = MagicPotController.SpawnDirection.right;
        pot.spawnDistance = 6f;
        pot.spawnMaxCount = 2;
        pot.spawnInterval = 1f;
        pot.enemyDestroyDistance = new Vector2(20f, 10f);
        pot.canSpawnList = new[] { MagicPotCanSpawnEnemy.enemy_walnut };
        return pot;
    }

    // Two walnut spawners that fire together once the player is within 6.
    static PrefabCombiSpawner SpawnerGroup(Vector3 position) {
        GameObject go = Make("SpawnerGroup", position);
        PrefabCombiSpawner group = go.AddComponent<PrefabCombiSpawner>();
        group.spawnDistance = new Vector2(6f, 0f);
        for (int i = 0; i < 2; i++) {
            GameObject spawner = Make("spawner" + i, position + new Vector3(i * 2f, 0f), go.transform);
            Art(spawner, 0.8f, 0.8f);
            spawner.AddComponent<Spawner>().spawnPrefab = PrefabInventory.instance.enemy_walnut;
            spawner.AddComponent<SpawnerInEditor>();
        }
        return group;
    }

    /// <summary>
    /// One enemy of each moving type from x 120 on, 10 apart, and at x 212 an object that fades once passed.
    /// </summary>
    static void MovingEnemies() {
        Ground("PenLeft", new Vector3(119.5f, 1f), new Vector2(1f, 2f));
        Ground("PenRight", new Vector3(126.5f, 1f), new Vector2(1f, 2f)).AddComponent<IgnoreEnemyBody>();
        EnemyContoller walker = Enemy("walker", new Vector3(123f, 0.4f), EnemyMovingType.walk, EnemyDeadType.knockBack);
        walker.playerApproachDistance = new Vector2(10f, 4f);
        Activate(walker);
        Activate(Enemy("follower", new Vector3(135f, 0.4f), EnemyMovingType.followPlayer, EnemyDeadType.knockBack));
        EnemyContoller pingpongH = Enemy("pingpongH", new Vector3(145f, 0.4f), EnemyMovingType.pingpongH, EnemyDeadType.knockBack);
        pingpongH.movePointL = Make("movePointL", new Vector3(143f, 0.4f), pingpongH.transform).transform;
        pingpongH.movePointR = Make("movePointR", new Vector3(147f, 0.4f), pingpongH.transform).transform;
        pingpongH.pingpongHoldTime = 0.3f;
        Activate(pingpongH);
        EnemyContoller pingpongV = Enemy("pingpongV", new Vector3(155f, 2f), EnemyMovingType.pingpongV, EnemyDeadType.knockBack);
        pingpongV.enemyType = EnemyContoller.EnemyType.fly;
        pingpongV.enemyVelocity = new Vector2(0f, 1.5f);
        pingpongV.pingpongDistance = new Vector2(0f, 1f);
        Activate(pingpongV);
        Ground("Ledge", new Vector3(165f, 0.5f), new Vector2(3f, 1f));
        Activate(Enemy("pingpongGround", new Vector3(165f, 1.4f), EnemyMovingType.pingpongGround, EnemyDeadType.knockBack));
        EnemyContoller root = Enemy("root", new Vector3(175f, 0.4f), EnemyMovingType.throughGroundAndWalk, EnemyDeadType.knockBack);
        root.footCollider = Box(Make("foot", new Vector3(175f, 0.05f), root.transform, "Enemy"), new Vector2(0.6f, 0.1f));
        Activate(root);
        EnemyContoller faller = Enemy("faller", new Vector3(185f, 4f), EnemyMovingType.fallDown, EnemyDeadType.knockBack);
        faller.fallDownGravityMultiplier = 1f;
        Activate(faller);
        EnemyContoller ghost = Enemy("ghost", new Vector3(195f, 4f), EnemyMovingType.flyParabolic, EnemyDeadType.knockBack);
        ghost.enemyType = EnemyContoller.EnemyType.fly;
        ghost.enemyVelocity = new Vector2(-2f, 6f);
        Activate(ghost);
        EnemyContoller jumper = Enemy("scarecrow", new Vector3(205f, 0.4f), EnemyMovingType.jumpToPlayer, EnemyDeadType.knockBack);
        jumper.enemyVelocity = new Vector2(4f, 8f);
        jumper.actionInterval = 1f;
        Activate(jumper);
        GameObject passing = Make("FadeWhenPassed", new Vector3(212f, 1f));
        Art(passing, 1f, 1f);
        DestroyWhenPlayerPassing fade = passing.AddComponent<DestroyWhenPlayerPassing>();
        fade.destroyTransparently = true;
        fade.transperentSpeed = 2f;
        Activate(fade);
    }
    #endregion

    #region Stage end
    // Where the stage end parts stand in w1s1, right of the stage objects, on the ground (top y 0).
    public const float HelpX = 153f, WarpInX = 158f, WarpOutX = 166f, LogPathX = 172f, LogWallX = 177f, LogExitX = 181f;
    public const float BlueCandyX = 183.5f, FlagX = 186f, StoneX = 192f, StoneBottom = 2.5f, ClearTriggerX = 200f, ClearTriggerY = 8f;

    /// <summary>
    /// The help trigger, a warp pipe down with its exit pipe, a log path through a high wall, the
    /// ending flag and stone, and a stage clear trigger up in the sky.
    /// </summary>
    static void StageEndParts() {
        GameObject help = Make("HelpTrigger", new Vector3(HelpX, 1f));
        help.AddComponent<HelpTrigger>().popupPage = 1;
        help.SetActive(true);

        // The player falls into the pipe's mouth and comes out on top of the exit pipe.
        Ground("warpPipe", new Vector3(WarpInX, 1f), new Vector2(1.6f, 2f));
        Ground("exitPipe", new Vector3(WarpOutX, 1f), new Vector2(1.6f, 2f));
        GameObject exit = Make("warpExit", new Vector3(WarpOutX, 2f));
        Box(exit, new Vector2(1f, 0.5f), true).offset = new Vector2(0f, 0.25f);
        WarpTriggerEnd warpEnd = exit.AddComponent<WarpTriggerEnd>();
        warpEnd.playerForce = new Vector2(3f, 8f);
        warpEnd.camPos = Make("camPos", new Vector3(WarpOutX, 3f), exit.transform).transform;
        GameObject warp = Make("warpEntrance", new Vector3(WarpInX, 2.3f));
        Box(warp, new Vector2(1f, 0.6f), true);
        warp.AddComponent<WarpTriggerStart>().warpTo = exit.transform;
        exit.SetActive(true);
        warp.SetActive(true);

        // The log lies in the wall: entered from its left mouth, it carries the player over to its
        // right end.
        Ground("logWall", new Vector3(LogWallX, 3f), new Vector2(1f, 6f));
        GameObject log = Make("logPath", new Vector3(LogPathX + 1f, 0.6f));
        Art(log, 1.5f, 1.5f);
        LogPathEntree entree = log.AddComponent<LogPathEntree>();
        entree.activeLogpath = true;
        entree.entreeDirection = Directions.left;
        entree.speed = 6f;
        GameObject mouth = Make("entreeCollider", new Vector3(LogPathX, 0f), log.transform, "Ground");
        mouth.AddComponent<EdgeCollider2D>().points = new[] { Vector2.zero, new Vector2(0f, 1.4f) };
        mouth.AddComponent<LogPathEntreeCollider>();
        entree.entreeCollider = mouth.transform;
        entree.playerMask = Make("playerMask", log.transform.position, log.transform).transform;
        entree.playerMask.gameObject.AddComponent<SpriteMask>();
        entree.entreeTrigger = LogTrigger("entreeTrigger", new Vector3(LogPathX + 0.5f, 0.75f), new Vector2(1f, 1.3f), log.transform);
        entree.startTrigger = LogTrigger("startTrigger", log.transform.position, new Vector2(0.6f, 0.6f), log.transform);
        GameObject logEnd = Make("logExit", new Vector3(LogExitX, 0.75f));
        Art(logEnd, 1.5f, 1.5f);
        entree.exitTrigger = LogTrigger("exitTrigger", new Vector3(LogExitX - 0.5f, 1f), new Vector2(0.6f, 2f), logEnd.transform);
        entree.exitTrigger.triggerType = LogPathTriggerType.exit;
        entree.exitTrigger.playerAddForce = new Vector2(4f, 4f);
        entree.exitTrigger.playerMask = Make("playerMask", logEnd.transform.position, logEnd.transform).transform;
        entree.exitTrigger.playerMask.gameObject.AddComponent<SpriteMask>();
        logEnd.AddComponent<LogPathExit>().exitTrigger = entree.exitTrigger;
        Art(Make("logConnector", new Vector3(LogWallX, 3f), log.transform), 2f, 1f).gameObject.AddComponent<LogPathConnector>();
        Vector3[] points = { log.transform.position, new Vector3(LogWallX - 1f, 3f), new Vector3(LogWallX + 1f, 3f), new Vector3(LogExitX + 0.5f, 0.65f) };
        entree.pathLineGroup = Make("logPathLine", Vector3.zero, log.transform).transform;
        for (int i = 0; i < points.Length; i++) {
            WayPoint point = Make("wayPoint" + i, points[i], entree.pathLineGroup).AddComponent<WayPoint>();
            point.startPoint = i == 0;
            point.endPoint = i == points.Length - 1;
        }
        log.SetActive(true);
        logEnd.SetActive(true);

        Candy("cottoncandy_blue", BlueCandyX, CottonCandy.CottoncandyColor.blue);
        Candy("cottoncandy_purple", BlueCandyX + 1f, CottonCandy.CottoncandyColor.purple);
        GameObject flag = Make("endingFlag", new Vector3(FlagX, 2f));
        Art(flag, 0.5f, 4f);
        Box(flag, new Vector2(0.5f, 4f), true);
        flag.AddComponent<StageEndingEntree>();
        flag.SetActive(true);
        GameObject stone = Tagged(Make("endingStone", new Vector3(StoneX, StoneBottom + 0.75f), null, "Ground"), "Ground");
        Art(stone, 2f, 1.5f);
        Box(stone, new Vector2(2f, 1.5f));
        StageEndingStone ending = stone.AddComponent<StageEndingStone>();
        ending.stoneTheme = StageTheme.mountain;
        ending.scoreLeft = Piece("scoreLeft", stone.transform.position + new Vector3(-0.3f, 1.5f), stone.transform).transform;
        ending.scoreCenter = Piece("scoreCenter", stone.transform.position + new Vector3(0f, 1.5f), stone.transform).transform;
        ending.scoreRight = Piece("scoreRight", stone.transform.position + new Vector3(0.3f, 1.5f), stone.transform).transform;
        ending.scoreCalcTime = 1f;
        ending.scoreEfxEndDelay = ending.clearEfxPlayDelay = ending.stageEndDelay = 0.3f;
        stone.SetActive(true);

        ClearTrigger(new Vector3(ClearTriggerX, ClearTriggerY));
    }

    // The trigger that clears and ends the stage without a score.
    static void ClearTrigger(Vector3 position) {
        GameObject clear = Make("StageClearTrigger", position);
        Box(clear, new Vector2(2f, 1f), true);
        clear.AddComponent<StageClearTrigger>();
        clear.SetActive(true);
    }

    public static void Candy(string name, float x, CottonCandy.CottoncandyColor color) {
        GameObject candy = Make(name, new Vector3(x, 0.6f));
        Art(candy, 0.6f, 0.6f);
        candy.AddComponent<Animator>();
        Box(candy, new Vector2(0.6f, 0.6f), true);
        candy.AddComponent<CottonCandy>().candyColor = color;
        candy.SetActive(true);
    }

    static LogPathTrigger LogTrigger(string name, Vector3 position, Vector2 size, Transform parent) {
        GameObject go = Make(name, position, parent);
        Box(go, size, true);
        return go.AddComponent<LogPathTrigger>();
    }

    /// <summary>
    /// The help panel of two pages, its page buttons and its close button; it opens paused from a
    /// stage's help trigger.
    /// </summary>
    static HelpManager HelpPanel(Transform ui) {
        SpriteInventory.instance.help = Sheet("help", 2);
        GameObject panel = Ui("helpPanel", ui, new Vector2(960f, 540f), new Vector2(1400f, 800f));
        HelpManager help = panel.AddComponent<HelpManager>();
        help.helpPanel = panel;
        help.btnClose = UiButton("btnHelpClose", panel.transform, new Vector2(1580f, 860f));
        help.btnPage1 = UiButton("btnHelpPage1", panel.transform, new Vector2(760f, 220f));
        help.btnPage2 = UiButton("btnHelpPage2", panel.transform, new Vector2(1160f, 220f));
        panel.SetActive(false);
        return help;
    }
    #endregion
}
