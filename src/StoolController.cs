/*
 * Moves a platform along waypoints taken from pathLineGroup, starting or stopping it by
 * moveCondition and the player's distance, and tracks whether the player or an enemy stands on it.
 * Start fetches the rigidbody and collider and loads the waypoints, which Update and the move
 * calls then use. The collision callbacks set playerStepOn or an enemy's StoolStepOn. Update
 * copies playerStepOn into the inherited playerOnTop and sets the player's foot material. A player
 * is released at once on exit, while an enemy is released after a short coroutine delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoolController : MoveAlongPath
{
    public StoolMoveCondition moveCondition; // Move stool condition.
    public Transform pathLineGroup;
    public Vector2 playerApproachDistance = Vector2.zero;

    private bool playerApproached = false;
    /// <summary>
    /// Also cleared when the stool stops, so the next approach can start it again.
    /// </summary>
    private bool moveTriggered = false; // When the stool was replaceed to the start point, false.
    private bool playerStepOn = false;
    private float enemyStepOffDelay = 0;
    private Rigidbody2D rb2d;
    private Collider2D col2d;

    /// <summary>
    /// private field 'col2d' property.
    /// </summary>
    public Bounds ColBounds
    {
        get
        {
            // Returns an empty Bounds at the origin while col2d is unset, for example before Start
            // has run.
            return col2d ? col2d.bounds : default;
        }
    }

    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        col2d = GetComponent<Collider2D>();

        SetWaypoints(pathLineGroup);

        // For example, speed 2 with a fixed step of 0.02 gives 0.2. The step-off coroutine counts
        // down to 0.1, so an enemy is released about 0.1 seconds after leaving.
        enemyStepOffDelay = speed * Time.fixedDeltaTime * 5.0f;
    }

    private void StartMove()
    {
        this.Move<StoolController>(rb2d);

        moveTriggered = true;
    }

    private void Update()
    {
        CheckPlayerApproached();

        // The playerOnTop condition skips the distance check here. Also, playerApproached is
        // always true when no approach distance is set.
        if ((moveCondition == StoolMoveCondition.playerOnTop)  ||  playerApproached)
        {
            playerOnTop = playerStepOn;
            if (playerStepOn)
            {
                // The foot material is cleared only while the player stands here in the normal
                // move state; otherwise the player's foot material is put back.
                Player.FootPhysicsMaterial =
                    playerOnTop  &&  (Player.MoveState == PlayerMoveState.normal)  ? null : Materials.playerFoot;
            }

            // moveTriggered makes the move start only once until the stool is stopped.
            if ((wayPoints.Count > 0)  &&  (moveTriggered == false))
            {
                if (moveCondition == StoolMoveCondition.always)
                {
                    StartMove();
                }
                else if ((moveCondition == StoolMoveCondition.playerOnTop)  &&  playerStepOn)
                {
                    StartMove();
                }
            }
        }
        else if (Moving  &&  (playerApproached == false))
        {
            StopMoving();

            moveTriggered = false;
        }

        if (playerOnTop)
        {
           // Releases the player when their physics is switched off or their foot is deactivated,
           // since no exit callback would clear the flag then.
           if (!Player.Rb2dSimulated  ||  !Player.Foot.gameObject.activeSelf)
            {
                StepOffPlayer();
            }
        }
    }

    private void CheckPlayerApproached()
    {
        // A zero distance means the check is off and the player always counts as near.
        if (playerApproachDistance.sqrMagnitude > 0)
        {
            playerApproached = (Mathf.Abs(transform.position.x - Player.transform.position.x) < playerApproachDistance.x)  &&
                               (Mathf.Abs(transform.position.y - Player.transform.position.y) < playerApproachDistance.y);
        }
        else
        {
            playerApproached = true;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        var otherTag = collision.collider.tag.ToLower();

        // If player steps on this stool.
        if (otherTag == "player")
        {
            // Counts as standing only if the stool's top is at or below the player's foot bottom,
            // and the player isn't jumping or the relative velocity is downward.
            if (collision.otherCollider.bounds.max.y <= Player.FootCollider.bounds.min.y &&
                (!Player.OnJumpState  ||  (Player.OnJumpState  &&  (collision.relativeVelocity.y < 0))))
            {
                playerStepOn = true; // Chack if the player's foot touch on this stool.
            }
            else
            {
                playerStepOn = false;
            }

            Player.IsOnMovingObject = playerStepOn;
        }

        // If some enemy steps on this stool.
        else if ((otherTag == "enemy")  &&  collision.collider.transform.HasComponent<EnemyContoller>())
        {
            var controller = collision.collider.GetComponent<EnemyContoller>();

            if (collision.collider.Equals(controller.footCollider))
            {
                ContactPoint2D[] contactPoint = new ContactPoint2D[1];
                // Only the first contact point is read.
                if (collision.GetContacts(contactPoint) > 0)
                {
                    // The contact must be within 0.1 of the enemy foot's bottom, with a downward
                    // normal, so side hits don't count.
                    if (contactPoint[0].point.y <= (collision.collider.bounds.min.y + 0.1f))
                    {
                        if (contactPoint[0].normal.y < 0)
                        {
                            controller.StoolStepOn = this;
                            controller.Rb2d.interpolation = RigidbodyInterpolation2D.Interpolate;
                            controller.footCollider.sharedMaterial = Materials.zeroFriction;
                        }
                    }
                }
            }
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        var otherTag = collision.collider.tag.ToLower();

        if (otherTag == "player")
        {
            StepOffPlayer();
        }

        else if ((otherTag == "enemy") && collision.collider.transform.HasComponent<EnemyContoller>())
        {
            var controller = collision.collider.GetComponent<EnemyContoller>();

            if (controller.StoolStepOn != null)
            {
                // Releases the enemy only if it was marked as standing on this stool, not on
                // another one.
                if (collision.collider.Equals(controller.footCollider) && controller.StoolStepOn.Equals(this))
                {
                    StartCoroutine(StartStepOffEnemy(controller));
                }
            }
        }
    }

    public void StepOffPlayer()
    {
        playerStepOn = false;

        Player.IsOnMovingObject = playerStepOn;
        Player.FootPhysicsMaterial = Materials.playerFoot;
    }

    private IEnumerator StartStepOffEnemy(EnemyContoller enemy)
    {
        var enemyStepOffDelayTimer = enemyStepOffDelay;
        // If the delay is 0.1 or less, the loop is skipped and the enemy is released at once.
        while (enemyStepOffDelayTimer > 0.1f)
        {
            enemyStepOffDelayTimer -= Time.deltaTime;
            yield return null;
        }

        // The enemy may have been destroyed during the wait.
        if (enemy)
        {
            enemy.StoolStepOn = null;
            if (enemy.State != EnemyState.thrown)
            {
                enemy.Rb2d.interpolation = RigidbodyInterpolation2D.None;
            }
            enemy.footCollider.sharedMaterial = null;
        }
    }
}
