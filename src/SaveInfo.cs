using System;
using System.Collections.Generic;

/// <summary>
/// What the game keeps between runs; GameMngr loads it at start and saves it through PlayerPrefs as
/// JSON whenever it changes.
/// </summary>
[Serializable]
public class SaveInfo {
    [Serializable]
    public class PadPosition {
        public float dirLeftX, dirLeftY;
        public float dirRightX, dirRightY;
        public float dirUpX, dirUpY;
        public float dirDownX, dirDownY;
        public float runX, runY;
        public float jumpX, jumpY;
        public float shootX, shootY;
    }

    /// <summary>
    /// The checkpoint reached in a stage and the cotton candies held there.
    /// </summary>
    [Serializable]
    public class RevivalInfo {
        public string stageName = string.Empty;
        public float posX, posY;
        public bool[] cottoncandy = new bool[3];
    }

    public bool openingWatched;
    public bool closingWatched;
    public bool rated;
    public int playerLife = 5;
    public int coinCount;
    public int curWorld = 1;
    public int curStage = 1;
    public int curPlayerCharacter;
    public float bgmVolumn = 1f;
    public float efxVolumn = 1f;
    public bool muteBgm;
    public bool muteEfx;
    public bool buttonVibes = true;
    public List<int> worldUnlocked = new List<int> { 1 };
    public List<StageInfo> stageInfos = new List<StageInfo>();
    public RevivalInfo revivalInfo = new RevivalInfo();
    public PadPosition padPosition;
}
