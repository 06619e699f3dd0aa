using System;

/// <summary>
/// The saved record of one stage: where it is, how it looks on the map and how it was played.
/// </summary>
[Serializable]
public class StageInfo {
    public string stageName;
    public int worldNum;
    public int stageNum;
    public int stageTheme;
    public bool unlocked;
    public bool cleared;
    public bool boss;
    public bool final;
    public bool suggestReview;
    public bool showAd;
    public bool portalDirty;
    // Last run's score and the best one (0..GameMngr.stageFullScore).
    public int score;
    public int scoreMax;
    public bool cottoncandy_red;
    public bool cottoncandy_blue;
    public bool cottoncandy_purple;
    public bool cottoncandyCompleted;
    public int clearTimes;
    public int clearTimesBeforeAllCottoncandy;
    public int playtimes;
}
