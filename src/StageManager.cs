using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One per stage scene: the stage's info and theme, the freeze flags, the time limit, the
/// checkpoint, and the stage's clear, failure and end.
/// </summary>
public class StageManager : MonoBehaviourExtend {
    public static StageManager instance = null;

    public CameraFollow stageCamera;
    // Seconds the player has to reach the end.
    public float timeLimit = 300f;

    // The ending score is made of these points; with the defaults they add up to 100.
    public int cottencandyPoint = 21;
    public int speedPoint = 40;
    public int stoneTouchPoint = 39;
    public float speedExcellentX = 10f;
    [HideInInspector]
    public bool liftScore;

    public event System.Action ResetControllPadPos = delegate { };

    string stageName;
    StageInfo stageInfo;
    bool stageInfoLoaded;
    bool stageEnd;
    float playTime;
    Vector3 revivalPos;
    bool[] revivalCottoncandy = new bool[3];

    public bool Freezing { get; set; }
    public bool FreezingPlayer { get { return Freezing || !GameMngr.IsPlaying; } }
    public bool FreezingOthers { get { return Freezing || !GameMngr.IsPlaying; } }

    public CameraFollow StageCamera { get { return stageCamera; } }
    public bool IsStageInfoLoaded { get { return stageInfoLoaded; } }
    public bool IsStageEnd { get { return stageEnd; } }
    public StageTheme Theme { get { return (StageTheme)stageInfo.stageTheme; } }
    public int MaxScore { get { return stageInfo.scoreMax; } }
    public int Playtimes { get { return stageInfo.playtimes; } }
    public int RemainingTime { get { return Mathf.Max(0, Mathf.CeilToInt(timeLimit - playTime)); } }
    public bool TimeOut { get { return RemainingTime <= 0; } }
    public bool[] RevivalCottoncandy { get { return revivalCottoncandy; } }

    /// <summary>
    /// The checkpoint; zero when there is none. It is saved with the candies held when it is set.
    /// </summary>
    public Vector3 RevivalPos {
        get { return revivalPos; }
        set {
            revivalPos = value;
            revivalCottoncandy = (bool[])Player.Cottoncandy.Clone();
            GameMngr.SetRevivalInfo(stageName, revivalPos, revivalCottoncandy);
        }
    }

    void Awake() {
        instance = this;
        stageName = SceneManager.GetActiveScene().name;
        // A stage started without its world still finds its saved record.
        stageInfo = GameMngr.StageInfos.Find(s => s.stageName == stageName);
        if (stageInfo == null) {
            stageInfo = new StageInfo() { stageName = stageName, worldNum = stageName.GetWorldNum(), stageNum = stageName.GetStageNum(), stageTheme = (int)StageTheme.mountain };
            GameMngr.StageInfos.Add(stageInfo);
        }
        SaveInfo.RevivalInfo revival = GameMngr.GetRevivalInfo;
        if (revival.stageName == stageName) {
            revivalPos = new Vector3(revival.posX, revival.posY, 0f);
            revivalCottoncandy = revival.cottoncandy;
        }
        stageInfoLoaded = true;
    }

    void Update() {
        if (FreezingOthers || stageEnd)
            return;
        playTime += Time.deltaTime;
        if (TimeOut && Player.State == PlayerState.active)
            Player.Dead();
    }

    public StageTheme GetCurTheme() {
        return Theme;
    }

    /// <summary>
    /// A coroutine waits here at least one frame, and then while its group is frozen.
    /// </summary>
    public IEnumerator _sync(string group) {
        do {
            yield return null;
        } while (group == "player" ? FreezingPlayer : FreezingOthers);
    }

    public void ResetControllPad() {
        ResetControllPadPos();
    }

    /// <summary>
    /// Records the clear, the score and the candies, and carries the player's form to the map.
    /// </summary>
    public void ClearStage() {
        stageEnd = true;
        stageInfo.cleared = true;
        stageInfo.clearTimes++;
        stageInfo.score = Player.Score;
        if (liftScore)
            stageInfo.scoreMax = Player.Score;
        stageInfo.cottoncandy_red |= Player.Cottoncandy[0];
        stageInfo.cottoncandy_blue |= Player.Cottoncandy[1];
        stageInfo.cottoncandy_purple |= Player.Cottoncandy[2];
        if (!stageInfo.cottoncandyCompleted && stageInfo.cottoncandy_red && stageInfo.cottoncandy_blue && stageInfo.cottoncandy_purple) {
            stageInfo.cottoncandyCompleted = true;
            stageInfo.clearTimesBeforeAllCottoncandy = stageInfo.clearTimes;
        }
        if (WorldMngr) {
            WorldMngr.IsStageDirty = true;
            WorldMngr.LiftScore = liftScore;
        }
        GameMngr.CurPlayerCharacter = (int)Player.CharacterState;
        GameMngr.SetRevivalInfo(string.Empty, Vector2.zero, new bool[3]);
    }

    /// <summary>
    /// A life is spent; the stage starts again while lives are left, else the player goes back
    /// to the map.
    /// </summary>
    public void FailStage() {
        stageEnd = true;
        stageInfo.playtimes++;
        GameMngr.AddLife(-1);
        GameMngr.CurPlayerCharacter = (int)PlayerCharacterState.mini;
        Fader.FadeTo(GameMngr.PlayerLife > 0 ? stageName : "world" + GameMngr.CurWorld);
    }

    public void StageEnd() {
        stageInfo.playtimes++;
        GameMngr.Save();
        Fader.FadeTo("world" + GameMngr.CurWorld);
    }
}
