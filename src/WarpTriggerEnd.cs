using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Warp exit point; once activated by WarpTriggerStart, detects the arriving player, pushes them
/// out and keeps jump locked for a short time.
/// </summary>
public class WarpTriggerEnd : MonoBehaviourExtend
{
    public Vector2 playerForce;
    public Transform camPos;

    [HideInInspector] public float jumpLockTime;
    [HideInInspector] public bool activeTrigger = false;
    [HideInInspector] public bool triggered = false;
    [HideInInspector] public bool exitForced = false;

    private float jumpLockTimer = 0;
    private float rayLenght = 0.5f;
    private BoxCollider2D bc2d;

    private void Start()
    {
        bc2d = GetComponent<BoxCollider2D>();

        // Jump stays locked for skinWidth seconds only when the exit push is upward with y above
        // 1.
        jumpLockTime = playerForce.y > 1 ? skinWidth : 0;
    }

    void Update()
    {
        if (activeTrigger  &&  (triggered == false))
        {
            // Ray starts just under the box bottom and goes up 0.5 to find the player at the exit.
            var rayOrigin = new Vector2(bc2d.bounds.center.x, bc2d.bounds.min.y - skinWidth);

            var hit = Physics2D.Raycast(rayOrigin, Vector2.up, rayLenght, GameMngr.PlayerLayer);
            if (hit)
            {
                StartCoroutine(ApplyExitForce());
                // Set so the exit force is applied only once per activation; WarpTriggerStart
                // clears it after the warp.
                triggered = true;
            }
        }

        // Count down the jump input lock.
        if ((jumpLockTimer > 0)  &&  Player.LockJump)
        {
            jumpLockTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Give a small force to player when exit
    /// </summary>
    /// <returns></returns>
    IEnumerator ApplyExitForce()
    {
        // Waiting for if the player object have manual physics.
        yield return new WaitWhile(() => Player.Rb2dSimulated == false);

        // Start locking key input of jump for the time.
        if (jumpLockTime > 0)
        {
            jumpLockTimer = jumpLockTime;
        }

        // Allocate exit force to Player character.
        Player.SetVelocityY = 0;
        Player.AddForce(playerForce, ForceMode2D.Impulse);
        // WarpTriggerStart waits for this flag before it ends the warp.
        exitForced = true;

        if (jumpLockTime > 0)
        {
            // Wait for jump lock timer runout.
            yield return new WaitWhile(() => jumpLockTimer > 0);

            jumpLockTimer = 0;
        }

        // Release the jump input key lock.
        Player.LockJump = false;
    }
}
