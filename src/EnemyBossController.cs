/*
 * Drives a boss enemy that stays idle until the player enters its stage trigger, then walks,
 * either chasing the player or patrolling between two points, and from time to time runs a jump
 * coroutine that slows down, leaps, hangs in the air, slams down and shakes the camera. Update
 * checks grounding and counts down every timer, and FixedUpdate moves the boss and starts jumps.
 * The coroutines wait on those timers, so they stall whenever Update returns early. Contacts are
 * sorted by contact normal into per-side actions, and TakeDamage lowers enemyPower, may cut a jump
 * short, starts hurt and spin states and kills the boss below 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBossController : MonoBehaviourExtend {
    /// <summary>
    /// Its PlayerEntered flag starts the attack, and KillEnemy asks it to revert the camera anchor.
    /// </summary>
    public BossStageTrigger bossStageTrigger;

    private bool grounded;
    public Transform groundCheck;
    /// <summary>
    /// Radius of the ground overlap circle around groundCheck; OnDrawGizmos draws the same circle
    /// in red.
    /// </summary>
    public float groundRadius = 2.25f;
    /// <summary>
    /// When set, the wall check during the hurt spin casts a fourth ray below the bottom of the
    /// body collider.
    /// </summary>
    public bool expandHitCheckRay;

    public Collider2D canKillEnemyCollider;
    public Collider2D bodyCollider;
    public Collider2D footCollider;
    /// <summary>
    /// Added to the kill collider's centre height; the player's foot must touch above that height
    /// for a top hit to count.
    /// </summary>
    public float canKillEnemyOffsetY;
    /// <summary>
    /// Acts as health: TakeDamage subtracts from it and kills the boss once it drops below 1.
    /// </summary>
    public int enemyPower;

    public bool isPlayerWeaponAffect = true;

    public bool followPlayer;
    /// <summary>
    /// The player must be farther than this horizontally before a chasing boss turns, so it does
    /// not keep flipping while the player is right above it.
    /// </summary>
    public float followPlayerMargin;
    /// <summary>
    /// Patrol limits; Start pulls them inward and detaches them, so they stay fixed in the world.
    /// </summary>
    public Transform movePointL;
    public Transform movePointR;
    public float moveForce;
    /// <summary>
    /// Compared with velocity.x, so it works as a speed cap and not as a force.
    /// </summary>
    public float moveMaxForce;

    public Vector2 bounceForce;
    public bool bounceTop = true;

    public float holdingPlayerSpeed;

    public float jumpForce;
    public float jumpInterval;
    public float jumpDelaySmoothTime;
    public float jumpDelayTime;
    public float jumpHangTime;
    public float hangJumpForce;
    public float jumpLandingDelay;
    public float jumpCameraShakeDuration;
    public float jumpCameraShakeMagnitude;

    public bool hasHurtAnimation;
    private bool isHurtAnimOn;
    public bool jumpAfterHurt;

    public Vector2 hurtBounceBack;
    public bool hasHurtSpin;
    public float hurtSpinSpeed;
    public float hurtSpinTime;
    public float hurtSpinDelay;

    public float hitWallCameraShakeDuration;
    public float hitWallCameraShakeMagnitude;

    /// <summary>
    /// Seconds of invulnerability after a hit; the hurt animation also ends when this countdown
    /// falls below 0.1.
    /// </summary>
    public float damageInterval = 1.5f;
    private float damageTimer;

    public Vector2 deadFallDownVelocity = new Vector2(2f, 5f);
    public float deadbodyStayTime;

    private int jumpCount;
    /// <summary>
    /// Goes up by one after each completed landing.
    /// </summary>
    public int JumpCount { get { return jumpCount; } }

    [HideInInspector]
    public bool isHoldingPlayer;
    private bool canHoldPlayer;

    public delegate void AfterJumpDel();
    /// <summary>
    /// Called after each landing; it starts as an empty lambda, so it can be called without a null
    /// check.
    /// </summary>
    public AfterJumpDel AfterJump = () => { };

    public enum CollisionActionType { killPlayer, killEnemy, none }
    /// <summary>
    /// Chosen per contact side in OnCollisionEnter2D; the hurt spin sets the top action to none and
    /// then to killEnemy.
    /// </summary>
    public CollisionActionType collisionActionTop, collisionActionRight, collisionActionLeft, collisionActionBottom;

    /// <summary>
    /// Latches to true the first time the player enters the trigger and is never cleared here.
    /// </summary>
    private bool attacking;

    private float jumpTimer;
    private float jumpDelaySmoothTimer;
    private float jumpDelayTimer;
    private float jumpHangTimer;
    private float jumpLandingTimer;
    private float hurtSpinTimer;
    private float hurtSpinDelayTimer;

    private bool dead;
    /// <summary>
    /// Time.time at death; once set, Update only waits out deadbodyStayTime and destroys the
    /// object.
    /// </summary>
    private float deadTime;
    /// <summary>
    /// Guards against starting a second GoJump while one is running.
    /// </summary>
    private bool jumping;
    /// <summary>
    /// True during the hurt spin: it drives movement at a fixed speed and wall checks, and it
    /// pauses the damage and jump countdowns.
    /// </summary>
    private bool onHurtAction;
    private bool pauseWalking;

    private bool facingLeft = true;
    public float FacingDir { get { return facingLeft ? -1 : 1; } }

    /// <summary>
    /// Instance id of the last object handled on contact, so the same contact is not handled twice
    /// before it exits.
    /// </summary>
    private int collisionColliderId;
    private Vector2 rayOriginUp, rayOriginMiddle, rayOriginLower, rayOriginVeryLower;

    private Animator anim;
    private Rigidbody2D rb2d;

    /// <summary>
    /// Kept so StopJumping can stop this particular jump run.
    /// </summary>
    private IEnumerator c_goJump;

    private void OnDrawGizmos()
    {
        if (groundCheck)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(groundCheck.position, groundRadius);
        }
    }

    // Use this for initialization
    void Start () {
        anim = GetComponent<Animator>();
        rb2d = GetComponent<Rigidbody2D>();

        anim.SetAnimFreezing(false);

        rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;

        // Pulls each patrol point inward by half the body width, so the body's edge and not its
        // centre stops at the point; with extents.x 1, a left point at local x -5 moves to -4.
        movePointL.localPosition = new Vector3(movePointL.localPosition.x + bodyCollider.bounds.extents.x, movePointL.localPosition.y, movePointL.localPosition.z);
        movePointR.localPosition = new Vector3(movePointR.localPosition.x - bodyCollider.bounds.extents.x, movePointR.localPosition.y, movePointR.localPosition.z);

        // Unparented after the local shift so the points stay put while the boss moves.
        movePointL.SetParent(null);
        movePointR.SetParent(null);

        canHoldPlayer = transform.HasComponent<SlideJointController>();

        // The first jump waits a full interval.
        jumpTimer = jumpInterval;
    }

    // Update is called once per frame
    void Update () {

        anim.SetAnimFreezing(StageMngr.FreezingOthers);

        // Returning here also stops every timer, which pauses both coroutines during a freeze.
        if (StageMngr.FreezingOthers) return;

        if (deadTime > 0)
        {
            if (Time.time - deadTime > deadbodyStayTime)
            {
                Destroy(gameObject);
            }

            return;
        }

        grounded = Physics2D.OverlapCircle(groundCheck.position, groundRadius, GameMngr.GroundLayer);
        
        if (onHurtAction)
        {
            HitCheckWalkable();
        }

        if(bossStageTrigger.PlayerEntered && !attacking)
        {
            attacking = true;
            anim.SetBool("StartAttack", attacking);

            // Restarts the jump countdown when the boss engages, so it does not jump at once.
            jumpTimer = jumpInterval;
        }

        anim.SetBool("Jumping", !grounded);

        // Damage countdown pauses during the spin; jump countdown pauses during the hurt animation
        // and the spin.
        if (damageTimer > 0 && !onHurtAction) damageTimer -= Time.deltaTime;
        if (jumpTimer > 0 && !isHurtAnimOn && !onHurtAction) jumpTimer -= Time.deltaTime;

        // GoJump and GoHurtSpin poll these countdowns instead of keeping their own time.
        if (jumpDelaySmoothTimer > 0) jumpDelaySmoothTimer -= Time.deltaTime;
        if (jumpDelayTimer > 0) jumpDelayTimer -= Time.deltaTime;
        if (jumpHangTimer > 0) jumpHangTimer -= Time.deltaTime;
        if (jumpLandingTimer > 0) jumpLandingTimer -= Time.deltaTime;
        
        if (hurtSpinDelayTimer > 0) hurtSpinDelayTimer -= Time.deltaTime;
        if (hurtSpinTimer > 0) hurtSpinTimer -= Time.deltaTime;

        // Ends the hurt animation as the invulnerability runs out; with damageInterval 1.5, that
        // is about 1.4 seconds after the hit.
        if (isHurtAnimOn && damageTimer < 0.1f)
        {
            isHurtAnimOn = false;
            anim.SetBool("Hurt", isHurtAnimOn);

            if (jumpAfterHurt)
            {
                // Zeroing the timer lets FixedUpdate start a jump on its next step.
                jumpTimer = 0;
            }

            // Without a spin, walking resumes here; with one, GoHurtSpin keeps walking paused
            // until the spin ends.
            pauseWalking = hasHurtSpin;
        }
    }

    private void FixedUpdate()
    {
        if (dead) return;

        if (StageMngr.FreezingOthers)
        {
            if (!freezed)
            {
                freezed = true;
                // Locks the body once per freeze; the velocity saved before the freeze is put back
                // when it ends.
                rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
            }
            return;
        }
        else
        {
            if (freezed)
            {
                rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
                rb2d.velocity = storedVelocity;
                freezed = false;
            }
        }

        // Saved every step so a freeze, or a bump from another enemy, can restore the previous
        // motion.
        storedVelocity = rb2d.velocity;

        if (onHurtAction)
        {
            rb2d.velocity = new Vector2(hurtSpinSpeed * FacingDir, rb2d.velocity.y);
        }

        // A boss that can hold the player chases only while it is not holding them.
        if (canHoldPlayer) followPlayer = !isHoldingPlayer;

        if(moveForce != 0 && attacking && !pauseWalking)
        {
            GoMove();
        }

        // Jumps only when jump settings are positive, the boss is engaged, the countdown is nearly
        // over and no jump is running.
        if (jumpForce > 0 && jumpInterval > 0 && attacking && jumpTimer < 0.1f && !jumping)
        {
            c_goJump = GoJump();
            StartCoroutine(c_goJump);
        }
    }

    private void GoMove()
    {
        float ratio = isHoldingPlayer ? holdingPlayerSpeed : 1;
        if (followPlayer)
        {
            // Direction toward the player based only on horizontal position.
            Vector2 look = (Player.transform.position.x - transform.position.x < 0) ? Vector2.left : Vector2.right;
            if(Mathf.Abs(Player.transform.position.x - transform.position.x) > followPlayerMargin && FacingDir != look.x)
            {
                FlipX(look);
            }
            if (Mathf.Abs(rb2d.velocity.x) < moveMaxForce)
            {
                // Abs removes the sign of moveForce, so FacingDir alone sets the direction of the
                // push.
                rb2d.AddForce(new Vector2(Mathf.Abs(moveForce * ratio) * FacingDir, 0));
            }
        }
        else
        {
            Vector2 look = Vector2.right;
            if (!facingLeft)
            {
                // Facing right, the boss keeps going right while it is left of movePointR and
                // turns once past it; the left branch mirrors this with movePointL.
                look = ((Vector3)rb2d.position - movePointR.position).x < 0 ? Vector2.right : Vector2.left;
            }
            else
            {
                look = ((Vector3)rb2d.position - movePointL.position).x > 0 ? Vector2.left : Vector2.right;
            }
            if (FacingDir != look.x)
            {
                FlipX();
            }
            if (rb2d.velocity.x < moveMaxForce)
            {
                rb2d.AddForce(new Vector2(moveForce * ratio * FacingDir, 0));
            }
        }
    }

    IEnumerator GoJump()
    {
        jumping = true;
        pauseWalking = true;

        // Slows down before the jump: the push is scaled by Clamp01 of the remaining time, so at
        // 0.5 seconds left it gets half the force, and the loop ends at 0.1.
        jumpDelaySmoothTimer = jumpDelaySmoothTime;
        while (jumpDelaySmoothTimer > 0.1f)
        {
            if (Mathf.Abs(rb2d.velocity.x) < moveMaxForce)
            {
                rb2d.AddForce(new Vector2(Mathf.Abs(moveForce) * FacingDir * Mathf.Clamp01(jumpDelaySmoothTimer), 0));
            }
            yield return new WaitForFixedUpdate();
        }
        
        jumpDelayTimer = jumpDelayTime;
        yield return new WaitWhile(() => {
            return jumpDelayTimer > 0.1f;
        });

        rb2d.AddForce(new Vector2(0, jumpForce), ForceMode2D.Impulse);

        // freezed is included so a frozen body is not taken to have reached the top of the jump.
        yield return new WaitWhile(() => {
            return freezed || rb2d.velocity.y > 0.1f;
        });

        // Stops horizontal drift at the top of the jump.
        rb2d.velocity = new Vector2(0, rb2d.velocity.y);

        jumpHangTimer = jumpHangTime;
        
        // Adds lift in proportion to the remaining hang time; it stops once the timer reaches 0.7
        // or the boss falls faster than 0.5.
        while (jumpHangTimer > 0.7f && rb2d.velocity.y > -0.5f)
        {
            if(!StageMngr.FreezingOthers)
            {
                rb2d.velocity += Vector2.up * hangJumpForce * jumpHangTimer * Time.fixedDeltaTime;
            }
            yield return new WaitForFixedUpdate();
        }

        // A downward impulse twice the jump force makes the slam.
        rb2d.AddForce(new Vector2(0, jumpForce * -2), ForceMode2D.Impulse);

        yield return new WaitUntil(() => {
            return grounded;
        });

        // Skips the landing effects if jumping was cleared while waiting for the ground.
        if (!jumping) yield break;

        SoundMngr.PlaySingle(Sounds.enemy_impact);
        StartCoroutine(StageMngr.StageCamera.ShakeCamera(jumpCameraShakeDuration, jumpCameraShakeMagnitude));
        
        jumpCount += 1;
        AfterJump();

        jumpLandingTimer = jumpLandingDelay;
        yield return new WaitWhile(() => {
            return jumpLandingTimer > 0.1f;
        });

        // Resetting these flags lets FixedUpdate schedule the next jump.
        jumpTimer = jumpInterval;
        jumping = false;
        pauseWalking = false;
    }

    private void StopJumping()
    {
        // Stops the running jump and restarts the interval; pauseWalking is not changed here.
        StopCoroutine(c_goJump);
        jumping = false;
        jumpTimer = jumpInterval;
    }

    private void HitCheckWalkable()
    {
        // Rays start at the leading edge of the body, moved inward by skinWidth.
        float offsetX = facingLeft ? bodyCollider.bounds.min.x + skinWidth : bodyCollider.bounds.max.x - skinWidth;
        rayOriginUp = new Vector2(offsetX, bodyCollider.bounds.max.y - 0.05f);
        rayOriginMiddle = new Vector2(offsetX, bodyCollider.bounds.center.y);
        rayOriginLower = new Vector2(offsetX, bodyCollider.bounds.min.y);

        float rayDistance = 0.35f;

        var hitResultUp = Physics2D.Raycast(rayOriginUp, Vector2.right * FacingDir, rayDistance, GameMngr.FlatWalkableLayer);
        var hitResultMiddle = Physics2D.Raycast(rayOriginMiddle, Vector2.right * FacingDir, rayDistance, GameMngr.FlatWalkableLayer);
        var hitResultLower = Physics2D.Raycast(rayOriginLower, Vector2.right * FacingDir, rayDistance, GameMngr.FlatWalkableLayer);

        // A default hit tests false, so this ray counts only when expandHitCheckRay is on.
        var hitResultVeryLower = new RaycastHit2D();
        if (expandHitCheckRay)
        {
            // Starts below the collider's bottom by its half-height less skinWidth.
            rayOriginVeryLower = new Vector2(offsetX, bodyCollider.bounds.min.y - (bodyCollider.bounds.extents.y - skinWidth));
            hitResultVeryLower = Physics2D.Raycast(rayOriginVeryLower, Vector2.right * FacingDir, rayDistance, GameMngr.FlatWalkableLayer);
        }

        // Any hit on flat walkable ground shakes the camera and turns the spinning boss around.
        if (hitResultUp || hitResultMiddle || hitResultLower || hitResultVeryLower)
        {
            StartCoroutine(StageMngr.StageCamera.ShakeCamera(hitWallCameraShakeDuration, hitWallCameraShakeMagnitude));
            FlipX();
        }
    }

    /// <summary>
    /// Always turns around, whatever the current facing; used for patrol turns and wall bounces.
    /// </summary>
    public void FlipX()
    {
        // switch the way the enemy is facing.
        facingLeft = !facingLeft;

        // Multiply the x component of localScale by -1.
        Vector3 theScale = transform.localScale;
        theScale.x *= -1;

        transform.localScale = theScale;
    }

    /// <summary>
    /// Sets facing from the sign of look instead of toggling, so calling it twice gives the same
    /// result; x of zero counts as right.
    /// </summary>
    public void FlipX(Vector2 look)
    {
        look = (look.x < 0) ? Vector2.left : Vector2.right;
        facingLeft = (look == Vector2.left);

        Vector3 theScale = transform.localScale;
        // With scale x 2, look left gives 2 and look right gives -2.
        theScale.x = Mathf.Abs(transform.localScale.x) * look.x * -1;

        transform.localScale = theScale;
    }

    /// <summary>
    /// Lets other objects push this boss's rigidbody.
    /// </summary>
    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
    {
        rb2d.AddForce(force, mode);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (dead) return;
        // Contacts are ignored until the boss is engaged.
        if (!attacking) return;
        
        if (!collision.collider.tag.ToLower().IsEquals("player", "enemy")) return;
        
        // Only contacts on this boss's own enemy-tagged colliders are handled.
        if (collision.otherCollider.tag.ToLower() != "enemy") return;


        // Only the first contact point is read.
        ContactPoint2D[] contacts = new ContactPoint2D[1];     // This is where our hit points are stored
        int numContacts = collision.GetContacts(contacts);

        if (numContacts > 0)
        {
            var contact = contacts[0];
            var tag = collision.collider.tag.ToLower();

            // The player's colliders share a parent, so using the parent's id makes all player
            // parts one contact.
            int id = (tag == "player") ? collision.collider.transform.parent.GetInstanceID() : collision.collider.transform.GetInstanceID();

            if (collisionColliderId.Equals(id)) return;
            collisionColliderId = id;

            if (tag == "player")
            {
                var collisionActionType = CollisionActionType.none;

                // A mostly downward normal is handled as a hit on top; the sides need a stronger
                // match, 0.5 instead of 0.1.
                if (Vector3.Dot(contact.normal, Vector2.down) > 0.1f)
                {
                    // With centre y 3 and offset 0.5, the player's foot must touch above y 3.5.
                    bool isPlayerFoot = collision.collider.Equals(Player.FootCollider) && collision.otherCollider.bounds.center.y + canKillEnemyOffsetY < contact.point.y;
                    if (collision.otherCollider.Equals(canKillEnemyCollider) && isPlayerFoot)
                    {
                        collisionActionType = collisionActionTop;
                        if (bounceTop && collision.collider.Equals(Player.FootCollider))
                        {
                            Player.GoEnemyBounce(new Vector2(bounceForce.x * FacingDir * -1, bounceForce.y));
                        }
                    }
                    else
                    {
                        // Any other contact on top, such as the body or a low foot, kills the
                        // player.
                        collisionActionType = CollisionActionType.killPlayer;
                    }
                }
                else if (Vector3.Dot(contact.normal, Vector2.up) > 0.1f)
                {
                    collisionActionType = collisionActionBottom;
                }
                else if (Vector3.Dot(contact.normal, Vector2.left) > 0.5f)
                {
                    collisionActionType = collisionActionRight;
                }
                else if (Vector3.Dot(contact.normal, Vector2.right) > 0.5f)
                {
                    collisionActionType = collisionActionLeft;
                }

                switch (collisionActionType)
                {
                    case CollisionActionType.killEnemy:
                        TakeDamage(tag, Player.DamagePoint, contact.normal.x);
                        break;
                    case CollisionActionType.killPlayer:
                        Player.Dead();
                        break;
                }
            }
            

            if (tag == "enemy")
            {
                // Undoes the velocity change caused by bumping the other enemy.
                rb2d.velocity = storedVelocity;

                bool isPlayerGrabObject = Player.Grabbing && collision.collider.gameObject.Equals(Player.GrabObject);
                if (isPlayerGrabObject)
                {
                    Player.GoShoot(ShootOption.drop);
                }
                else
                {
                    EnemyContoller otherEnemy = collision.collider.GetComponent<EnemyContoller>();
                    if (otherEnemy)
                    {
                        // A thrown enemy hurts both; one that can be thrown is destroyed alone.
                        if(otherEnemy.State == EnemyState.thrown)
                        {
                            TakeDamage(tag, Player.DamagePoint, contact.normal.x);
                            otherEnemy.TakeDamage(transform.tag.ToLower(), otherEnemy.enemyPower);

                            SoundMngr.PlaySingle(Sounds.walnut_throwndead);
                        } else if (otherEnemy.State == EnemyState.canThrow)
                        {
                            otherEnemy.TakeDamage(transform.tag.ToLower(), otherEnemy.enemyPower);
                            SoundMngr.PlaySingle(Sounds.walnut_throwndead);
                        }
                    }
                }
            }

        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // The foot leaving the ground does not clear the contact id.
        if (collision.collider.tag.ToLower() == "ground" && collision.otherCollider.Equals(footCollider)) return;

        // Clearing the id lets the same player or enemy be handled again on the next contact.
        if (collision.collider.tag.ToLower() == "player") collisionColliderId = 0;
        else if (collision.collider.transform.GetInstanceID() == collisionColliderId) collisionColliderId = 0;
    }

    public void TakeDamage(string killerTag, int point = 0, float normalX = 0)
    {
        if (dead) return;
        // Hits during the invulnerability window are ignored completely.
        if (damageTimer > 0) return;

        // A normal of zero becomes the opposite of the facing; otherwise only its sign is kept, so
        // 0.3 becomes 1.
        normalX = Mathf.Approximately(normalX, 0) ? FacingDir * -1 : Mathf.Sign(normalX);

        if(killerTag == "player")
        {
            rb2d.velocity = Vector2.zero;
            SoundMngr.PlaySingle(Sounds.enemy_damage);
        }
        
        // Weapon hits do no damage when isPlayerWeaponAffect is off, but the hurt reactions below
        // still run.
        if(killerTag == "playerweapon" && !isPlayerWeaponAffect)
        {
            point = 0;
        }

        enemyPower -= point;

        if (jumping) StopJumping();

        if (hasHurtAnimation)
        {
            isHurtAnimOn = true;
            pauseWalking = true;
            // Weapon hits pause walking without switching the animator to Hurt.
            if (killerTag != "playerweapon")
            {
                anim.SetBool("Hurt", isHurtAnimOn);
            }
        }

        if (hurtBounceBack != Vector2.zero)
        {
            rb2d.velocity = new Vector2(0, rb2d.velocity.y);
            rb2d.AddForce(new Vector2(hurtBounceBack.x * normalX, hurtBounceBack.y), ForceMode2D.Impulse);
        }

        // Spins only if the boss survived the hit.
        if (hasHurtSpin && enemyPower > 0)
        {
            StartCoroutine(GoHurtSpin());
        }

        if (enemyPower < 1)
        {
            KillEnemy();
        }

        // Set last, so the invulnerability starts after this hit has been handled.
        damageTimer = damageInterval;
    }

    private void KillEnemy()
    {
        // dead stops FixedUpdate and collision handling; deadTime starts the countdown in Update
        // before the object is destroyed.
        dead = true;
        if (isHoldingPlayer)
        {
            Player.ConnectedSlideJoint.DisconnectSlideJoint();
        }

        rb2d.velocity = new Vector2(deadFallDownVelocity.x * FacingDir * -1, deadFallDownVelocity.y);
        // Colliders are turned off so the body falls off screen along the arc set above.
        transform.SetActiveCollidersIncludeChildren(false);

        deadTime = Time.time;
        bossStageTrigger.RevertCameraAnchor();
        SoundMngr.ChangeStageBgm();
    }

    private IEnumerator GoHurtSpin()
    {
        // Waits for Update to end the hurt animation before spinning.
        yield return new WaitWhile(() => {
            return isHurtAnimOn;
        });

        pauseWalking = true;

        hurtSpinDelayTimer = hurtSpinDelay;
        yield return new WaitWhile(() => {
            return hurtSpinDelayTimer > 0.1f;
        });

        anim.SetBool("Spin", true);

        onHurtAction = true;
        // The player cannot stomp the boss during the spin.
        collisionActionTop = CollisionActionType.none;
        rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        hurtSpinTimer = hurtSpinTime;
        yield return new WaitWhile(() => {
            return hurtSpinTimer > 0.1f;
        });

        collisionActionTop = CollisionActionType.killEnemy;

        // Restarts the interval unless jumpAfterHurt already set up an immediate jump.
        if(!jumpAfterHurt)
        {
            jumpTimer = jumpInterval;
        }

        anim.SetBool("Spin", false);
        rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        onHurtAction = false;
        pauseWalking = false;
    }
}
