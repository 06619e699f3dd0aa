/*
 * Links a map portal between prvStage and nextStage. Start caches the renderer and trigger, shows
 * a hidden portal's sprite only if prvStage's portal is dirty, sets isStarted, and starts
 * BeforeOpen. BeforeOpen waits for both boxes' stage info, then opens the portal if the next stage
 * is unlocked; with openSyncExit, the exit portal must be open as well. OpenPortal runs both at
 * load and on a first unlock, when firstOpen adds the popups. SetAutoExit activates the linked
 * exit portal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StagePortal : MonoBehaviourExtend
{
    public StagePortalType portalType;
    public StageBox prvStage, nextStage;

    public Transform actionTrigger;
    public JumpTrigger jumpTrigger;

    public bool hiddenPortal;
    public bool openSyncExit, autoExit;

    [Header("option")]
    public Transform portalExit;
    public FakeStageBox fakeStage;

    SpriteRenderer sprd_portal;

    PortalActionTrigger portalTrigger;
    PortalActionTrigger exitPortalTrigger;

    /// <summary>
    /// Set at the end of Start; StageBox.UnlockNextStage and other portals wait on it before using
    /// portalTrigger.
    /// </summary>
    bool isStarted;

    StageInfo prvStageInfo;
    StageInfo nextStageInfo;

    public bool IsOpen
    {
        get
        {
            var nextInfo = WorldMngr.GetStageInfo(nextStage.stageName);
            // False when WorldMngr has no record for the next stage.
            return (nextInfo == null) ? false : nextInfo.unlocked;
        }
    }

    public Vector3 NextStagePos { get { return nextStage.stageCircle.position; } }

    public PortalActionTrigger ExitPortal { get { return exitPortalTrigger; } }

    public bool IsPortalActive { get { return portalTrigger.IsActive; } set { portalTrigger.IsActive = value; } }

    public bool IsStarted { get { return isStarted; } }

    private void Start()
    {
        sprd_portal = actionTrigger.GetComponent<SpriteRenderer>();
        portalTrigger = actionTrigger.GetComponent<PortalActionTrigger>();

        prvStageInfo = WorldMngr.GetStageInfo(prvStage.StageNum);
        nextStageInfo = WorldMngr.GetStageInfo(nextStage.StageNum);

        if (hiddenPortal)
        {
            sprd_portal.enabled = prvStage.IsPortalDirty;
        }

        isStarted = true;
        StartCoroutine(BeforeOpen());
    }

    IEnumerator BeforeOpen()
    {
        yield return new WaitWhile(() => prvStage.GetStageInfo == null || nextStage.GetStageInfo == null);

        if (portalExit)
        {
            // Waits for the exit portal's Start so that its portalTrigger is assigned.
            yield return new WaitUntil(() => portalExit.GetComponent<StagePortal>().IsStarted);

            exitPortalTrigger = portalExit.GetComponent<StagePortal>().portalTrigger;

            if (openSyncExit && exitPortalTrigger)
            {
                if (IsOpen && exitPortalTrigger.IsPortalOpen)
                {
                    OpenPortal();
                }
                else
                {
                    // With openSyncExit set and the two portals not both open, a popup portal is
                    // hidden.
                    if (portalTrigger.popupPortal)
                        portalTrigger.HidePopupPortal();
                }
            }
            else
            {
                if (IsOpen)
                    OpenPortal();
            }

            SetAutoExit();
        } // portalExit가 없는 경우
        else
        {
            if (IsOpen)
                OpenPortal();
        }
    }

    void SetAutoExit()
    {
        if (portalExit && autoExit)
        {
            // The exit activates when the next stage is open and, for a hidden portal, prvStage's
            // portal is dirty.
            var autoOpenCondition = (!hiddenPortal && IsOpen) || (IsOpen && hiddenPortal && prvStage.IsPortalDirty);

            exitPortalTrigger.SetActivePortal(autoOpenCondition);
        }
    }

    public void OpenPortal(bool firstOpen = false)
    {
        portalTrigger.IsActive = true;
        if (hiddenPortal)
        {
            jumpTrigger.jumpOn = prvStage.IsPortalDirty;
            sprd_portal.enabled = prvStage.IsPortalDirty;
        }

        // The fake stage shows while prvStage's portal is not dirty.
        SetActiveFakeStage(!prvStage.IsPortalDirty, firstOpen);

        if (portalTrigger.popupPortal && firstOpen)
        {
            StartCoroutine(portalTrigger.PopupTrigger());
            StartCoroutine(exitPortalTrigger.PopupTrigger());
        }

        if (portalType == StagePortalType.vineLadder)
        {
            // Calls GrowLadder with !firstOpen, so the first unlock and later loads pass opposite
            // values.
            portalTrigger.GrowLadder(!firstOpen);
        }

        SetAutoExit();
    }

    public void SetActiveFakeStage(bool active, bool firstOpen)
    {
        if (fakeStage)
        {
            fakeStage.SetActive(active, firstOpen);
        }
    }

    public void SetActivePortal(bool active)
    {
        gameObject.SetActive(active);
        // Only activation of a hidden portal turns its renderer on; deactivating leaves the
        // renderer as it was.
        if (active && hiddenPortal)
        {
            sprd_portal.enabled = active;
        }
    }
}
