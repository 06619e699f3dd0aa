/*
 * Moves an enemy projectile that stays kinematic and masked until InitiateWeapon marks it ready.
 * Once ready, it either fires once as a dynamic impulse or has its velocity eased toward a target
 * speed each physics step. Update removes it if its owner dies before it is ready, or once it
 * stays off screen too long after firing. Triggers kill an unprotected player, end it on ground,
 * platforms and enemy platforms, and let it destroy an enemy the player holds. A global freeze
 * locks or stops the body and later restores it.
 */
using UnityEngine;

public class EnemyBulletController : MonoBehaviourExtend {
    [HideInInspector]
    public ForceMode2D forceMode;
    [HideInInspector]
    public float speed, targetSpeed, accelSpeed;
    [HideInInspector]
    public Vector2 velocity = Vector2.zero;
    [HideInInspector]
    public bool parachuteMove;
    /// <summary>
    /// Lowest vertical velocity allowed while parachuting.
    /// </summary>
    public float minVelocityY;
    public bool dontDestroyOnStool;
    /// <summary>
    /// Seconds off screen after firing before the projectile is destroyed.
    /// </summary>
    public float nonVisiableWaitTime = 10;
    
    private float nonVisiableTimer;

    [HideInInspector]
    public bool started, ready, fired;
    /// <summary>
    /// Set after the impulse, so the impulse is applied only once.
    /// </summary>
    private bool forceEnd;
    /// <summary>
    /// True if it spawned overlapping walkable ground; triggers are ignored until it leaves that
    /// ground.
    /// </summary>
    private bool grounded;
    private RigidbodyConstraints2D storedConstraints;

    [HideInInspector]
    public EnemyContoller myEnemy;
    private Rigidbody2D rb2d;
    private SpriteRenderer sprd;
    private CircleCollider2D cc2d;

    void Start () {
        rb2d = GetComponent<Rigidbody2D>();
        sprd = GetComponent<SpriteRenderer>();
        cc2d = GetComponent<CircleCollider2D>();

        started = true;
        rb2d.bodyType = RigidbodyType2D.Kinematic;
        // Visible only inside a sprite mask until it is fired.
        sprd.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        grounded = Physics2D.OverlapCircle(transform.position, cc2d.radius, GameMngr.WalkableLayer);
    }
    
    void Update () {
        if (StageMngr.FreezingOthers) return;

        if (!ready && myEnemy && myEnemy.State == EnemyState.dead)
        {
            Destroy(this.gameObject);
        }

        if (fired && !sprd.isVisible)
        {
            nonVisiableTimer += Time.deltaTime;
            if (nonVisiableTimer > nonVisiableWaitTime)
            {
                Destroy(gameObject);
            }
        }

        if (sprd.isVisible) nonVisiableTimer = 0;
    }

    private void FixedUpdate()
    {
        if (StageMngr.FreezingOthers)
        {
            if (!freezed)
            {
                freezed = true;
                // A dynamic body has its constraints saved and locked; a kinematic one is only
                // stopped, and the non-impulse branch sets its velocity again once the freeze
                // ends.
                if (rb2d.bodyType == RigidbodyType2D.Dynamic)
                {
                    storedConstraints = rb2d.constraints;
                    rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
                }
                else if (rb2d.bodyType == RigidbodyType2D.Kinematic)
                {
                    rb2d.velocity = Vector2.zero;
                }
            }
            return;
        }
        else
        {
            if (freezed)
            {
                if (rb2d.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb2d.constraints = storedConstraints;
                    rb2d.velocity = storedVelocity;
                }

                freezed = false;
            }
        }

        if (rb2d) { storedVelocity = rb2d.velocity; }

        if (fired)
        {
            sprd.maskInteraction = SpriteMaskInteraction.None;
        }

        if (ready && !forceEnd)
        {
            if (forceMode == ForceMode2D.Impulse)
            {
                rb2d.bodyType = RigidbodyType2D.Dynamic;
                rb2d.AddForce(velocity, ForceMode2D.Impulse);
                forceEnd = true;
            }
            else {
                // Eases speed toward the target; from 0 toward 10, with accelSpeed 5 and a step of
                // 0.02, the first step gives 1.
                speed = Mathf.Lerp(speed, targetSpeed, Time.fixedDeltaTime * accelSpeed);
                rb2d.velocity = new Vector2(velocity.x * speed, velocity.y * speed);
                // When rotation is free, it turns by speed degrees each step.
                if (!rb2d.freezeRotation) rb2d.MoveRotation(rb2d.rotation + speed);
            }

            fired = true;
        }

        if(parachuteMove && forceEnd && forceMode == ForceMode2D.Impulse)
        {
            if (rb2d.velocity.y < 0)
            {
                // Halves gravity on each falling step, down to 0.1: 1, 0.5, 0.25, 0.125, 0.1.
                rb2d.gravityScale = Mathf.Max(rb2d.gravityScale * 0.5f, 0.1f);

                // Takes 3 percent off horizontal speed each step and limits the fall to
                // minVelocityY.
                rb2d.velocity = new Vector2(
                    rb2d.velocity.x * 0.97f,
                    Mathf.Clamp(rb2d.velocity.y, minVelocityY, rb2d.velocity.y)
                );
            }
        }
    }
    
    public void InitiateWeapon(bool _freezeRotation, float _speed, float _targetSpeed, float _accelSpeed, Vector2 _velocity, ForceMode2D _forceMode, bool _parachuteMove) {
        // Does nothing if called before Start has fetched the rigidbody.
        if (rb2d)
        {
            rb2d.freezeRotation = _freezeRotation;
            speed = _speed;
            targetSpeed = _targetSpeed;
            accelSpeed = _accelSpeed;
            velocity = _velocity;
            forceMode = _forceMode;
            parachuteMove = _parachuteMove;
            ready = true;
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (StageMngr.FreezingOthers) return;

        if (fired && !grounded)
        {
            string objTag = collider.tag.ToLower();

            if (objTag == "player")
            {
                // A super player, or one inside an enemy box, is not harmed.
                if (!Player.IsSuper && !Player.IsInEnemyBox)
                {
                    PlayerController.instance.Dead();
                    Destroy(this.gameObject);
                }
            }
            if (objTag == "ground" || objTag == "platform")
            {
                // Surfaces on a bouncer layer do not destroy it.
                if (!collider.gameObject.layer.Included(GameMngr.BouncerLayer))
                {
                    if (!dontDestroyOnStool || (dontDestroyOnStool && !collider.transform.HasComponent<StoolController>()))
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
            if (objTag == "enemy")
            {
                if (collider.gameObject.Equals(Player.GrabObject))
                {
                    Player.GoShoot(ShootOption.drop);

                    EnemyContoller hitEnemy = collider.GetComponent<EnemyContoller>();
                    // -1 when the projectile is right of the enemy, otherwise 1.
                    hitEnemy.KillNomalX = (transform.position.x - hitEnemy.transform.position.x) > 0 ? -1 : 1;
                    hitEnemy.TakeDamage(transform.tag.ToLower(), hitEnemy.enemyPower);

                    Destroy(gameObject);
                }
                if (collider.transform.HasComponent<EnemyPlatform>())
                {
                    Destroy(this.gameObject);
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        if (StageMngr.FreezingOthers) return;

        // Leaving walkable ground ends the spawn overlap, so triggers are handled from then on.
        if (collider.gameObject.layer.Included(GameMngr.WalkableLayer))
        {
            if (grounded) { grounded = false; }
        }
    }
}
