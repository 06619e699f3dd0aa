/*
 * Shows the path out of a boss stage toward the next world and lets a coroutine open that path.
 * Start reads whether world CurWorld + 1 is unlocked. If it is, Start shows the path already
 * built; if not, it keeps it hidden. UnlockNextWorld marks that world unlocked, plays the OpenWay
 * animation, waits for StageWay.wayBuilt and then shows the extension piece. On the final stage,
 * ClosingWatched decides whether the witch house or the to-be-continued marker appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossStage : MonoBehaviourExtend {
    int nextWorldNum;

    public Transform wayEndWorld;
    public Transform wayEndWorld_extend;
    public Transform witchHouse;
    public Transform tobeContinue;

    bool nextWorldIsOpen;

    StageBox stageBox;
    Animator anim_way;
    SpriteRenderer sprd_way2;

    void Start() {
        stageBox = GetComponent<StageBox>();
        anim_way = wayEndWorld.GetComponent<Animator>();
        sprd_way2 = wayEndWorld_extend.GetComponent<SpriteRenderer>();

        // Fixed at Start, so later changes to CurWorld are not seen by UnlockNextWorld.
        nextWorldNum = GameMngr.CurWorld + 1;
        nextWorldIsOpen = GameMngr.GetWorldUnlocked(nextWorldNum);
        Sprite[] endSprites = Sprites["stageWay_" + stageBox.StageThemeStr] as Sprite[];
        sprd_way2.sprite = endSprites[0];

        // Both pieces start hidden, and only SetWaySprite or UnlockNextWorld turns them on.
        wayEndWorld.gameObject.SetActive(false);
        wayEndWorld_extend.gameObject.SetActive(false);

        if(nextWorldIsOpen) {
            SetWaySprite();
        }

        if(stageBox.final) {
            if(witchHouse) {
                witchHouse.gameObject.SetActive(!GameMngr.ClosingWatched);
            }

            if(tobeContinue) {
                tobeContinue.gameObject.SetActive(GameMngr.ClosingWatched);
            }
        }
    }

    public IEnumerator UnlockNextWorld() {
        // The unlock is saved before the animation runs, so a second call does nothing.
        if(!GameMngr.GetWorldUnlocked(nextWorldNum)) {
            GameMngr.SetWorldUnlocked(nextWorldNum, true);

            wayEndWorld.gameObject.SetActive(true);
            anim_way.SetInteger("Theme", (int)stageBox.stageTheme);
            // The result runs from 1 to stageWayTypes; with stageWayTypes 3 and stage 7, Way is 2.
            anim_way.SetInteger("Way", (stageBox.StageNum % stageWayTypes) + 1);
            anim_way.SetTrigger("OpenWay");

            StageWay stageWay = wayEndWorld.GetComponent<StageWay>();
            yield return new WaitUntil(() => stageWay.wayBuilt);

            yield return new WaitForSeconds(0.3f);
            wayEndWorld_extend.gameObject.SetActive(true);
        }
    }

    void SetWaySprite() {
        wayEndWorld.gameObject.SetActive(true);

        // Uses the same 1-based index as UnlockNextWorld but jumps straight to the built state.
        int wayIndex = (stageBox.GetStageInfo.stageNum % stageWayTypes) + 1;
        anim_way.SetBool("Built", true);
        anim_way.SetBool("FirstStage", false);
        anim_way.SetInteger("Theme", (int)stageBox.stageTheme);
        anim_way.SetInteger("Way", wayIndex);
        wayEndWorld_extend.gameObject.SetActive(true);
    }
}
