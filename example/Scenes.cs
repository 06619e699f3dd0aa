using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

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
            MainCamera(Vector3.zero);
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

    public static Camera MainCamera(Vector3 position) {
        GameObject go = Make("Main Camera", new Vector3(position.x, position.y, -10f));
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographicSize = 5f;
        go.SetActive(true);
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
                field.SetValue(inventory, new PhysicsMaterial2D(field.Name));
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
        Fill(go.AddComponent<SoundInventory>());
        Fill(go.AddComponent<AnimInventory>());
        Fill(go.AddComponent<MaterialInventory>());
        go.AddComponent<SpriteInventory>();
        go.AddComponent<PrefabInventory>();
        go.AddComponent<ScreenFader>().fadeTexture = new Texture2D(1, 1);
        go.AddComponent<AdManager>();
        go.AddComponent<VibeManager>();
        go.AddComponent<GameMngr>();
        go.SetActive(true);
    }

    #region Title
    public static readonly string[] Letters = { "R", "E", "D", "Y", "AND", "FOREST" };
    static readonly Vector2[] letterTargets = { new Vector2(-3f, 3f), new Vector2(-1.5f, 3f), new Vector2(0f, 3f), new Vector2(1.5f, 3f), new Vector2(-1f, 1.6f), new Vector2(1.2f, 1.6f) };

    static void BuildTitle() {
        MainCamera(Vector3.zero);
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
}
