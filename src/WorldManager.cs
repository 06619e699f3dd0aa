using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The world map's manager: the stage infos and boxes of the world, the current stage, the map
/// floors and the world triggers. It is kept into a stage of its world and takes the scene's
/// references again when the world loads back. It takes the map taps: a tap on an unlocked box
/// or an active world change trigger walks the player there, a tap on the current box that the
/// player stands on enters its stage.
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
    // Set when the world loads back after a cleared stage, until the current box starts its clear.
    bool clearPending;

    public bool IsDirty { get; set; }
    public bool IsStageDirty { get; set; }
    public bool LiftScore { get; set; }

    void Awake() {
        if (instance && instance != this) {
            // The world loaded back: the kept manager takes this scene's references.
            instance.screenMinMax = screenMinMax;
            instance.cameraFollow = cameraFollow;
            instance.worldTriggers = worldTriggers;
            instance.stageBoxs.Clear();
            instance.clearPending = instance.IsStageDirty;
            enabled = false;
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update() {
        if (!MapPlayer || MapPlayer.LockUserInputMove || Time.time < touchLockEnd)
            return;
        bool touched = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
        if (!touched && !Input.GetMouseButtonDown(0) || EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId))
            return;
        Vector3 point = Camera.main.ScreenToWorldPoint(touched ? (Vector3)Input.GetTouch(0).position : Input.mousePosition);
        StageBox box = stageBoxs.Find(b => b.GetStageInfo.unlocked && Tapped(b.StageBoxColBounds, point));
        if (box != null && box == curStage && box.playerEntered) {
            // Back from the stage the player is put on its box.
            IsDirty = true;
            IsStageDirty = false;
            LiftScore = false;
            box.GoEnterStage();
            return;
        }
        Vector3 target;
        if (box != null) {
            // Walking reaches a box on the player's floor; one on another floor is reached through
            // the portals on the way, which make it the current stage.
            if (GetMapFloor(box.transform.position.y) == MapPlayer.PlayerFloor)
                SetCurStage(box);
            target = box.transform.position;
        }
        else {
            // An active world change trigger: the player walks on past its middle, onto it.
            WorldChangeTrigger trigger = worldTriggers.Find(t => t.IsActive && Tapped(t.GetComponent<Collider2D>().bounds, point));
            if (trigger == null)
                return;
            target = trigger.transform.position + Vector3.right * trigger.addWorldNum;
        }
        // The camera follows the player again after a swipe.
        cameraFollow.TraceOn = true;
        MapPlayer.GoMoveTo(target);
    }

    static bool Tapped(Bounds bounds, Vector3 point) {
        return bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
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
        if (clearPending) {
            clearPending = false;
            if (stageBox.GetStageInfo.cleared)
                StartCoroutine(PlayClear(stageBox));
        }
    }

    // The box's clear unlocks what follows it; the progress is saved once it has played.
    IEnumerator PlayClear(StageBox stageBox) {
        yield return stageBox.StartCoroutine(stageBox.ClearStage());
        GameMngr.Save();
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
