using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Warp entrance: fades out, moves player and camera to warpTo, fades in, and waits for
/// WarpTriggerEnd to push the player out.
/// </summary>
public class WarpTriggerStart : MonoBehaviourExtend
{
    public Transform warpTo;

    private bool goUpTrigger = false;
    private GrowLadderTrigger ladderTrigger;
    private WarpTriggerEnd exitTrigger;
    private bool warping = false;
    private bool triggered = false;

    private void Start()
    {
        ladderTrigger = GetComponent<GrowLadderTrigger>();

        exitTrigger = warpTo.GetComponent<WarpTriggerEnd>();

        // Direction of the warp decides which vertical player velocity is accepted on entry.
        goUpTrigger = (transform.position.y < warpTo.transform.position.y);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Check if warp ready.
        if (collider.tag.ToLower() == "player"  &&
            !Player.IsWarping && !warping && !triggered)
        {
            // Check if the player velocity is same with expecting for warping.
            if (!ladderTrigger  &&  ((goUpTrigger  && (Player.Velocity.y < 0))  ||  (!goUpTrigger  &&  (Player.Velocity.y > 0))))
            {
                return;
            }
            else if (ladderTrigger  &&  (Player.MoveState != PlayerMoveState.climb))
            {
                return;
            }

            // Start for warping.
            StartCoroutine(StartWarp());

            triggered = true;
        }
    }

    IEnumerator StartWarp()
    {
        warping = true;

        // Waiting for someone's warping end.
        yield return new WaitWhile(() => Player.IsWarping);

        // Mark warping now on by Player character (To disable to warp by other trigger object).
        // Waiting for wakeup a delayed Player character.
        Player.IsWarping = true;
        Player.LockJump = true;
        exitTrigger.activeTrigger = true;
        exitTrigger.exitForced = false;
        yield return StageMngr._sync("player");

        // Disable camera traceing when waiting for the warping process.
        StageMngr.StageCamera.traceOn = false;

        // Perfom fade out.
        var fadeTime = Fader.BeginFade(FadeInOut.fadeOut);
        yield return new WaitForSeconds(fadeTime);

        // Make player ready for warp.
        Player.Velocity = Vector2.zero;
        // Physics is off so setting transform.position moves the player directly.
        Player.Rb2dSimulated = false; // Temporarily screw off physics engine for applying transform.position directly.
        Player.EndJump();

        // Player teleportation and Camera set on position.
        Vector3 warpPos = new Vector3(warpTo.position.x, warpTo.position.y + Player.RedyHeightHalf, Player.transform.position.z);
        Vector3 warpPosCam = exitTrigger.camPos.position;
        Player.transform.position = warpPos;
        Player.cameraFollowAnchor.position = warpPosCam;
        StageMngr.StageCamera.MoveTo(warpPosCam);

        // Immidiate releasing is needed if using ladder trigger.
        if (ladderTrigger)
        {
            // With a ladder, physics turns back on only after the ladder is triggered, before the
            // fade-in.
            yield return new WaitUntil(() => ladderTrigger.LadderTriggered);

            Player.Rb2dSimulated = true;
        }

        // Fade in.
        fadeTime = Fader.BeginFade(FadeInOut.fadeIn);
        // Camera tracing turns back on after only a fifth of the fade-in.
        yield return new WaitForSeconds(fadeTime * 0.2f);
        StageMngr.StageCamera.traceOn = true;

        // Let player get on ground safety and wait for success to get ground
        Player.Rb2dSimulated = true;
        // WarpTriggerEnd applies its force only once physics is simulated, so this wait depends on
        // the previous line.
        yield return new WaitWhile(() => exitTrigger.exitForced == false);

        // On the timing of ladder trigger closed.
        if (ladderTrigger)
        {
            yield return new WaitUntil(() => ladderTrigger.IsLadderTriggerEnd);
        }

        warping = false;
        triggered = false;

        // All flags are reset together so both triggers can be used again.
        exitTrigger.activeTrigger = false;
        exitTrigger.triggered = false;
        Player.IsWarping = false;
    }
}
