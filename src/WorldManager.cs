using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map's manager: the stage infos and boxes of the world, the current stage, the map
/// floors and the world triggers. It is kept into a stage of its world.
/// </summary>
public class WorldManager : MonoBehaviourExtend {
    public static WorldManager instance = null;

    public ScreenMinMax screenMinMax;
    public CameraFollowInMap cameraFollow;
    public List<WorldChangeTrigger> worldTriggers = new List<WorldChangeTrigger>();
    // Seconds the map ignores taps after coming back from a stage.
    public float touchLockTime = 0.5f;

    [HideInInspector]
    public List<StageBox> stageBoxs = new List<StageBox>();
    [HideInInspector]
    public StageBox curStage;
    [HideInInspector]
    public int playerStage;

    // Raised when the map floors other than the player's are to be passed through, and when they
    // are solid again.
    public System.Action SetGroundIgnored = delegate { };
    public System.Action SetGroundActive = delegate { };

    // Time.time until which the map ignores taps.
    float touchLockEnd;

    public bool IsDirty { get; set; }
    public bool IsStageDirty { get; set; }
    public bool LiftScore { get; set; }

    void Awake() {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public StageInfo GetStageInfo(string stageName) {
        return GameMngr.StageInfos.Find(s => s.stageName == stageName);
    }

    public StageInfo GetStageInfo(int stageNum) {
        return GameMngr.StageInfos.Find(s => s.worldNum == GameMngr.CurWorld && s.stageNum == stageNum);
    }

    public void AddStageInfo(StageInfo stageInfo) {
        GameMngr.StageInfos.Add(stageInfo);
        GameMngr.Save();
    }

    public StageBox GetStageBox(int stageNum) {
        return stageBoxs.Find(box => box.StageNum == stageNum);
    }

    /// <summary>
    /// With placePlayer the map player is put on the box at once.
    /// </summary>
    public void SetCurStage(StageBox stageBox, bool placePlayer = false) {
        curStage = stageBox;
        playerStage = stageBox.StageNum;
        GameMngr.UpdateCurrentStage(GameMngr.CurWorld, playerStage);
        if (placePlayer)
            MapPlayer.SetPosition(stageBox.transform.position, true);
    }

    /// <summary>
    /// -1 underground, 0 ground, 1 sky, from the bands of screenMinMax.
    /// </summary>
    public int GetMapFloor(float y) {
        if (screenMinMax.underground && y < screenMinMax.groundMin.position.y)
            return -1;
        if (screenMinMax.sky && y > screenMinMax.groundMax.position.y)
            return 1;
        return 0;
    }

    public void SetNextWorldTriggerActive(bool active) {
        worldTriggers.FindAll(t => t.addWorldNum > 0).ForEach(t => t.IsActive = active);
    }

    public void SetPrvWorldTriggerActive(bool active) {
        worldTriggers.FindAll(t => t.addWorldNum < 0).ForEach(t => t.IsActive = active);
    }

    public void SetTouchLockTimer() {
        touchLockEnd = Time.time + touchLockTime;
    }
}
