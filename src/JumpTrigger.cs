/*
 * Launches the player into a custom jump toward jumpToPos when a short upward ray from the top of
 * this collider hits the player layer. Map players must face the jump direction, and the trigger's
 * kind decides when it fires. A plain trigger needs the player moving, an exit trigger needs the
 * player inside some other portal, and an in-portal trigger needs the player inside this one. All
 * of this requires the parent portal to be open. Title players use only plain triggers. The
 * triggered flag blocks a new jump until the current one lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JumpTrigger : MonoBehaviourExtend {
    public Transform jumpToPos;
    public bool jumpOn = true;
    public bool ignorePlayerDirX;
    public bool inPortalTrigger;
    public bool exitTrigger;

    int jumpDirX;
    StagePortal myPortal;
    bool triggered;

    BoxCollider2D bc2d;

    const float rayLenght = 0.5f;

    void Start() {
        myPortal = GetComponentInParent<StagePortal>();
        bc2d = GetComponent<BoxCollider2D>();
        // Gives -1, 0 or 1 for the target's side of the collider center; 0 accepts any facing
        // direction.
        jumpDirX = jumpToPos.position.x - bc2d.bounds.center.x == 0 ? 0 : (int)Mathf.Sign(jumpToPos.position.x - bc2d.bounds.center.x);
    }

    void Update() {
        // The ray starts skinWidth below the top edge and reaches rayLenght above it.
        Vector2 rayPos = new Vector2(bc2d.bounds.center.x, bc2d.bounds.max.y - skinWidth);

        RaycastHit2D hit = Physics2D.Raycast(rayPos, Vector2.up, rayLenght, GameMngr.PlayerLayer);
        Debug.DrawRay(rayPos, Vector2.up * rayLenght, Color.blue);

        if(MapPlayer && hit && !triggered) {
            // When the player is in no portal, both portal-based triggers stay off.
            bool activeExitTrigger = MapPlayer.inPortal != null ? exitTrigger && !MapPlayer.inPortal.Equals(myPortal) : false;
            bool activeInPortalTrigger = MapPlayer.inPortal != null ? inPortalTrigger && MapPlayer.inPortal.Equals(myPortal) : false;
            if(myPortal.IsOpen && jumpOn) {
                // Because && binds tighter than ||, the IsMoving check applies only to plain
                // triggers.
                if(MapPlayer.IsMoving && !exitTrigger && !inPortalTrigger || activeExitTrigger || activeInPortalTrigger) {
                    triggered = true;
                    StartCoroutine(GoJumpTo());
                }
            }
        }

        if(TitlePlayer && hit && !triggered && jumpOn) {
            if(TitlePlayer.IsMoving && !exitTrigger && !inPortalTrigger) {
                triggered = true;
                StartCoroutine(GoJumpTo());
            }
        }
    }

    IEnumerator GoJumpTo() {
        if(MapPlayer) {
            // If this check fails, the coroutine skips the jump and only resets triggered.
            bool activeDirectionX = jumpDirX == 0 || ignorePlayerDirX || jumpDirX == MapPlayer.DirectionX;

            if(activeDirectionX) {
                if(!MapPlayer.isInPortal || exitTrigger || inPortalTrigger) {
                    MapPlayer.isOnJumpTrigger = true;

                    // Entering through a plain trigger activates this portal and records it as the
                    // player's current portal.
                    if(myPortal && !MapPlayer.isInPortal && !exitTrigger) {
                        myPortal.IsPortalActive = true;
                        MapPlayer.isInPortal = true;
                        MapPlayer.inPortal = myPortal;
                    }

                    yield return new WaitWhile(() => MapPlayer.IsFreeze);

                    // With the target at y 3, the feet at y 1 and RedyHeightHalf 0.5,
                    // JumpHeightCustom becomes 2.5.
                    float portalOffset = jumpToPos.transform.position.y - MapPlayer.FootCollider.bounds.min.y;

                    MapPlayer.GoMoveTo(jumpToPos.position, jumpDirX != 0);
                    MapPlayer.JumpHeightCustom = portalOffset + MapPlayer.RedyHeightHalf;

                    MapPlayer.goCustomJump = true;
                    MapPlayer.LockUserInputMove = true;

                    // The code first waits for takeoff and then for landing, so the ground under
                    // the start point does not count as the landing.
                    yield return new WaitWhile(() => !MapPlayer.IsCollisionBelow);
                    yield return new WaitUntil(() => MapPlayer.IsCollisionBelow);

                    MapPlayer.isOnJumpTrigger = false;
                }
            }

        } else if(TitlePlayer) {
            bool activeDirectionX = jumpDirX == 0 || ignorePlayerDirX || jumpDirX == TitlePlayer.DirectionX;
            
            if(activeDirectionX) {
                TitlePlayer.isOnJumpTrigger = true;

                yield return new WaitWhile(() => TitlePlayer.IsFreeze);

                float portalOffset = jumpToPos.transform.position.y - TitlePlayer.FootCollider.bounds.min.y;

                TitlePlayer.GoMoveTo(jumpToPos.position, jumpDirX != 0);
                TitlePlayer.JumpHeightCustom = portalOffset + TitlePlayer.RedyHeightHalf;

                TitlePlayer.goCustomJump = true;
                TitlePlayer.LockUserInputMove = true;

                yield return new WaitWhile(() => !TitlePlayer.IsCollisionBelow);
                yield return new WaitUntil(() => TitlePlayer.IsCollisionBelow);

                TitlePlayer.isOnJumpTrigger = false;
            }
        }

        // Reached on every path, so the trigger can fire again.
        triggered = false;
    }
}
