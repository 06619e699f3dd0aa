/*
 * Stands in for a stage marker on the map: a way, a box, a circle, and world and stage number
 * sprites. World and stage numbers come from stageName. SetActive(true) starts a coroutine that
 * waits until Start has cached the renderers. That coroutine then either plays the unlock
 * sequence, where the way animates open and the box and circle follow after StageWay.wayBuilt, or
 * shows every piece already built. OnValidate raises valueChanged so an editor helper can refresh
 * the sprites.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FakeStageBox : MonoBehaviourExtend {
    public string stageName;
    public StageTheme stageTheme;
    [HideInInspector]
    public int worldNum;
    [HideInInspector]
    public int stageNum;

    public Transform way;
    public Transform stageBox;
    public Transform stageCircle;

    public Transform worldNumObj;
    public Transform stageNumObj;

    public string StageThemeStr {
        get { return stageTheme.ToString(); }
    }

    public Sprite BoxSprite {
        set { stageBox.GetComponent<SpriteRenderer>().sprite = value; }
    }

    public Sprite CircleSprite {
        set { stageCircle.GetComponent<SpriteRenderer>().sprite = value; }
    }

    public Sprite WaySprite {
        set { way.GetComponent<SpriteRenderer>().sprite = value; }
    }

    public Sprite WorldNumSprite {
        set { worldNumObj.GetComponent<SpriteRenderer>().sprite = value; }
    }

    public Sprite StageNumSprite {
        set { stageNumObj.GetComponent<SpriteRenderer>().sprite = value; }
    }

    SpriteRenderer sprd_worldNum;
    SpriteRenderer sprd_stageNum;
    SpriteRenderer sprd_box;
    SpriteRenderer sprd_circle;
    SpriteRenderer sprd_way;
    Animator anim_way;

    [HideInInspector]
    public bool valueChanged;

    bool isStarted;
    bool stageActive;

    void Start() {
        sprd_worldNum = worldNumObj.GetComponent<SpriteRenderer>();
        sprd_stageNum = stageNumObj.GetComponent<SpriteRenderer>();
        sprd_box = stageBox.GetComponent<SpriteRenderer>();
        sprd_circle = stageCircle.GetComponent<SpriteRenderer>();
        sprd_way = way.GetComponent<SpriteRenderer>();
        anim_way = way.GetComponent<Animator>();

        worldNum = stageName.GetWorldNum();
        stageNum = stageName.GetStageNum();

        way.gameObject.SetActive(false);
        stageBox.gameObject.SetActive(false);
        stageCircle.gameObject.SetActive(false);

        // stageActive defaults to false. If SetActive(true) ran before Start, this keeps the
        // object visible; otherwise it hides it.
        gameObject.SetActive(stageActive);

        sprd_way.sprite = null;

        isStarted = true;
    }

    /// <summary>
    /// The coroutine starts only when active, since an inactive object cannot run coroutines.
    /// </summary>
    public void SetActive(bool active, bool firstOpen = false) {
        stageActive = active;
        gameObject.SetActive(active);
        if(active) {
            StartCoroutine(ActiveFakeStage(firstOpen));
        }
    }

    IEnumerator ActiveFakeStage(bool firstOpen) {
        // Needed because SetStageBoxName uses renderers that Start assigns.
        yield return new WaitUntil(() => isStarted);

        SetStageBoxName();
        // firstOpen plays the opening animation; otherwise all parts appear at once in the built
        // state.
        if(firstOpen) {
            StartCoroutine(UnLockStage());
        } else {
            gameObject.SetActive(true);
            way.gameObject.SetActive(true);
            stageBox.gameObject.SetActive(true);
            stageCircle.gameObject.SetActive(true);
            SetStageSprite();
        }
    }

    public void SetStageBoxName() {
        sprd_worldNum.sprite = Sprites["stageNumber_left_" + worldNum.ToString()] as Sprite;
        sprd_stageNum.sprite = Sprites["stageNumber_right_" + stageNum.ToString()] as Sprite;
    }

    void SetStageSprite() {
        sprd_box.sprite = Sprites["stagebox_" + StageThemeStr] as Sprite;
        sprd_circle.sprite = Sprites["stagecircle_" + StageThemeStr] as Sprite;
        anim_way.SetBool("Built", true);
        anim_way.SetBool("FirstStage", stageNum == 1);
    }

    public IEnumerator UnLockStage() {
        gameObject.SetActive(true);
        way.gameObject.SetActive(true);
        anim_way.SetInteger("Theme", (int)stageTheme);
        // With stageWayTypes 3, stage 5 gives Way 3 and stage 6 gives Way 1.
        anim_way.SetInteger("Way", (stageNum % stageWayTypes) + 1);
        anim_way.SetBool("FirstStage", stageNum == 1);
        anim_way.SetTrigger("OpenWay");

        StageWay stageWay = way.GetComponent<StageWay>();
        // The box and circle appear only after the way animation reports it is finished.
        yield return new WaitUntil(() => stageWay.wayBuilt);

        SetStageSprite();
        stageBox.gameObject.SetActive(true);
        stageCircle.gameObject.SetActive(true);
    }

    void OnValidate() {
        valueChanged = true;
    }
}
