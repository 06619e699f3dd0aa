/*
 * Keeps the saved state in one static SaveInfo. Info reads it lazily from PlayerPrefs JSON, and
 * Save writes it back after every setter. Awake keeps the first GameMngr alive across scene loads
 * and destroys any later copy, then reloads the save, clears pause and applies the sound volume.
 * Other scripts read layers, button state and saved values through static members. Scene moves go
 * through instance.Fader, so they need the surviving instance to exist.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The persistent game manager. Its members are static: the saved state (loaded at start, saved
/// whenever it changes), the layer masks, the pointer and pad state, pause, and the moves between
/// the title, the worlds and the stages.
/// </summary>
public class GameMngr : MonoBehaviourExtend {
    /// <summary>
    /// Set by the first Awake. GoWorld reaches the fader through it, so a scene move needs a
    /// GameMngr that has already woken.
    /// </summary>
    public static GameMngr instance = null;

    /// <summary>
    /// The PlayerPrefs key that holds the whole SaveInfo as a single JSON string.
    /// </summary>
    const string saveKey = "SaveInfo";
    public const int finalWorld = 2;
    public const int stageFullScore = 100;

    // Collider height of the character, and the visible heights of the girl and the mini.
    public const float redyHeight = 1.2f;
    public const float redyHeight_real = 1.2f;
    public const float redyHeight_real_mini = 0.9f;
    /// <summary>
    /// Half the gap between the two visible heights: (1.2 - 0.9) / 2 = 0.15.
    /// </summary>
    public static float RedyHeightDiffHalf { get { return (redyHeight_real - redyHeight_real_mini) / 2f; } }

    // -1 reads the mouse, 0 the touches.
    public static int pointerId = -1;
    public static WhereIsPlayer playerIn;

    /// <summary>
    /// Null until the first Load. After that, Info hands out this same object and every setter
    /// changes it in place.
    /// </summary>
    static SaveInfo info;
    static bool paused;

    /// <summary>
    /// Loads lazily, so static members used before any Awake still get a loaded save instead of
    /// null.
    /// </summary>
    static SaveInfo Info {
        get {
            if (info == null)
                Load();
            return info;
        }
    }

    /// <summary>
    /// A GameMngr placed in a later scene finds instance already set and destroys itself. The
    /// return stops that copy from reloading the save or restarting music.
    /// </summary>
    void Awake() {
        if (instance == null)
            instance = this;
        else if (instance != this) {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        // Load runs again even if Info already loaded lazily, and it replaces the cached object
        // with a fresh read.
        Load();
        paused = false;
        SoundMngr.SetSoundVolumn();
        // The first scene is the title: its music starts with the game.
        if (SceneManager.GetActiveScene().name == "title") {
            SoundMngr.PlayTitleBgm();
            SoundMngr.FadeInBgm();
        }
    }

    static void Load() {
        // With no stored key the default is the empty string, which yields a new SaveInfo with its
        // field defaults: five lives, world 1 and stage 1.
        string json = PlayerPrefs.GetString(saveKey, string.Empty);
        info = json == string.Empty ? new SaveInfo() : JsonUtility.FromJson<SaveInfo>(json);
        // padPosition has no initializer in SaveInfo, so a fresh save gets the default layout
        // here. It is only written back at the next Save.
        if (info.padPosition == null)
            info.padPosition = GetInitPadPosition;
    }

    /// <summary>
    /// Writes the whole SaveInfo at once. Every setter below calls it, so each single change
    /// reaches PlayerPrefs immediately.
    /// </summary>
    public static void Save() {
        PlayerPrefs.SetString(saveKey, JsonUtility.ToJson(Info));
        PlayerPrefs.Save();
    }

    #region Saved state
    public static bool OpeningWatched { get { return Info.openingWatched; } }
    public static bool ClosingWatched { get { return Info.closingWatched; } }
    public static bool Rated {
        get { return Info.rated; }
        set { Info.rated = value; Save(); }
    }
    public static bool ButtonVibes { get { return Info.buttonVibes; } }
    public static int PlayerLife { get { return Info.playerLife; } }
    public static int CurWorld { get { return Info.curWorld; } }
    public static int CurStage { get { return Info.curStage; } }
    /// <summary>
    /// Builds the stage key: world 2, stage 5 gives "w2s5". IsAdShowing matches this against the
    /// saved stageName.
    /// </summary>
    public static string CurStageName { get { return "w" + CurWorld + "s" + CurStage; } }
    public static System.Collections.Generic.List<StageInfo> StageInfos { get { return Info.stageInfos; } }

    public static int CurPlayerCharacter {
        get { return Info.curPlayerCharacter; }
        set { Info.curPlayerCharacter = value; Save(); }
    }
    public static int CoinCount {
        get { return Info.coinCount; }
        set { Info.coinCount = value; Save(); }
    }
    public static float BgmVolumn {
        get { return Info.bgmVolumn; }
        set { Info.bgmVolumn = value; Save(); }
    }
    public static float EfxVolumn {
        get { return Info.efxVolumn; }
        set { Info.efxVolumn = value; Save(); }
    }
    public static bool MuteBgm {
        get { return Info.muteBgm; }
        set { Info.muteBgm = value; Save(); }
    }
    public static bool MuteEfx {
        get { return Info.muteEfx; }
        set { Info.muteEfx = value; Save(); }
    }
    public static SaveInfo.PadPosition UserPadPosition {
        get { return Info.padPosition; }
        set { Info.padPosition = value; Save(); }
    }
    /// <summary>
    /// Builds a new object on each call, so assigning it to the save never shares one instance
    /// between the default and the user layout.
    /// </summary>
    public static SaveInfo.PadPosition GetInitPadPosition {
        get {
            return new SaveInfo.PadPosition() {
                dirLeftX = 0.07f, dirLeftY = 0.16f,
                dirRightX = 0.21f, dirRightY = 0.16f,
                dirUpX = 0.14f, dirUpY = 0.3f,
                dirDownX = 0.14f, dirDownY = 0.06f,
                runX = 0.76f, runY = 0.14f,
                jumpX = 0.91f, jumpY = 0.2f,
                shootX = 0.8f, shootY = 0.34f
            };
        }
    }
    public static SaveInfo.RevivalInfo GetRevivalInfo { get { return Info.revivalInfo; } }

    /// <summary>
    /// The Vector2 is split into posX and posY because the record stores plain floats. The previous
    /// record is replaced as a whole, then saved.
    /// </summary>
    public static void SetRevivalInfo(string stageName, Vector2 pos, bool[] cottoncandy) {
        Info.revivalInfo = new SaveInfo.RevivalInfo() { stageName = stageName, posX = pos.x, posY = pos.y, cottoncandy = cottoncandy };
        Save();
    }

    /// <summary>
    /// A negative count subtracts lives, and no range is enforced here.
    /// </summary>
    public static void AddLife(int lifes) {
        Info.playerLife += lifes;
        Save();
    }

    public static void UpdateCurrentStage(int world, int stage) {
        Info.curWorld = world;
        Info.curStage = stage;
        Save();
    }

    /// <summary>
    /// A world is unlocked when its number is in the saved list. A fresh save's list holds only
    /// world 1.
    /// </summary>
    public static bool GetWorldUnlocked(int world) {
        return Info.worldUnlocked.Contains(world);
    }

    /// <summary>
    /// Removing first keeps one entry at most: unlocking twice leaves a single entry, and passing
    /// false removes the world.
    /// </summary>
    public static void SetWorldUnlocked(int world, bool unlocked) {
        Info.worldUnlocked.Remove(world);
        if (unlocked)
            Info.worldUnlocked.Add(world);
        Save();
    }
    #endregion

    #region Layers
    /// <summary>
    /// A layer index for GameObject.layer, unlike the masks below, which are bit fields for
    /// raycasts and overlap queries.
    /// </summary>
    public static int IgnoreRaycastLayer { get { return LayerMask.NameToLayer("Ignore Raycast"); } }
    public static LayerMask PlayerLayer { get { return LayerMask.GetMask("Player"); } }
    public static LayerMask EnemyLayer { get { return LayerMask.GetMask("Enemy"); } }
    public static LayerMask GroundLayer { get { return LayerMask.GetMask("Ground"); } }
    public static LayerMask PlatformLayer { get { return LayerMask.GetMask("Platform"); } }
    public static LayerMask SlopeLayer { get { return LayerMask.GetMask("Slope"); } }
    public static LayerMask BouncerLayer { get { return LayerMask.GetMask("Bouncer"); } }
    public static LayerMask ScreenOutlineLayer { get { return LayerMask.GetMask("ScreenOutline"); } }
    public static LayerMask EnemySpawnerLayer { get { return LayerMask.GetMask("EnemySpawner"); } }
    // Ground and platforms without slopes: what counts as a wall.
    public static LayerMask FlatWalkableLayer { get { return LayerMask.GetMask("Ground", "Platform"); } }
    public static LayerMask WalkableLayer { get { return LayerMask.GetMask("Ground", "Platform", "Slope"); } }
    // Footing other than the ground: enemies and bouncers.
    public static LayerMask PlayerCanGetOnLayer { get { return LayerMask.GetMask("Enemy", "Bouncer"); } }
    /// <summary>
    /// These three are aliases, so changing the mask they point to changes them too.
    /// </summary>
    public static LayerMask PlayerStuckLayer { get { return GroundLayer; } }
    public static LayerMask ItemHitLayer { get { return WalkableLayer; } }
    public static LayerMask ItemFlipLayer { get { return FlatWalkableLayer; } }
    // What turns a walker: walls, blockers and other enemies.
    public static LayerMask EnemyHitLayer { get { return LayerMask.GetMask("Ground", "Platform", "EnemyBlocker", "Enemy"); } }
    public static LayerMask EnemyCanGetOnLayer { get { return LayerMask.GetMask("Ground", "Platform", "Slope", "Enemy"); } }
    #endregion

    #region Pointer and pad
    /// <summary>
    /// Scale against a 1920x1080 reference: a 1280x720 screen gives about (0.667, 0.667).
    /// </summary>
    public static Vector2 CurScreenRatio { get { return new Vector2(Screen.width / 1920f, Screen.height / 1080f); } }

    public static bool IsTouchingLeft { get { return IsTouching(KeyCode.LeftArrow, ControllButtonType.left); } }
    public static bool IsTouchingRight { get { return IsTouching(KeyCode.RightArrow, ControllButtonType.right); } }
    public static bool IsTouchingUp { get { return IsTouching(KeyCode.UpArrow, ControllButtonType.up); } }
    public static bool IsTouchingDown { get { return IsTouching(KeyCode.DownArrow, ControllButtonType.down); } }
    public static bool IsTouchingRun { get { return IsTouching(KeyCode.F, ControllButtonType.run); } }
    public static bool IsTouchingJump { get { return IsTouching(KeyCode.Space, ControllButtonType.jump); } }
    public static bool IsTouchingShoot { get { return IsTouching(KeyCode.G, ControllButtonType.shoot); } }

    // A button counts while its key or its pad is held.
    static bool IsTouching(KeyCode key, ControllButtonType type) {
        // The key is always read. The pad is asked only when a ControllPadManager exists in the
        // scene, so without one only the keyboard counts.
        return Input.GetKey(key) || (ControllPadManager.instance && ControllPadManager.instance.IsTouchingPad(type));
    }
    #endregion

    #region Play state and scene moves
    /// <summary>
    /// Only a flag: it does not touch Time.timeScale, so scripts must check IsPlaying themselves to
    /// stop.
    /// </summary>
    public static bool IsPlaying { get { return !paused; } }

    public static void PauseGame() {
        paused = true;
    }

    public static void ResumeGame() {
        paused = false;
    }

    // Interstitials show after the stages marked for them.
    public static bool IsAdShowing() {
        // Finds the current stage's saved info by name. A stage with no saved info shows no ad.
        StageInfo stageInfo = Info.stageInfos.Find(s => s.stageName == CurStageName);
        return stageInfo != null && stageInfo.showAd;
    }

    public static void GoWorld() {
        // Scene names are "world" plus the number, e.g. "world2".
        instance.Fader.FadeTo("world" + CurWorld);
    }

    /// <summary>
    /// Going back starts at the last stage of a ten-stage world: a world with fewer stages starts at
    /// its last one (its boxes saved their stage infos when it was shown).
    /// </summary>
    public static void ChangeWorld(int world, int startStage) {
        // Example: ChangeWorld(2, 10) with saved stages 1 to 6 for world 2 gives lastStage 6,
        // which is below 10, so the player starts at stage 6. With no saved stages, lastStage
        // stays 0 and stage 10 is used. A lastStage at or above startStage also keeps startStage.
        int lastStage = 0;
        Info.stageInfos.FindAll(s => s.worldNum == world).ForEach(s => lastStage = Mathf.Max(lastStage, s.stageNum));
        UpdateCurrentStage(world, lastStage > 0 && lastStage < startStage ? lastStage : startStage);
        GoWorld();
    }

    /// <summary>
    /// Plays the video full screen; once it has been watched the game goes on to the world.
    /// </summary>
    public static void ShowVideo(VideoClipType clipType) {
        // The file name is the enum value plus ".mp4". CancelOnInput lets a tap end the movie.
        Handheld.PlayFullScreenMovie(clipType + ".mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
        // Only the opening sets its watched flag. Any clip still saves and moves on to the current
        // world.
        if (clipType == VideoClipType.opening)
            Info.openingWatched = true;
        Save();
        GoWorld();
    }
    #endregion
}
