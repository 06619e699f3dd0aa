/*
 * Drives one stage marker on the world map. Start fetches or creates the stage's StageInfo through
 * WorldMngr, copies the inspector flags into it, and registers the box in WorldMngr.stageBoxs. It
 * then shows or hides the box, circle, path, score and candy pieces according to the unlock and
 * clear state. Each frame, Update tracks whether the map player stands on the circle, bounces the
 * box when the player hits it from below, and swaps the box layer while the player is on a jump
 * trigger. ClearStage plays the post-clear sequence and chains UnlockNextStage into the next box's
 * UnLockStage, or into the next world after a boss box.
 */
using System.Collections;
using UnityEngine;

public class StageBox : MonoBehaviourExtend
{
    public string stageName;
    public StageTheme stageTheme;

    public bool boss;
    public bool final;
    public bool hideWay;
    /// <summary>
    /// Copied into stageInfo in Start; after a clear, ClearStage opens the review alert when this
    /// is set and the game is not yet rated.
    /// </summary>
    public bool suggestReview;
    [HideInInspector]
    public bool showAd;

    public Transform way;
    public Transform stageBox;
    public Transform stageCircle;

    public Transform worldNumObj;
    public Transform stageNumObj;

    public Transform candyShade;
    public Transform candyRed;
    public Transform candyBlue;
    public Transform candyPurple;

    public Transform score;

    /// <summary>
    /// When set and portal has a StagePortal, UnlockNextStage waits for that portal's Start and
    /// opens it before unlocking the next box.
    /// </summary>
    public bool openPortalAfterClear;
    public Transform portal;

    [SerializeField]
    StageInfo stageInfo;
    public string StageThemeStr { get { return stageTheme.ToString(); } }
    public int WorldNum { get { return stageInfo.worldNum; } }
    public int StageNum { get { return stageInfo.stageNum; } }
    public StageInfo GetStageInfo { get { return stageInfo; } }
    /// <summary>
    /// Writes through to stageInfo; StagePortal reads it to decide whether a hidden portal, its
    /// jump trigger and its fake stage are shown.
    /// </summary>
    public bool IsPortalDirty { get { return stageInfo.portalDirty; } set { stageInfo.portalDirty = value; } }

    /// <summary>
    /// Length of the downward ray from the box bottom that detects the player's head during a jump.
    /// </summary>
    float rayLenght = 0.5f;
    /// <summary>
    /// Both are captured in Start; the target is the original local position raised by 0.4.
    /// </summary>
    Vector3 boxBounceTargetPos, boxBounceOriPos;

    /// <summary>
    /// True when StageNum is 1; such a box is always unlocked, and entering it sets
    /// WorldMngr.IsDirty.
    /// </summary>
    bool firstStage;
    public bool FirstStage { get { return firstStage; } }

    [HideInInspector]
    public bool playerEntered;

    [HideInInspector]
    public bool cottoncandyShadeOn;

    SpriteRenderer sprd_worldNum, sprd_stageNum, sprd_way, sprd_box, sprd_circle, sprd_score;
    Animator anim_way, anim_candyShade;
    BoxCollider2D stageBoxCol, stageCircleCol;
    BossStage stageBoss;
    ScoreBox scoreBox;

    private bool boxBounced;
    public bool IsBoxBounced { get { return boxBounced; } }
    /// <summary>
    /// Bounce phase: true while rising toward boxBounceTargetPos, false while settling back.
    /// </summary>
    bool boxBounceUp;

    /// <summary>
    /// Set by OnValidate and cleared by StageBoxInEditor once it has redrawn the preview.
    /// </summary>
    [HideInInspector]
    public bool valueChanged;

    public Bounds StageBoxColBounds { get { return stageBoxCol.bounds; } }

    public BossStage StageBoss { get { return stageBoss; } }

    /// <summary>
    /// Layer read in Start and restored when the player leaves a jump trigger.
    /// </summary>
    int boxLayerOri;

    /// <summary>
    /// The unlock check in Update runs on the first frame only, after Start has set stageInfo.
    /// </summary>
    bool firstUpdate;

    public Sprite BoxSprite
    {
        set
        {
            stageBox.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    public Sprite CircleSprite
    {
        set
        {
            stageCircle.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    public Sprite WaySprite
    {
        set
        {
            way.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    public Sprite WorldNumSprite
    {
        set
        {
            worldNumObj.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    public Sprite StageNumSprite
    {
        set
        {
            stageNumObj.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    public Sprite ScoreBoxSprite
    {
        set
        {
            score.GetComponent<SpriteRenderer>().sprite = value;
        }
    }

    private void Start()
    {
        firstUpdate = true;

        // These two objects are optional; SetStageBoxName, which uses their renderers, is called
        // only for non-boss boxes.
        if (worldNumObj)
        {
            sprd_worldNum = worldNumObj.GetComponent<SpriteRenderer>();
        }
        if (stageNumObj)
        {
            sprd_stageNum = stageNumObj.GetComponent<SpriteRenderer>();
        }
        sprd_way = way.GetComponent<SpriteRenderer>();
        sprd_box = stageBox.GetComponent<SpriteRenderer>();
        sprd_circle = stageCircle.GetComponent<SpriteRenderer>();
        sprd_score = score.GetComponent<SpriteRenderer>();
        scoreBox = score.GetComponent<ScoreBox>();
        anim_way = way.GetComponent<Animator>();
        anim_candyShade = candyShade.GetComponent<Animator>();
        boxLayerOri = stageBox.gameObject.layer;

        stageBoxCol = stageBox.GetComponent<BoxCollider2D>();
        stageCircleCol = stageCircle.GetComponent<BoxCollider2D>();

        if (boss)
        {
            stageBoss = GetComponent<BossStage>();
        }

        // Example: a box at local y 1.0 bounces up to 1.4 and then back to 1.0.
        boxBounceTargetPos = new Vector3(stageBox.localPosition.x, stageBox.localPosition.y + 0.4f, stageBox.localPosition.z);
        boxBounceOriPos = stageBox.localPosition;

        // If WorldMngr has no record, a new one is built from the world and stage numbers parsed
        // out of stageName and registered.
        stageInfo = WorldMngr.GetStageInfo(stageName);

        if (stageInfo == null)
        {
            stageInfo = new StageInfo { stageName = stageName, worldNum = stageName.GetWorldNum(), stageNum = stageName.GetStageNum() };
            WorldMngr.AddStageInfo(stageInfo);
        }

        // Stored as an int because it feeds the animator's integer parameter "Theme".
        stageInfo.stageTheme = (int)stageTheme;

        if (stageInfo != null)
        {
            firstStage = StageNum == 1;
            // Stage 1 is forced unlocked; other stages keep their saved value.
            stageInfo.unlocked = firstStage || stageInfo.unlocked;
            stageInfo.boss = boss;
            stageInfo.final = final;
            stageInfo.suggestReview = suggestReview;
            stageInfo.showAd = showAd;

            if (stageInfo.scoreMax < stageInfo.score)
                stageInfo.scoreMax = stageInfo.score;

            WorldMngr.stageBoxs.Add(this);

            // For the current stage, a dirty world calls SetCurStage with true and leaves the
            // player where it is; otherwise the player is also moved onto this box.
            if (stageInfo.worldNum == GameMngr.CurWorld && stageInfo.stageNum == GameMngr.CurStage)
            {
                if (WorldMngr.IsDirty)
                {
                    WorldMngr.SetCurStage(this, true);
                }
                else
                {
                    WorldMngr.SetCurStage(this);
                    MapPlayer.GoMoveTo(transform.position, true);
                }

                // The shade shows at load when the stage is cleared and not dirty, or when all
                // cotton candy is completed and clearTimesBeforeAllCottoncandy differs from
                // clearTimes; otherwise ClearStage may pop it later.
                var clearedCondition = !WorldMngr.IsStageDirty && stageInfo.cleared;
                var cottoncandyCondition = stageInfo.cottoncandyCompleted && stageInfo.clearTimesBeforeAllCottoncandy != stageInfo.clearTimes;

                cottoncandyShadeOn = clearedCondition || cottoncandyCondition;
                // The condition reduces to cleared and (not stage-dirty or not LiftScore); when a
                // dirty stage is lifting its score, the box stays hidden here and ClearStage shows
                // it.
                if ((!WorldMngr.IsStageDirty || (WorldMngr.IsStageDirty && !WorldMngr.LiftScore)) && stageInfo.cleared)
                    scoreBox.ShowScore(false);
                else scoreBox.gameObject.SetActive(false);
            }
            else
            {
                // Boxes that are not the current stage show shade and score only from the cleared
                // flag.
                cottoncandyShadeOn = stageInfo.cleared;
                if (stageInfo.cleared)
                {
                    scoreBox.ShowScore(false);
                }
                else
                {
                    scoreBox.gameObject.SetActive(false);
                }
            }

            if (stageInfo.unlocked && !stageInfo.cleared)
                candyShade.GetComponent<SpriteRenderer>().sprite = null;

            candyShade.gameObject.SetActive(cottoncandyShadeOn);
            // Each candy appears only if it was collected and the shade is on.
            candyRed.gameObject.SetActive(stageInfo.cottoncandy_red && cottoncandyShadeOn);
            candyBlue.gameObject.SetActive(stageInfo.cottoncandy_blue && cottoncandyShadeOn);
            candyPurple.gameObject.SetActive(stageInfo.cottoncandy_purple && cottoncandyShadeOn);

            if (this.boss == false)
            {
                SetStageBoxName();
            }
            else
            {
                // A boss box has no number sprites; instead it enables the next-world trigger once
                // cleared.
                WorldMngr.SetNextWorldTriggerActive(stageInfo.cleared);
            }

            way.gameObject.SetActive(stageInfo.unlocked && !hideWay);
            stageBox.gameObject.SetActive(stageInfo.unlocked);
            stageCircle.gameObject.SetActive(stageInfo.unlocked);
            // A locked box deactivates its whole GameObject, so its Update stops until UnLockStage
            // reactivates it.
            gameObject.SetActive(stageInfo.unlocked);

            if (stageInfo.unlocked)
            {
                SetStageSprite();
            }
            else
                sprd_way.sprite = null;
        }
    }

    private void Update()
    {
        if (firstUpdate)
        {
            // Skipped while ClearStage runs, because ClearStage calls UnlockNextStage itself.
            if (!inClearStage)
            {
                // Only the stage number is compared with GameMngr.CurStage; the world is not
                // checked here.
                if (stageInfo.stageNum == GameMngr.CurStage)
                {
                    StageBox nextStageBox = WorldMngr.GetStageBox(stageInfo.stageNum + 1);

                    if (nextStageBox != null && stageInfo.cleared)
                    {
                        // Both halves test the same thing, so the unlock starts whenever the next
                        // box is still locked.
                        if ((!boss && !nextStageBox.stageInfo.unlocked) || (boss && !nextStageBox.stageInfo.unlocked))
                        {
                            StartCoroutine(UnlockNextStage());
                        }
                    }
                }
            }
            firstUpdate = false;
        }

        if (firstStage && playerEntered)
        {
            if (!WorldMngr.IsDirty)
            {
                // IsDirty is set once on entering the first stage, and the previous-world trigger
                // is enabled with it.
                WorldMngr.IsDirty = true;
                WorldMngr.SetPrvWorldTriggerActive(WorldMngr.IsDirty);
            }
        }

        // While the player stands on this circle and is airborne, a ray cast down from just inside
        // the box bottom checks for the player's head; a hit starts a bounce unless one is
        // running.
        if (playerEntered && !MapPlayer.IsCollisionBelow)
        {
            Vector2 rayPos = new Vector2(stageBoxCol.bounds.center.x, stageBoxCol.bounds.min.y + skinWidth);
            RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.down, rayLenght, GameMngr.PlayerLayer);
            Debug.DrawRay(rayPos, Vector2.down * rayLenght, Color.blue);
            if (hit && !boxBounced)
            {
                boxBounced = true;
                boxBounceUp = true;
            }
        }

        if (boxBounced)
        {
            if (boxBounceUp)
            {
                // SmoothStep with t = 15 * deltaTime; at 60 fps t is 0.25, which eases to about
                // 0.156, so each frame covers about 16% of the remaining gap.
                var movNextPosY = Mathf.SmoothStep(stageBox.localPosition.y, boxBounceTargetPos.y, 15 * Time.deltaTime);
                stageBox.localPosition = new Vector3(stageBox.localPosition.x, movNextPosY, stageBox.localPosition.z);
                // Rising ends once the gap to the target is 0.02 or less.
                boxBounceUp = boxBounceTargetPos.y - stageBox.localPosition.y > 0.02f;
            }
            else
            {
                var movNextPosY = Mathf.SmoothStep(stageBox.localPosition.y, boxBounceOriPos.y, 15 * Time.deltaTime);
                stageBox.localPosition = new Vector3(stageBox.localPosition.x, movNextPosY, stageBox.localPosition.z);

                // Within 0.02 of the original height, the box snaps exactly back and the bounce
                // ends.
                if (stageBox.localPosition.y - boxBounceOriPos.y < 0.02f)
                {
                    stageBox.localPosition = boxBounceOriPos;
                    boxBounced = false;
                }
            }
        }

        // Only the box whose number matches WorldMngr.playerStage updates playerEntered, and only
        // while the player is grounded; the overlap box is 70% of the circle collider, so the
        // player must be well inside it.
        if (WorldMngr.playerStage == StageNum && MapPlayer.IsCollisionBelow)
        {
            Collider2D col = Physics2D.OverlapBox(stageCircleCol.transform.position, stageCircleCol.bounds.size * 0.7f, 0.0f, GameMngr.PlayerLayer);
            playerEntered = col ? true : false;
        }

        // The box moves to the ignore-raycast layer while the player is on a jump trigger; the
        // paired checks change the layer only on transitions.
        if (MapPlayer.isOnJumpTrigger && stageBox.gameObject.layer == boxLayerOri)
        {
            stageBox.gameObject.layer = GameMngr.IgnoreRaycastLayer;
        }
        else if (stageBox.gameObject.layer != boxLayerOri && !MapPlayer.isOnJumpTrigger)
        {
            stageBox.gameObject.layer = boxLayerOri;
        }
    }

    void SetStageBoxName()
    {
        // Example: world 2, stage 3 uses the keys "stageNumber_left_2" and "stageNumber_right_3".
        sprd_worldNum.sprite = Sprites["stageNumber_left_" + stageInfo.worldNum.ToString()] as Sprite;
        sprd_stageNum.sprite = Sprites["stageNumber_right_" + stageInfo.stageNum.ToString()] as Sprite;
    }

    void SetStageSprite()
    {
        string bossStageStr = stageInfo.boss ? "stagebox_boss_" : "stagebox_";

        sprd_box.sprite = Sprites[bossStageStr + StageThemeStr] as Sprite;
        // The score box always uses the plain "stagebox_" key, even on a boss box.
        sprd_score.sprite = Sprites["stagebox_" + StageThemeStr] as Sprite;
        sprd_circle.sprite = Sprites["stagecircle_" + StageThemeStr] as Sprite;

        if (!hideWay)
        {
            // Cycles from 1 to stageWayTypes; if stageWayTypes were 3, stage 4 would get (4 % 3) +
            // 1 = 2.
            int wayType = (stageInfo.stageNum % stageWayTypes) + 1;

            anim_way.SetBool("Built", stageInfo.unlocked);
            anim_way.SetBool("FirstStage", firstStage);
            anim_way.SetInteger("Theme", stageInfo.stageTheme);
            anim_way.SetInteger("Way", wayType);
        }
    }

    public void GoEnterStage()
    {
        // Entry needs the player on the circle and at least one life; with no lives, the life
        // alert opens instead.
        if (playerEntered && GameMngr.PlayerLife > 0)
        {
            SoundMngr.PlaySingle(Sounds.stage_in, 1f);
            GameMngr.UpdateCurrentStage(WorldNum, StageNum);
            // The list is emptied before the scene fade; boxes add themselves again in Start.
            WorldMngr.stageBoxs.Clear();
            // Revival info from a different stage is reset to an empty entry.
            if (GameMngr.GetRevivalInfo.stageName != GameMngr.CurStageName)
                GameMngr.SetRevivalInfo(string.Empty, Vector2.zero, new bool[3]);
            Fader.FadeTo(stageName);
        }
        else if (GameMngr.PlayerLife <= 0)
        {
            Debug.Log("playerLife : " + GameMngr.PlayerLife);
            UserMenu.SetActiveLifeAlert(true);
        }
    }

    bool inClearStage;
    public IEnumerator ClearStage()
    {
        inClearStage = true;
        // Waits until the player is back on the world map, the fade has finished and Start has set
        // stageInfo.
        yield return new WaitUntil(() => GameMngr.playerIn == WhereIsPlayer.world);
        yield return new WaitWhile(() => Fader.IsFading);
        yield return new WaitWhile(() => stageInfo == null);

        MapPlayer.LockUserInputMove = true;
        // Forces a jump and waits for the head hit on the box, which also triggers the box bounce
        // in Update.
        MapPlayer.goJump = true;
        yield return new WaitUntil(() => MapPlayer.IsCollisionAbove);
        SoundMngr.PlaySingle(Sounds.stone_nonbroken, 1f);

        if (WorldMngr.LiftScore)
        {
            scoreBox.ShowScore(WorldMngr.LiftScore);
        }

        // The shade pops when the stage is cleared and either the candy set is incomplete or it
        // was completed on this very clear.
        if ((stageInfo.cleared && !stageInfo.cottoncandyCompleted)
           || (stageInfo.cleared && stageInfo.clearTimesBeforeAllCottoncandy == stageInfo.clearTimes))
        {
            candyShade.gameObject.SetActive(true);
            anim_candyShade.SetTrigger("PopShade");
        }

        yield return StartCoroutine(ShowCottonCandy());
        yield return StartCoroutine(UnlockNextStage());
        // If the review alert opens, input stays locked here; otherwise it is released.
        if (stageInfo.suggestReview && !GameMngr.Rated)
            UserMenu.SetActiveReviewAlert(true);
        if (!stageInfo.suggestReview || GameMngr.Rated)
            MapPlayer.LockUserInputMove = false;
        inClearStage = false;
    }

    IEnumerator ShowCottonCandy()
    {
        float popupInterval = 0.3f;
        // Waits until cottoncandyShadeOn is true, then reveals the collected candies 0.3 seconds
        // apart.
        yield return new WaitUntil(() => cottoncandyShadeOn);

        candyRed.gameObject.SetActive(stageInfo.cottoncandy_red);
        yield return new WaitForSeconds(popupInterval);
        candyBlue.gameObject.SetActive(stageInfo.cottoncandy_blue);
        yield return new WaitForSeconds(popupInterval);
        candyPurple.gameObject.SetActive(stageInfo.cottoncandy_purple);
        yield return null;
    }

    private IEnumerator UnlockNextStage()
    {
        if (stageInfo.cleared)
        {
            // The next box is looked up by stage number plus one.
            var nextStageBox = WorldMngr.GetStageBox(stageInfo.stageNum + 1);
            if (nextStageBox != null)
            {
                var firstOpen = !nextStageBox.GetStageInfo.unlocked;
                if (firstOpen)
                {
                    if (openPortalAfterClear && portal)
                    {
                        if (portal.HasComponent<StagePortal>())
                        {
                            StagePortal stagePortal = portal.GetComponent<StagePortal>();
                            yield return new WaitUntil(() => stagePortal.IsStarted);
                            stagePortal.OpenPortal(firstOpen);
                        }
                    }
                    // This runs the next box's UnLockStage on this box's coroutine runner, which
                    // lets it reactivate that inactive box.
                    yield return StartCoroutine(nextStageBox.UnLockStage());
                }
            }
            else
            {
                // With no next box, a boss box starts the next-world unlock without waiting for
                // it.
                if (boss)
                    StartCoroutine(UnLockNextWorld());
            }
        }
    }

    IEnumerator UnLockNextWorld()
    {
        // A final boss opens no further world.
        if (boss && !final)
        {
            yield return StartCoroutine(stageBoss.UnlockNextWorld());
        }
    }

    IEnumerator UnLockStage()
    {
        stageInfo.unlocked = true;
        gameObject.SetActive(true);
        if (!hideWay)
        {
            way.gameObject.SetActive(true);
            anim_way.SetInteger("Theme", stageInfo.stageTheme);
            anim_way.SetInteger("Way", stageInfo.stageNum % stageWayTypes + 1);
            anim_way.SetTrigger("OpenWay");
            StageWay stageWay = way.GetComponent<StageWay>();

            // The box and circle appear only after the path animation has set StageWay.wayBuilt.
            yield return new WaitUntil(() => stageWay.wayBuilt);
        }
        SetStageSprite();
        stageBox.gameObject.SetActive(true);
        stageCircle.gameObject.SetActive(true);
    }

    private void OnValidate()
    {
        valueChanged = true;
    }
}
