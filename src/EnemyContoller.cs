/*
 * Drives one 2D enemy through a state machine held in enemyState, with inspector flags and an
 * EnemyMovingType choosing its behaviour. Update does the sensing: freeze and culling checks,
 * ground and enemy-underfoot tests, player approach, wall and hit boxes, stool riding, and the
 * countdown timers. FixedUpdate turns the current state into motion through GoMove, GoAttack or
 * the thrown branch. Collision callbacks sort each contact into a side and action in
 * GoCollisionAction, which leads to TakeDamage and KillEnemy, to a grab or to ThrowEnemy.
 * Coroutines for attacking, jumping, going underground, periodic sound and transforming wait on
 * timers and flags that Update and the small setter methods advance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static GameMngr;

/// <summary>
/// Sprite, box collider and animator are guaranteed, but Rigidbody2D is only looked up in Start and
/// GrabEnemy can destroy it, which is why several paths test rb2d before using it.
/// </summary>
[RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider2D))]
[RequireComponent(typeof(Animator))]
[SelectionBase]
public class EnemyContoller : MonoBehaviourExtend
{
    /// <summary>
    /// fly skips the wall, hit and slope-turn checks; attack makes Start collect weapon positions
    /// that StartAttack fires from.
    /// </summary>
    public enum EnemyType
    {
        walking, attack, fly
    }

    /// <summary>
    /// sequentially spawns, launches and waits nextBulletInterval for each weapon in turn;
    /// atSameTime spawns every bullet first and launches them together once all report started.
    /// </summary>
    public enum WeaponFireType
    {
        sequentially, atSameTime
    }

    /// <summary>
    /// When the spawner is a group spawn, its position replaces this enemy's as the origin for the
    /// approach and sound distance checks; a kill by the player weapon also sets its DontRespawn.
    /// </summary>
    private EnemySpawner mySpawner; public EnemySpawner MySpawner
    {
        get { return mySpawner; }
        set { mySpawner = value; }
    }
    /// <summary>
    /// Set and cleared by HitCheckStool. While set, GoMove adds the stool's velocity, the canThrow
    /// state copies it outright, and KillEnemy keeps interpolation and collider materials
    /// unchanged.
    /// </summary>
    [SerializeField]
    private StoolController stoolStepOn; public StoolController StoolStepOn
    {
        get { return stoolStepOn; }
        set { stoolStepOn = value; }
    }
    /// <summary>
    /// Recomputed every Update from a circle of groundRadius at groundCheck against WalkableLayer.
    /// </summary>
    private bool grounded;
    /// <summary>
    /// A collider just below the feet on EnemyCanGetOnLayer, never this object itself; landing code
    /// treats it the same as grounded.
    /// </summary>
    private Collider2D onOthers;

    public Transform groundCheck;
    public Transform hitCheck;
    public Transform propeller;
    public Transform deadPop;

    /// <summary>
    /// Optional second collider. Its half height is added to enemyHeight, GoMove tests its leading
    /// edge for footing, and OnTriggerEnter2D only reacts to a thrown enemy's foot collider.
    /// </summary>
    public Collider2D footCollider;
    /// <summary>
    /// True when HitCheck found a blocking collider in front; walk, pingpongH and pingpongGround
    /// turn around on it.
    /// </summary>
    private bool hitOther;

    /// <summary>
    /// Scales the hit box height from the body collider height; the box width is fixed at 20% of
    /// the collider width.
    /// </summary>
    public float hitCheckHeightMtplr;

    public float groundRadius = .2f;

    private Vector3 hitCheckBoxSize = Vector3.zero;

    private RaycastHit2D hitSlopeF, hitSlopeB, hitSlopeV;

    /// <summary>
    /// Half the body collider width; the length of the three slope rays cast from groundCheck.
    /// </summary>
    private float hitSlopeLength;

    /// <summary>
    /// Only written while canClimbSlope is on; while true HitCheckWalkable leaves out its fourth,
    /// lower ray.
    /// </summary>
    private bool onSlope;

    [SerializeField]
    private EnemyState enemyState; public EnemyState State
    {
        get { return enemyState; }
    }

    public EnemyType enemyType;
    public EnemyDeadType enemyDeadType;

    /// <summary>
    /// Number of extra lives one thrown run can award. PlayThrownEnemyHitSound grants a life for
    /// hit counts 8 through 7 + this value, so 5 gives lives on hits 8 to 12 and none after.
    /// </summary>
    [Min(5)]
    public int enemy1upLimit = 5;
    /// <summary>
    /// Serves as remaining health and as the point value used when terrain or another enemy kills
    /// it; passing an enemy's own enemyPower to its TakeDamage brings it below 1 in a single call.
    /// </summary>
    public int enemyPower = 1;

    /// <summary>
    /// Knockback launch on death; the x part is multiplied by killNomalX so the body flies away
    /// from the hit.
    /// </summary>
    private Vector2 deadFallDownVelocity = new Vector2(2, 5);
    public float deadTorque;

    /// <summary>
    /// The setter keeps only the sign: -0.3 becomes -1, while 0 and 0.4 both become 1. The
    /// collision code writes the field directly, so there it can hold the raw contact normal x.
    /// </summary>
    private float killNomalX; public float KillNomalX
    {
        set { killNomalX = value < 0f ? -1 : 1; }
    }
    /// <summary>
    /// Set when the player weapon hits a thrown canThrow enemy; KillEnemy then gives it an impulse
    /// of playerWeaponBounceForce with x signed by killNomalX.
    /// </summary>
    private bool playerWeaponBounceOn;
    public Vector2 playerWeaponBounceForce = new Vector2(2f, 2f);

    /// <summary>
    /// Prefab spawned by TransformToOtherEnemy. transformed and wasFormerFlying are written on the
    /// new instance before its Start runs, and Start reads them there.
    /// </summary>
    public GameObject transformToPrefab;
    private bool transformed;
    private bool wasFormerFlying;
    /// <summary>
    /// Ground collider overlapping a just-transformed former flyer; while set, Update skips wall
    /// checks and GoMove keeps the physics velocity.
    /// </summary>
    private Collider2D hitGroundMiddle;

    public EnemyState initState;

    public bool canClimbSlope = true;
    public bool isPlayerWeaponAffect = true;
    private bool playSoundEfx = true;
    /// <summary>
    /// State entered while the player is within playerApproachDistance: move (running FirstMove the
    /// first time), attack, or thrown, which makes a canThrow enemy kick itself forward.
    /// </summary>
    public EnemyState playerApproachState;
    /// <summary>
    /// Per-axis window; a zero component disables that axis. When absApproachDistance is false the
    /// x value is signed, as traced in CheckPlayerApproach.
    /// </summary>
    public Vector2 playerApproachDistance;
    /// <summary>
    /// Zero on both axes means sound effects always play unless muted; otherwise CheckPlaySoundEfx
    /// allows them only inside this per-axis window.
    /// </summary>
    public Vector2 soundEfxDistance;
    /// <summary>
    /// A nonzero value is an offset from the position at move start and becomes the flight vertex;
    /// zero makes FirstMove use the player's position at that moment.
    /// </summary>
    public Vector2 fixedFlyVertext;
    public bool absApproachDistance;

    [SerializeField]
    private bool facingLeft = true; public bool IsFacingLeft
    {
        get { return facingLeft; }
    }
    /// <summary>
    /// Only FlipY changes it; GoMove multiplies vertical velocity by 1 while true and -1 while
    /// false.
    /// </summary>
    private bool facingUp = true;
    /// <summary>
    /// -1 when facing left, 1 when facing right; used to aim rays, thrown speed and kick
    /// directions.
    /// </summary>
    public float FacingDir
    {
        get { return facingLeft ? -1f : 1f; }
    }
    public bool activePropeller;
    public bool triggerEnemy;
    public bool startFacingRight;
    /// <summary>
    /// Skips the wall and hit checks in Update; combined with canRideStool it turns on stool
    /// riding.
    /// </summary>
    public bool onGroundStatic;
    public bool canRideStool;
    public bool flipGround;
    public bool dontFlipOnBreakableBlock;
    public bool hurtAni;
    public bool deadPopAni;
    public bool bounceTop;
    public bool hasSlideJoint;
    public bool canGrabbed;
    /// <summary>
    /// Makes Update count actionTimer down while visible and call GoTransform when it drops below
    /// zero; TakeDamage restarts the count.
    /// </summary>
    public bool transformIntervally;
    public bool transformedAni;
    public bool expandHitCheckRay;
    public bool destroyParent;
    public bool muteSoundEfx;

    [Header("MoveOption")]
    public float moveSpeed = 1f;
    public EnemyMovingType enemyMovingType;
    /// <summary>
    /// Base velocity per axis before moveSpeed. GoMove applies facing through a sign, so a leftward
    /// walker needs a negative x here; see the worked case in GoMove.
    /// </summary>
    public Vector2 enemyVelocity;
    public float holdingPlayerSpeed;
    /// <summary>
    /// When nonzero, GoMove raises any lower vertical velocity to this value before the facing sign
    /// is applied.
    /// </summary>
    public float minVelocityY;
    /// <summary>
    /// Only y is read: the vertical travel from the last turning point before pingpongV reverses.
    /// </summary>
    public Vector2 pingpongDistance = Vector2.zero;
    public float pingpongHoldTime;
    private float pingpongHoldTimer;
    /// <summary>
    /// Horizontal turning points for pingpongH. FirstMove moves them under the enemy's parent so
    /// they stay in place while the enemy moves.
    /// </summary>
    public Transform movePointL;
    public Transform movePointR;
    /// <summary>
    /// Horizontal gap to the player below which a followPlayer enemy will not turn to face them.
    /// </summary>
    public float followPlayerMargin = 1f;
    /// <summary>
    /// Per-axis distance from the player past which the enemy stops simulating, or is destroyed if
    /// thrown; zero on both axes turns this off.
    /// </summary>
    public Vector2 destroyDistance;
    public EnemyState destroyState;
    /// <summary>
    /// Seconds after death, measured from deadTime, before Update destroys the object or its
    /// parent.
    /// </summary>
    public float deadbodyStayTime = .5f;
    private float deadTime;

    [Header("Speed-up for UnderGround Enemy")]
    public float groundStayTime;
    public float fallDownGravityMultiplier;
    /// <summary>
    /// Shared pause length: attack cooldown, pause after a jump, time spent going back underground,
    /// and the periodic transform delay.
    /// </summary>
    public float actionInterval;
    private float actionTimer;
    public float soundInterval;
    private float soundTimer;
    private bool soundTriggered;
    public AudioClip periodicSound;
    /// <summary>
    /// Gravity scale captured in Start; fallDownAndWalk restores it on landing after StartFallDown
    /// has multiplied it.
    /// </summary>
    private float gravityScaleOnGround;
    private bool moveStarted;
    private float moveStartTime;
    /// <summary>
    /// Seconds spent in the move state, reset to zero in any other state; both parabolic flights
    /// read it.
    /// </summary>
    private float moveAccTime;
    private Vector3 moveStartPos;
    private Vector3 moveStartPlayerPos;
    private bool usefixedflyVertext;
    private Vector3 flyVertext;
    private float groundStayTimer;
    /// <summary>
    /// Set by Land; while true Update counts groundStayTimer down for the underground go-back loop.
    /// </summary>
    private bool landed;
    private bool jumpStarted;
    private bool readyToJump;
    /// <summary>
    /// While true GoMove zeroes velocity; the pingpong cases set it whenever pingpongHoldTimer is
    /// running.
    /// </summary>
    private bool pauseMove;

    [Header("Collision Settings")]
    public bool offCollisionAction;
    /// <summary>
    /// Action per contact side, read by GoCollisionAction. KillEnemy's canThrow branch sets all
    /// four to throwEnemy; ThrowEnemy sets top to killEnemy and the rest to killPlayer.
    /// </summary>
    public EnemyActionType collisionActionTop;
    public EnemyActionType collisionActionRight;
    public EnemyActionType collisionActionLeft;
    public EnemyActionType collisionActionBottom;

    /// <summary>
    /// x is the constant horizontal speed while thrown; y is added as an upward force every physics
    /// step.
    /// </summary>
    public Vector2 thrownSpeed;
    private int thrownHitCount;
    [HideInInspector]
    public float requiredKillEnemyImpulseNomal;
    [HideInInspector]
    public float requiredKillEnemyImpulseTangenet;
    /// <summary>
    /// Instance id of the last contact, so OnCollisionEnter2D ignores repeat enters from the same
    /// object until OnCollisionExit2D or a grab clears it; for the player the parent transform's id
    /// is stored.
    /// </summary>
    private int collisionColliderId;
    private bool grabbed;
    /// <summary>
    /// Once a super player has hit it, this stays true; TakeDamage then skips the hurt animation
    /// and kills the enemy outright.
    /// </summary>
    private bool superPlayerHitEnemy;
    /// <summary>
    /// Lets TakeDamage reduce a notDead enemy's power for non-weapon killers; each new collision
    /// clears it, and crush or swallow cases set it.
    /// </summary>
    private bool canKillNotDead;
    private string collisionDirection = string.Empty;

    [Header("Attack Setting")]
    public WeaponFireType weaponFireType;

    /// <summary>
    /// Filled once in Start from active children tagged weaponpos that carry EnemyWeaponPos.
    /// </summary>
    private List<EnemyWeaponPos> attackWeaponPos = new List<EnemyWeaponPos>();

    /// <summary>
    /// True from StartAttack's start; CheckPlayerApproach clears it and sets idle when the player
    /// leaves, which also ends the attack loop.
    /// </summary>
    private bool attacking;
    /// <summary>
    /// Raised by FireBullet and cleared after each volley; StartAttack waits on it after triggering
    /// the Attack animation.
    /// </summary>
    private bool fireBullet;
    private bool approached;
    /// <summary>
    /// Makes the GroundThrough trigger fire once per surfacing; StartGroundBackAndForth clears it
    /// before the next one.
    /// </summary>
    private bool groundThroughTriggered;

    /// <summary>
    /// Body size captured in Start, including the half foot collider in the height; used for the
    /// embedded-in-ground overlap boxes.
    /// </summary>
    private float enemyWidth;
    private float enemyHeight;

    /// <summary>
    /// Body type saved before a magic-pot launch forces Dynamic; restored when Update sees the
    /// enemy land.
    /// </summary>
    private RigidbodyType2D beforeBodyType;

    #region Others
    /// <summary>
    /// Set when a grabbed enemy is thrown. Update turns collisions with the player back on once the
    /// player is outside its catch radius, and KillEnemy's canThrow branch does nothing while it is
    /// set.
    /// </summary>
    private bool rightBeforethrown;
    public bool IsStaticBody
    {
        get { return staticBodyEnemy; }
    }
    public bool IsCanAbsorbEnemy
    {
        get { return canAbsorbEnemy; }
    }
    public bool RightBeforethrown
    {
        get { return rightBeforethrown; }
    }
    /// <summary>
    /// While true, Update and FixedUpdate stop after the landing check, so the launch arc from
    /// Start is left to physics.
    /// </summary>
    private bool fromMagicPot;
    public bool FromMagicPot
    {
        get { return fromMagicPot; }
        set { fromMagicPot = value; }
    }
    private Vector2 magicPotSpawnForce;
    public Vector2 MagicPotSpawnForce
    {
        set { magicPotSpawnForce = value; }
    }
    [HideInInspector]
    public MagicPotController myMagicPot;
    [HideInInspector]
    public bool isHoldingPlayer;
    /// <summary>
    /// While true HitCheck ignores whatever is in front.
    /// </summary>
    private bool absorbing;
    public bool Absorbing
    {
        get { return absorbing; }
        set { absorbing = value; }
    }
    /// <summary>
    /// Set in Start when a StaticBodyTrigger is present; canAbsorbEnemy copies that component's
    /// absorbEnemy flag.
    /// </summary>
    private bool staticBodyEnemy;
    private bool canAbsorbEnemy;
    /// <summary>
    /// Makes GoDisactive run only once after the player reaches the ending stone.
    /// </summary>
    private bool disactived;

    #endregion

    #region Components
    private Animator anim;
    private Animator anim_prop;
    private Animator anim_deadPop;
    private Rigidbody2D rb2d;
    public Rigidbody2D Rb2d
    {
        get { return rb2d; }
        set { rb2d = value; }
    }
    private BoxCollider2D bc2d; public Collider2D BodyCollider
    {
        get { return bc2d; }
    }
    private SpriteRenderer sprd;
    #endregion

    #region Extend-Methodes
    public bool Grabbed
    {
        get { return grabbed; }
    }
    public bool CanKillNotDead
    {
        get { return canKillNotDead; }
        set { canKillNotDead = value; }
    }
    public Vector2 Velocity
    {
        get { return rb2d.velocity; }
        set { rb2d.velocity = value; }
    }
    /// <summary>
    /// Write-only helpers that replace one velocity axis and keep the other.
    /// </summary>
    public float SetVelocityX
    {
        set { rb2d.velocity = new Vector2(value, rb2d.velocity.y); }
    }
    public float SetVelocityY
    {
        set { rb2d.velocity = new Vector2(rb2d.velocity.x, value); }
    }
    /// <summary>
    /// Uses the default ForceMode2D, a continuous force.
    /// </summary>
    public void AddForce(Vector2 velocity)
    {
        rb2d.AddForce(velocity);
    }
    public void AddForce(Vector2 velocity, ForceMode2D forceMode)
    {
        rb2d.AddForce(velocity, forceMode);
    }

    /// <summary>
    /// Releases the magic pot slot and the player's slide joint, the same release KillEnemy does,
    /// so destroying a holding enemy without killing it still frees the player.
    /// </summary>
    private void OnDestroy()
    {
        if (myMagicPot)
        {
            myMagicPot.SpawnedEnemyKilled();
        }
        if (isHoldingPlayer)
        {
            if (Player.ConnectedSlideJoint.playerMask)
            {
                Player.ConnectedSlideJoint.SetActivePlayerMask(false);
            }
            Player.ConnectedSlideJoint.DisconnectSlideJoint();
        }
    }
    #endregion

    private void Start()
    {
        // Components are fetched first because the size, hit box and slope values below all read
        // the collider bounds.
        anim = GetComponent<Animator>();
        rb2d = GetComponent<Rigidbody2D>();
        bc2d = GetComponent<BoxCollider2D>();
        sprd = GetComponent<SpriteRenderer>();

        enemyWidth = BodyCollider.bounds.size.x;
        // Example: a body 1.0 tall and a foot collider 0.2 tall (extents 0.1) give enemyHeight
        // 1.1.
        enemyHeight = BodyCollider.bounds.size.y + (footCollider ? footCollider.bounds.extents.y : 0f);

        // Flipping here, before anything reads facingLeft, makes the first rays and velocities
        // point right.
        if (startFacingRight) FlipX();
        if (propeller)
        {
            propeller.gameObject.SetActive(activePropeller && propeller);
        }
        if (activePropeller && propeller)
        {
            anim_prop = propeller.GetComponent<Animator>();
            anim_prop.SetAnimFreezing(false);
            // The propeller plays its Fly animation only for vertical ping-pong movers.
            anim_prop.SetBool("Fly", enemyMovingType == EnemyMovingType.pingpongV);
        }
        if (deadPopAni && deadPop)
        {
            anim_deadPop = deadPop.GetComponent<Animator>();
            anim_deadPop.SetAnimFreezing(false);
        }

        enemyState = initState;
        if (enemyState == EnemyState.canThrow)
        {
            anim.SetFloat("ThrowSpeed", .1f);
        }

        // Example: a 1×1 body with hitCheckHeightMtplr 0.5 gives a hit box 0.2 wide and 0.5 tall
        // at hitCheck.
        hitCheckBoxSize = new Vector3(bc2d.bounds.size.x * .2f, bc2d.bounds.size.y * hitCheckHeightMtplr);
        hitSlopeLength = bc2d.bounds.extents.x;

        gravityScaleOnGround = rb2d.gravityScale;

        anim.SetAnimFreezing(false);

        // Starts as true only when not muted and no sound distance is set; otherwise
        // CheckPlaySoundEfx decides every frame.
        playSoundEfx = !muteSoundEfx && soundEfxDistance == Vector2.zero;

        if (enemyType == EnemyType.attack)
        {
            foreach (Transform child in transform)
            {
                if (child.tag.ToLower() == "weaponpos" && child.gameObject.activeSelf && child.HasComponent<EnemyWeaponPos>())
                {
                    var w = child.GetComponent<EnemyWeaponPos>();
                    // Weapon velocity is mirrored once here by LocalScaleXNomal, so it follows the
                    // facing at spawn, not later flips.
                    w.velocity = w.velocity * LocalScaleXNomal;
                    attackWeaponPos.Add(w);
                }
            }
        }
        // Underground movers start with the body collider off; OutOfGround turns it back on, and
        // the go-back type makes it a trigger.
        if (enemyMovingType == EnemyMovingType.throughGroundAndWalk ||
            enemyMovingType == EnemyMovingType.throughGroundAndGoback)
        {
            anim.SetBool("UndergroundEmeny", true);
            groundStayTimer = groundStayTime;
            bc2d.enabled = false;
            if (enemyMovingType == EnemyMovingType.throughGroundAndGoback)
            {
                bc2d.isTrigger = true;
            }
        }
        else
        {
            anim.SetBool("UndergroundEmeny", false);
        }

        // These types wait as static bodies: StartFallDown later makes the fallers dynamic, and
        // the parabolic flyers are made kinematic in GoMove.
        if (enemyMovingType == EnemyMovingType.fallDownAndWalk ||
            enemyMovingType == EnemyMovingType.fallDown ||
            enemyMovingType == EnemyMovingType.flyParabolic ||
            enemyMovingType == EnemyMovingType.flyParabolicReverse)
        {
            rb2d.bodyType = RigidbodyType2D.Static;
            if (enemyMovingType == EnemyMovingType.fallDownAndWalk ||
                enemyMovingType == EnemyMovingType.fallDown)
            {
                anim.SetBool("FallDownEnemy", true);
                rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            }
            anim.SetBool("Sleep", true);
        }
        usefixedflyVertext = fixedFlyVertext != Vector2.zero;

        if (enemyMovingType == EnemyMovingType.pingpongV)
        {
            rb2d.bodyType = RigidbodyType2D.Kinematic;
        }
        // A StaticBodyTrigger marks an enemy that thrown enemies crash into; absorbEnemy sets
        // whether it swallows them instead.
        staticBodyEnemy = HasComponent<StaticBodyTrigger>(transform);
        canAbsorbEnemy = staticBodyEnemy ? transform.GetComponent<StaticBodyTrigger>().absorbEnemy : false;
        if (transformIntervally) actionTimer = actionInterval;

        // transformed is written by the enemy this one replaced, before this Start runs.
        if (transformed && transformedAni)
        {
            anim.SetBool("Transformed", true);
            enemyState = EnemyState.transformed;
        }
        if (transformed && wasFormerFlying)
        {
            // A former flyer that lands inside terrain checks a box from its bottom centre, the
            // width of its body and enemyHeight tall, against FlatWalkableLayer.
            hitGroundMiddle = Physics2D.OverlapBox(new Vector2(bc2d.bounds.center.x, bc2d.bounds.min.y), new Vector2(bc2d.bounds.size.x, enemyHeight), 0f, FlatWalkableLayer);
            if (hitGroundMiddle)
            {
                StartCoroutine(CheckInMiddleOfGround());
            }
        }
        if (fromMagicPot)
        {
            // Faces the launch direction, switches to a continuous dynamic body and pushes with
            // the spawn force. storedVelocity is seeded so a freeze in the first frames restores
            // the launch speed.
            FlipX(magicPotSpawnForce.normalized.x > 0f ? Vector2.right : Vector2.left);
            beforeBodyType = rb2d.bodyType;
            rb2d.bodyType = RigidbodyType2D.Dynamic;
            rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rb2d.AddForce(magicPotSpawnForce, ForceMode2D.Impulse);
            storedVelocity = magicPotSpawnForce;
            // A zero window means both axes are ignored, so CheckPlayerApproach treats the player
            // as always in range.
            playerApproachDistance = Vector2.zero;
        }
    }

    private void OnDrawGizmos()
    {
        if (bc2d)
        {
            Gizmos.color = Color.red;
            // The box drawn matches the onOthers check width, but at groundCheck rather than 0.09
            // below it.
            Gizmos.DrawWireCube(groundCheck.position, new Vector2(bc2d.bounds.size.x, skinWidth));
        }
    }

    /// <summary>
    /// Turns off both colliders and ignores collisions with the overlapped collider, and with a
    /// block's parent too. Ground-layer overlaps kill it as a platform crush; other overlaps are
    /// waited out before the colliders come back on.
    /// </summary>
    private IEnumerator CheckInMiddleOfGround()
    {
        if (transformed && hitGroundMiddle)
        {
            bc2d.enabled = false;
            footCollider.enabled = false;
            gameObject.IgnoreCollisions2D(hitGroundMiddle, true);
            if (hitGroundMiddle.transform.HasComponent<BlockController>())
            {
                gameObject.IgnoreCollisions2D(hitGroundMiddle.transform.parent.gameObject, true);
            }

            if (hitGroundMiddle.gameObject.layer.Included(GroundLayer))
            {
                // notDead enemies are made killable so the crush damage counts.
                if (enemyDeadType == EnemyDeadType.notDead)
                {
                    canKillNotDead = true;
                }
                TakeDamage("platform", enemyPower);
                yield break;
            }
            // Waits until a box centred half a body height above the pivot, full width and 1.2
            // bodies tall, no longer touches FlatWalkableLayer.
            yield return new WaitWhile(() => Physics2D.OverlapBox(new Vector2(transform.position.x, transform.position.y + enemyHeight * .5f), new Vector2(enemyWidth, enemyHeight * 1.2f), 0f, FlatWalkableLayer));
            bc2d.enabled = true;
            footCollider.enabled = true;
            gameObject.IgnoreCollisions2D(hitGroundMiddle, false);
            if (hitGroundMiddle.transform.HasComponent<BlockController>())
            {
                gameObject.IgnoreCollisions2D(hitGroundMiddle.transform.parent.gameObject, false);
            }
            hitGroundMiddle = null;
        }
    }

    /// <summary>
    /// The order matters: freezing, death timing, culling, sensing, approach, wake-up, throw
    /// release, wall checks, stool riding, magic-pot landing, then timers, and later steps read
    /// what earlier ones set this frame.
    /// </summary>
    private void Update()
    {
        if (StageMngr)
        {
            anim.SetAnimFreezing(StageMngr.FreezingOthers);
            anim_deadPop.SetAnimFreezing(StageMngr.FreezingOthers);
            if (StageMngr.FreezingOthers)
            {
                return;
            }
        }

        if (enemyState == EnemyState.dead)
        {
            // The nested if has no braces, so the brake applies only to airborne fallers. It adds
            // 70% of gravity back each frame: with gravity -9.81 and scale 1 the body gains 6.87
            // upward per second, leaving a net fall acceleration of about 2.94.
            if (!grounded && !onOthers)
            if (enemyMovingType == EnemyMovingType.fallDown || enemyMovingType == EnemyMovingType.fallDownAndWalk)
            {
                rb2d.velocity += Vector2.up * Physics2D.gravity.y * rb2d.gravityScale * -.7f * Time.deltaTime;
            }
            if (Time.time - deadTime > deadbodyStayTime)
            {
                if (destroyParent)
                {
                    Destroy(transform.parent.gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            return;
        }
        // Reaching the ending stone shuts down every live enemy once, through GoDisactive.
        if (Player && Player.TouchEndingStone && !disactived)
        {
            GoDisactive();
        }
        bool faraway = false;
        if (rb2d && destroyDistance.sqrMagnitude > 0f)
        {
            // Each axis is checked on its own: with destroyDistance (10, 6), a player 11 units
            // away horizontally counts as far away even at the same height.
            faraway = Mathf.Abs(transform.position.x - PlayerPosition.x) > destroyDistance.x ||
                    Mathf.Abs(transform.position.y - PlayerPosition.y) > destroyDistance.y;
            if (faraway && rb2d.simulated)
            {
                // anystate matches any state; otherwise only the chosen state is culled.
                if (destroyState == EnemyState.anystate || enemyState == destroyState)
                {
                    if (enemyState == EnemyState.thrown)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        // Far enemies are paused rather than destroyed, and the early return skips
                        // the rest of Update; the block below wakes them when the player comes
                        // back.
                        rb2d.Sleep();
                        rb2d.simulated = false;
                        anim.speed = 0f;
                    }
                    return;
                }
            }
            if (!faraway && !rb2d.simulated)
            {
                rb2d.simulated = true;
                rb2d.WakeUp();
                anim.speed = 1f;
            }
        }

        grounded = Physics2D.OverlapCircle(groundCheck.position, groundRadius, WalkableLayer);
        // Checks a strip 0.09 below groundCheck, the body's width and skinWidth tall, for
        // something this enemy can stand on.
        Vector2 onOthersCheckPos = new Vector2(groundCheck.position.x, groundCheck.position.y - 0.09f);
        onOthers = Physics2D.OverlapBox(onOthersCheckPos, new Vector2(bc2d.bounds.size.x, skinWidth), 0f, EnemyCanGetOnLayer);
        if (onOthers && onOthers.gameObject.GetInstanceID() == gameObject.GetInstanceID()) onOthers = null;
        anim.SetBool("Ground", grounded || onOthers);

        if (soundEfxDistance != Vector2.zero)
        {
            CheckPlaySoundEfx();
        }
        CheckPlayerApproach();

        // Enemies left in sleep by the jump or underground coroutines, or by initState, wake to
        // idle only once on screen and not culled.
        if (!faraway && sprd.isVisible && enemyState == EnemyState.sleep)
        {
            enemyState = EnemyState.idle;
        }

        if (rightBeforethrown)
        {
            // A super player gets a wider catch radius, 1.5 against 0.65, before collisions with
            // the player are turned back on.
            float range = Player.IsSuper ? 1.5f : 0.65f;
            bool canCatchMe = Physics2D.OverlapCircle(transform.position, range, PlayerLayer);
            if (!canCatchMe)
            {
                gameObject.IgnoreCollisions2DWithChildren(Player.gameObject, false);
                rightBeforethrown = false;
            }
        }

        // Ground walkers check for walls and blockers only while free, not grabbed, not riding a
        // stool, with the body collider on and not embedded.
        if (enemyType != EnemyType.fly && !grabbed && !onGroundStatic && bc2d.enabled && !hitGroundMiddle)
        {
            HitCheckWalkable();
            if (hitCheck)
            {
                HitCheck();
            }
        }

        if (onGroundStatic && canRideStool)
        {
            float distance = 0f;
            HitCheckStool(ref distance);
            if (stoolStepOn)
            {
                HitCheckGroundStuck();
                // Moves with the stool's per-frame displacement. A gap over 0.05 is closed at
                // once: a distance of -0.1 from HitCheckStool moves the enemy down 0.1.
                Vector2 stoolSpeed = stoolStepOn.Rb2dVelocity * Time.deltaTime;
                if (Mathf.Abs(distance) > 0.05f)
                {
                    stoolSpeed += Vector2.up * distance;
                }
                transform.Translate(stoolSpeed);
            }
        }

        if (fromMagicPot)
        {
            // This local is not the landed field; it only decides whether the magic-pot launch has
            // ended this frame.
            bool landed = false;
            if (grounded || onOthers)
            {
                landed = true;
            }
            else
            {
                // Landing on the spawner itself counts once the enemy is no longer rising.
                var magicSpawner = Physics2D.OverlapCircle(groundCheck.position, groundRadius, EnemySpawnerLayer);
                if (magicSpawner)
                {
                    if (rb2d.velocity.y <= 0f)
                    {
                        landed = true;
                    }
                }
            }
            if (landed)
            {
                rb2d.bodyType = beforeBodyType;
                rb2d.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
                fromMagicPot = false;
            }
        }

        if (fromMagicPot)
        {
            return;
        }

        if (enemyState == EnemyState.move)
        {
            moveAccTime += Time.deltaTime;
        }
        else
        {
            moveAccTime = 0f;
        }

        if (landed)
        {
            groundStayTimer -= Time.deltaTime;
        }

        // These timers only run while the sprite is visible, so coroutines waiting on them stall
        // while the enemy is off screen.
        if (actionTimer > 0f && sprd.isVisible)
        {
            actionTimer -= Time.deltaTime;
        }

        if (soundTimer > 0f && sprd.isVisible)
        {
            soundTimer -= Time.deltaTime;
        }

        if (pingpongHoldTimer > 0f)
        {
            pingpongHoldTimer -= Time.deltaTime;
        }

        // A periodic transform fires once the timer passes below zero. TakeDamage restarts the
        // timer, so hits delay it; it is cleared here so the transform starts only once.
        if (transformIntervally && actionTimer < 0f)
        {
            actionTimer = 0f;
            GoTransform();
        }
    }

    /// <summary>
    /// Casts three rays 0.35 long from the leading edge, inset by skinWidth: near the top, the
    /// centre and the bottom, plus an optional fourth below the body. The first hit in that order
    /// supplies the collider and normal. Thrown enemies act on blocks and crystal switches; turning
    /// happens only for non-ground layers unless flipGround is set.
    /// </summary>
    private void HitCheckWalkable()
    {
        float x = facingLeft ? bc2d.bounds.min.x + skinWidth : bc2d.bounds.max.x - skinWidth;

        Vector2 origin1 = new Vector2(x, bc2d.bounds.max.y - 0.05f),
                origin2 = new Vector2(x, bc2d.bounds.center.y),
                origin3 = new Vector2(x, bc2d.bounds.min.y);
        Vector2 dir = Vector2.right * FacingDir;
        float distance = 0.35000002f;

        var h1 = Physics2D.Raycast(origin1, dir, distance, FlatWalkableLayer);
        var h2 = Physics2D.Raycast(origin2, dir, distance, FlatWalkableLayer);
        var h3 = Physics2D.Raycast(origin3, dir, distance, FlatWalkableLayer);
        RaycastHit2D h4 = new RaycastHit2D();

        if (expandHitCheckRay && !onSlope)
        {
            // Example: a body with bottom 0, extents.y 0.5 and skinWidth 0.02 casts the extra ray
            // at y = -0.48, catching low steps while not on a slope.
            var origin4 = new Vector2(x, bc2d.bounds.min.y - (bc2d.bounds.extents.y - skinWidth));
            h4 = Physics2D.Raycast(origin4, dir, distance, FlatWalkableLayer);
        }

        if (h1 || h2 || h3 || h4)
        {
            Collider2D col = h1 ? h1.collider : h2 ? h2.collider : h3 ? h3.collider : h4.collider;
            collisionColliderId = col.GetInstanceID();
            if (enemyState == EnemyState.thrown)
            {
                if (col.transform.HasComponent<BlockController>())
                {
                    BlockController block = col.transform.GetComponent<BlockController>();
                    block.TouchBlock(transform.tag.ToLower(), grabbed, playSoundEfx);
                    // A thrown enemy passes through a block it can break without turning, when
                    // dontFlipOnBreakableBlock is on.
                    if (dontFlipOnBreakableBlock && block.CanEnemyBreak) return;
                }
                if (col.transform.HasComponent<RevivalBallSwitch>())
                {
                    col.transform.GetComponent<RevivalBallSwitch>().TouchCrystalBall();
                }
            }
            if (!col.gameObject.layer.Included(GroundLayer) || flipGround)
            {
                if (enemyState == EnemyState.thrown)
                {
                    FlipThrownEnemy(h1 ? h1.normal : h2 ? h2.normal : h3 ? h3.normal : h4.normal);
                }
                else if (rb2d.velocity.y > -.2f && enemyMovingType != EnemyMovingType.followPlayer)
                {
                    FlipX();
                }
            }
        }
    }

    /// <summary>
    /// Updates hitOther from a box at hitCheck on EnemyHitLayer. Another enemy does not block when
    /// it is grabbed (unless this one is static), follows the player, or is thrown. Non-enemy
    /// blockers bounce a thrown enemy back as if a wall faced it.
    /// </summary>
    private void HitCheck()
    {
        Collider2D hit = Physics2D.OverlapBox(hitCheck.position, hitCheckBoxSize, 0f, EnemyHitLayer);
        if (hit != null && !absorbing)
        {
            if (hit.gameObject.GetInstanceID() == gameObject.GetInstanceID())
            {
                hit = null;
                return;
            }
            if (hit.gameObject.HasComponent<EnemyContoller>())
            {
                var otherEnemy = hit.GetComponent<EnemyContoller>();
                bool otherNotBlocking = (otherEnemy.grabbed && !staticBodyEnemy) ||
                    otherEnemy.enemyMovingType == EnemyMovingType.followPlayer ||
                    otherEnemy.enemyState == EnemyState.thrown;
                // The collider converts to true when present; otherwise hitOther is false.
                hitOther = otherNotBlocking ? false : hit;
                if (otherEnemy.enemyMovingType == EnemyMovingType.followPlayer)
                {
                    // Collisions with a player-following enemy are turned off, unless this one is
                    // a static non-absorbing body or is itself thrown.
                    if (!staticBodyEnemy || canAbsorbEnemy)
                    {
                        if (enemyState != EnemyState.thrown)
                        {
                            gameObject.IgnoreCollisions2D(otherEnemy.gameObject);
                        }
                    }
                }
            }
            else
            {
                hitOther = hit;
                if (enemyState == EnemyState.thrown && hit.tag.ToLower() != "enemy")
                {
                    // The normal is built to point against the facing, so FlipThrownEnemy reads it
                    // as a wall and reverses.
                    FlipThrownEnemy(Vector2.right * FacingDir * -1f);
                }
            }
        }
        else
        {
            hitOther = hit;
        }
    }

    /// <summary>
    /// Casts three rays 0.4 down from just above the body's bottom, preferring centre, then right,
    /// then left hits. distance returns the negative gap to the stool; with a hit at 0.12 and
    /// skinWidth 0.02 it is -0.1. Off a stool, a stool within 0.152 is mounted; on one, any other
    /// hit closer than 0.2 ends the ride.
    /// </summary>
    private void HitCheckStool(ref float distance)
    {
        // Before mounting only platforms are checked; once on a stool the wider FlatWalkableLayer
        // is used so ground rising under the feet is seen.
        LayerMask stoolCheckLayer = PlatformLayer;
        if (stoolStepOn)
        {
            stoolCheckLayer = FlatWalkableLayer;
        }
        Vector2 centerOrigin = new Vector2(bc2d.bounds.center.x, bc2d.bounds.min.y + skinWidth),
            leftOrigin = new Vector2(bc2d.bounds.min.x + skinWidth, bc2d.bounds.min.y + skinWidth),
            rightOrigin = new Vector2(bc2d.bounds.max.x - skinWidth, bc2d.bounds.min.y + skinWidth);

        float length = 0.4f;
        var centerHits = Physics2D.RaycastAll(centerOrigin, Vector2.down, length, stoolCheckLayer);
        var leftHits = Physics2D.RaycastAll(leftOrigin, Vector2.down, length, stoolCheckLayer);
        var rightHits = Physics2D.RaycastAll(rightOrigin, Vector2.down, length, stoolCheckLayer);
        Debug.DrawRay(centerOrigin, Vector2.down * length, Color.blue);
        Debug.DrawRay(leftOrigin, Vector2.down * length, Color.blue);
        Debug.DrawRay(rightOrigin, Vector2.down * length, Color.blue);

        RaycastHit2D[] hits = centerHits.Length > 0 ? centerHits : rightHits.Length > 0 ? rightHits : leftHits;
        if (hits.Length > 0)
        {
            if (stoolStepOn)
            {
                RaycastHit2D hitOthers = new RaycastHit2D();
                for (int i = 0; i < hits.Length; i++)
                {
                    if (!hits[i].transform.HasComponent<StoolController>())
                    {
                        hitOthers = hits[i];
                    }
                    else
                    {
                        distance = (hits[i].distance - skinWidth) * -1;
                    }
                }
                if (hitOthers && hitOthers.distance < .2f)
                {
                    stoolStepOn = null;
                }
            }
            else
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].transform.HasComponent<StoolController>())
                    {
                        if (hits[i].distance < 0.15200001f)
                        {
                            stoolStepOn = hits[i].transform.GetComponent<StoolController>();
                            distance = (hits[i].distance - skinWidth) * -1;
                        }
                        return;
                    }
                }
            }
        }
        else
        {
            // Nothing under any ray means the enemy has left the stool.
            stoolStepOn = null;
        }
    }

    /// <summary>
    /// Only runs while riding a stool: if ground overlaps a box 70% of the body size at its centre,
    /// the stool has carried it into terrain and it dies as a platform crush.
    /// </summary>
    private void HitCheckGroundStuck()
    {
        Collider2D hit = Physics2D.OverlapBox(bc2d.bounds.center, bc2d.bounds.size * .7f, 0f, GroundLayer);
        if (hit)
        {
            TakeDamage("platform", enemyPower);
        }
    }

    /// <summary>
    /// Runs once, on the first switch to move. It records where the enemy and the player were, sets
    /// the flight vertex for fliers, and detaches the ping-pong points under the parent, renamed
    /// with the enemy's name and mirrored by LocalScaleXNomal.
    /// </summary>
    private void FirstMove()
    {
        moveStarted = true;
        moveAccTime = 0f;
        moveStartPos = transform.position;
        moveStartPlayerPos = PlayerPosition;
        if (enemyType == EnemyType.fly)
        {
            flyVertext = usefixedflyVertext ?
                            transform.position + (Vector3)fixedFlyVertext
                            : moveStartPlayerPos;
        }
        if (enemyMovingType == EnemyMovingType.followPlayer && transform.IsNameContain("angry"))
        {
            if (playSoundEfx) SoundMngr.PlaySingle(Sounds.pumkin_angry_start);
            rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        if (movePointL && movePointR)
        {
            movePointL.name = $"{transform.name}-{movePointL.name}";
            movePointR.name = $"{transform.name}-{movePointR.name}";

            movePointL.localPosition = new Vector3(movePointL.localPosition.x * LocalScaleXNomal, movePointL.localPosition.y, movePointL.localPosition.z);
            movePointR.localPosition = new Vector3(movePointR.localPosition.x * LocalScaleXNomal, movePointR.localPosition.y, movePointR.localPosition.z);
            movePointL.SetParent(transform.parent);
            movePointR.SetParent(transform.parent);
        }
    }

    /// <summary>
    /// x is positive when the enemy is right of the player. Unsigned mode compares magnitudes. In
    /// signed mode a positive window means the player is left within it: with 3, enemy at 10 and
    /// player at 8 gives x = 2, a match. A negative window needs the player to the right by at
    /// least its size: with -3, a player at 14 gives x = -4, a match.
    /// </summary>
    private void CheckPlayerApproach()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        var pos = mySpawner ? mySpawner.IsGroupSpawn ? mySpawner.GroupSpawnerPos : transform.position : transform.position;
        float x = pos.x - PlayerPosition.x;
        float y = pos.y - PlayerPosition.y;

        bool xApproach = Mathf.Abs(x) <= playerApproachDistance.x;
        bool yApproach = Mathf.Abs(y) <= playerApproachDistance.y;
        if (!absApproachDistance)
        {
            xApproach = playerApproachDistance.x < 0f ?
                x < 0f && Mathf.Abs(x) >= Mathf.Abs(playerApproachDistance.x) :
                x > 0f && x <= playerApproachDistance.x;
        }
        // A zero component counts that axis as always in range.
        approached = (xApproach || playerApproachDistance.x == 0f) && (yApproach || playerApproachDistance.y == 0f);
        anim.SetBool("Approached", approached);

        if (approached)
        {
            // Thrown, canThrow, hurt and transformed enemies keep their state when the player
            // comes near.
            if (enemyState != EnemyState.thrown && enemyState != EnemyState.canThrow &&
                enemyState != EnemyState.hurt &&
                enemyState != EnemyState.transformed)
            {
                if (playerApproachState == EnemyState.move && enemyState != EnemyState.move)
                {
                    if (!moveStarted)
                    {
                        FirstMove();
                    }
                    enemyState = EnemyState.move;
                }

                if (playerApproachState == EnemyState.attack)
                {
                    enemyState = EnemyState.attack;
                }
            }
            else if (enemyState == EnemyState.canThrow && playerApproachState == EnemyState.thrown)
            {
                ThrowEnemy(Vector2.right * FacingDir);
                // Switching the approach state to move means the self-kick happens only once.
                playerApproachState = EnemyState.move;
            }
        }
        else
        {
            // Leaving range ends an attack: the state goes back to idle, so StartAttack's loop
            // stops after its cooldown.
            if (playerApproachState == EnemyState.attack && attacking)
            {
                enemyState = EnemyState.idle;
                attacking = false;
            }
        }
    }

    /// <summary>
    /// Same origin and zero-means-ignored rule as CheckPlayerApproach, always with unsigned
    /// distances; it decides whether this enemy's own sound effects play.
    /// </summary>
    private void CheckPlaySoundEfx()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        if (muteSoundEfx)
        {
            playSoundEfx = false;
            return;
        }
        var pos = mySpawner ? mySpawner.IsGroupSpawn ? mySpawner.GroupSpawnerPos : transform.position : transform.position;
        float x = pos.x - PlayerPosition.x;
        float y = pos.y - PlayerPosition.y;

        bool xApproach = Mathf.Abs(x) <= soundEfxDistance.x;
        bool yApproach = Mathf.Abs(y) <= soundEfxDistance.y;
        playSoundEfx = (xApproach || soundEfxDistance.x == 0f) && (yApproach || soundEfxDistance.y == 0f);
    }

    /// <summary>
    /// freezed tracks whether the stage freeze has been applied; storedVelocity holds the velocity
    /// from the last unfrozen physics step, used to resume after a freeze and to restore a thrown
    /// enemy's vertical speed.
    /// </summary>
    bool freezed = false;
    Vector2 storedVelocity = Vector2.zero;
    private void FixedUpdate()
    {
        if (StageMngr)
        {
            if (StageMngr.FreezingOthers)
            {
                if (!freezed)
                {
                    freezed = true;
                    if (rb2d)
                    {
                        if (rb2d.bodyType == RigidbodyType2D.Dynamic)
                        {
                            // Dynamic bodies are pinned with FreezeAll; kinematic ones just have
                            // their velocity zeroed, and static ones are left alone.
                            rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
                        }
                        else if (rb2d.bodyType == RigidbodyType2D.Kinematic)
                        {
                            rb2d.velocity = Vector2.zero;
                        }
                    }
                }
                return;
            }
            if (freezed)
            {
                // Unfreezing sets the constraints to FreezeRotation and puts back the velocity
                // saved before the freeze.
                if (rb2d && rb2d.bodyType != RigidbodyType2D.Static)
                {
                    rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
                    rb2d.velocity = storedVelocity;
                }
                freezed = false;
            }
        }

        if (rb2d)
        {
            storedVelocity = rb2d.velocity;
        }

        if (grabbed) return;

        if (fromMagicPot)
        {
            return;
        }

        switch (enemyState)
        {
            case EnemyState.sleep:
                break;
            case EnemyState.idle:
                anim.SetFloat("Speed", 0);
                break;
            case EnemyState.move:
                GoMove();
                break;
            case EnemyState.attack:
                GoAttack();
                break;
            case EnemyState.thrown:
                // Thrown enemies keep a constant horizontal speed in their facing direction and
                // get the upward force every step.
                SetVelocityX = FacingDir * thrownSpeed.x;
                rb2d.AddForce(Vector2.up * thrownSpeed.y);
                anim.SetFloat("ThrowSpeed", Mathf.Abs(rb2d.velocity.x));
                break;
            case EnemyState.canThrow:
                anim.SetFloat("ThrowSpeed", .1f);
                if (stoolStepOn)
                {
                    rb2d.velocity = stoolStepOn.Velocity;
                }
                else
                {
                    StandSlope();
                }
                break;
            case EnemyState.hurt:
            case EnemyState.transformed:
                if (rb2d.bodyType != RigidbodyType2D.Static)
                {
                    rb2d.velocity = Vector2.zero;
                }
                break;
            case EnemyState.dead:
                break;
            default:
                break;
        }

        // Resting movers switch to continuous collision above 10 units per second and back to
        // discrete below it.
        if (rb2d && enemyMovingType == EnemyMovingType.stop && enemyState != EnemyState.thrown && enemyMovingType != EnemyMovingType.followPlayer)
        {
            CollisionDetectionMode2D mode = rb2d.velocity.magnitude > 10f ? CollisionDetectionMode2D.Continuous : CollisionDetectionMode2D.Discrete;
            if (rb2d.collisionDetectionMode != mode)
            {
                rb2d.collisionDetectionMode = mode;
            }
        }
    }

    /// <summary>
    /// Brakes a canThrow enemy standing on a slope. Inside FixedUpdate deltaTime is the fixed step,
    /// so at 0.02 the lerp factor is 0.6 and a speed of 5 drops to 2 in one step.
    /// </summary>
    private void StandSlope()
    {
        hitSlopeV = Physics2D.Raycast(groundCheck.position, Vector2.down, hitSlopeLength, SlopeLayer);
        if (hitSlopeV)
        {
            rb2d.velocity = Vector2.Lerp(rb2d.velocity, Vector2.zero, Time.deltaTime * 30f);
        }
    }

    /// <summary>
    /// Each enemy hit by this thrown enemy plays the next clip in the series, and any count above 7
    /// falls back to the first clip. KillEnemy's canThrow branch resets the count.
    /// </summary>
    private void PlayThrownEnemyHitSound()
    {
        thrownHitCount++;
        AudioClip clip = Sounds.walnut_enemy_c;
        switch (thrownHitCount)
        {
            case 1:
                clip = Sounds.walnut_enemy_c;
                break;
            case 2:
                clip = Sounds.walnut_enemy_d;
                break;
            case 3:
                clip = Sounds.walnut_enemy_e;
                break;
            case 4:
                clip = Sounds.walnut_enemy_f;
                break;
            case 5:
                clip = Sounds.walnut_enemy_g;
                break;
            case 6:
                clip = Sounds.walnut_enemy_a;
                break;
            case 7:
                clip = Sounds.walnut_enemy_b;
                break;
        }
        SoundMngr.PlaySingle(clip);
        if (thrownHitCount > 7 && thrownHitCount < 8 + enemy1upLimit)
        {
            Player.GoLife1up();
        }
    }

    /// <summary>
    /// A normal within 60 degrees of horizontal, with a dot product over 0.5, counts as a wall and
    /// reverses the enemy. In the air the horizontal speed is reset and an impulse of the player's
    /// throw force x is added in the new facing direction.
    /// </summary>
    private void FlipThrownEnemy(Vector2 normal)
    {
        bool wallOnRight = Vector3.Dot(normal, Vector2.left) > .5f;
        bool wallOnLeft = Vector3.Dot(normal, Vector2.right) > .5f;
        if (wallOnRight || wallOnLeft)
        {
            if (playSoundEfx) SoundMngr.PlaySingle(Sounds.walnut_wall);
            FlipX();
        }

        if (!grounded)
        {
            SetVelocityX = 0f;
            rb2d.AddForce(new Vector2(Player.throwForce.x * FacingDir, 0f), ForceMode2D.Impulse);
        }
    }

    /// <summary>
    /// Handles only contacts on this object's enemy-tagged collider with a player, enemy, platform
    /// or ground. It deduplicates by instance id, then sorts out player immunity, jump bounces,
    /// stacked enemies and thrown-enemy crashes before GoCollisionAction handles what remains.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (offCollisionAction) return;
        if (StageMngr.FreezingOthers) return;
        if (collision.otherCollider.tag.ToLower() != "enemy") return;

        string tag = collision.collider.tag.ToLower();
        if (!tag.IsEquals("player", "enemy", "platform", "ground")) return;
        ContactPoint2D[] contacts = new ContactPoint2D[1];
        if (collision.GetContacts(contacts) > 0)
        {
            ContactPoint2D contact = contacts[0];
            // Player contacts are keyed by the parent transform, so touching several player
            // colliders counts as one contact.
            int instanceId = tag == "player" ?
                collision.collider.transform.parent.GetInstanceID() :
                collision.collider.transform.GetInstanceID();
            if (collisionColliderId.Equals(instanceId))
            {
                return;
            }
            collisionColliderId = instanceId;
            canKillNotDead = false;

            if (tag == "player")
            {
                // A recovering player moving up into the enemy at more than 1 relative speed is
                // ignored, and so is any contact with a super player.
                if (Player.State == PlayerState.recovering)
                {
                    if (collision.relativeVelocity.y > 1f)
                    {
                        return;
                    }
                }
                if (Player.IsSuper)
                {
                    return;
                }
            }
            EnemyContoller otherEnemy = tag == "enemy" ?
                collision.collider.GetComponent<EnemyContoller>() : null;

            if (enemyMovingType == EnemyMovingType.jumpToPlayer)
            {
                // A jumper hitting a wall, or a solid platform, gets 80% of the relative
                // horizontal velocity back as an impulse; one-way platforms, with a surface arc
                // under 180, do not push.
                bool groundOnRight = Vector3.Dot(contact.normal, Vector2.left) > .5f;
                bool groundOnLeft = Vector3.Dot(contact.normal, Vector2.right) > .5f;

                bool oneWayPlatform = false;
                if (collision.collider.transform.HasComponent<PlatformEffector2D>())
                {
                    PlatformEffector2D pe2d = collision.collider.GetComponent<PlatformEffector2D>();
                    oneWayPlatform = pe2d.useOneWay && pe2d.surfaceArc < 180;
                }

                if ((tag == "platform" && !oneWayPlatform) || (tag == "ground" && (groundOnRight || groundOnLeft)))
                {
                    rb2d.AddForce(new Vector2(contact.relativeVelocity.x * .8f, 0f), ForceMode2D.Impulse);
                }
            }

            if (tag.IsEquals("ground", "platform"))
            {
                return;
            }

            if (grabbed)
            {
                return;
            }
            // An enemy landing on another enemy turns to face opposite to the one below.
            if (otherEnemy != null && footCollider && enemyState != EnemyState.thrown)
            {
                Vector2 onOthersCheckPos = new Vector2(groundCheck.position.x, groundCheck.position.y - 0.09f);
                Collider2D onOthers = Physics2D.OverlapBox(onOthersCheckPos, new Vector2(bc2d.size.x, skinWidth), 0f, EnemyLayer);
                if (!grounded && onOthers)
                {
                    EnemyContoller en = null;
                    if (onOthers.transform.HasComponent<EnemyContoller>())
                    {
                        en = onOthers.transform.GetComponent<EnemyContoller>();
                    }
                    else if (onOthers.transform.HasComponentInParent<EnemyContoller>())
                    {
                        en = onOthers.transform.GetComponentInParent<EnemyContoller>();
                    }
                    if (en)
                    {
                        FlipX(Vector2.right * (en.FacingDir * -1));
                    }
                }
            }
            if (enemyState == EnemyState.thrown && otherEnemy != null)
            {
                // Two thrown enemies, or a thrown one and one the player holds, destroy each
                // other; the player lets go of the held one, and the opposite normals send the
                // bodies apart.
                if (otherEnemy.enemyState == EnemyState.thrown || otherEnemy.grabbed)
                {
                    if (otherEnemy.grabbed)
                    {
                        Player.GoShoot(ShootOption.drop);
                    }
                    killNomalX = contact.normal.x;
                    otherEnemy.killNomalX = -contact.normal.x;
                    if (playSoundEfx) SoundMngr.PlaySingle(Sounds.walnut_throwndead);
                    otherEnemy.TakeDamage(tag, otherEnemy.enemyPower);
                    TakeDamage(tag, enemyPower);
                    return;
                }
                if (otherEnemy.staticBodyEnemy && !otherEnemy.canAbsorbEnemy)
                {
                    if (playSoundEfx) SoundMngr.PlaySingle(Sounds.walnut_throwndead);
                    killNomalX = contact.normal.x;
                    TakeDamage(tag, enemyPower);
                    return;
                }
                // Against a non-static enemy the thrown one stops here; the enemy it struck
                // handles the crash in its own callback.
                if (!otherEnemy.staticBodyEnemy)
                {
                    return;
                }
            }
            if (!(tag == "player" || tag == "enemy"))
            {
                return;
            }
            if (otherEnemy != null && enemyState != EnemyState.thrown)
            {
                // A non-thrown enemy reacts to another enemy only when that one is thrown or held,
                // and absorbers leave the result to their own handling.
                if (otherEnemy.enemyState != EnemyState.thrown && !otherEnemy.grabbed)
                {
                    return;
                }

                if (canAbsorbEnemy)
                {
                    return;
                }

                if (otherEnemy.grabbed && !canAbsorbEnemy)
                {
                    if (otherEnemy.grabbed)
                    {
                        Player.GoShoot(ShootOption.drop);
                    }
                    killNomalX = contact.normal.x;
                    otherEnemy.TakeDamage(transform.tag.ToLower(), otherEnemy.enemyPower);
                    if (staticBodyEnemy)
                    {
                        if (playSoundEfx) SoundMngr.PlaySingle(Sounds.walnut_throwndead);
                    }
                    else
                    {
                        if (playSoundEfx) SoundMngr.PlaySingle(Sounds.enemy_damage);
                    }
                }
                if (enemyDeadType == EnemyDeadType.notDead && !staticBodyEnemy)
                {
                    canKillNotDead = true;
                }

                if (!staticBodyEnemy && otherEnemy.enemyState == EnemyState.thrown)
                {
                    otherEnemy.PlayThrownEnemyHitSound();
                    // The thrown enemy gets the thrown speed in this enemy's facing direction, and
                    // when struck from below it gets back the vertical speed it had before the
                    // contact.
                    otherEnemy.SetVelocityX = thrownSpeed.x * FacingDir;
                    if (contact.relativeVelocity.y > 0f)
                    {
                        otherEnemy.SetVelocityY = otherEnemy.storedVelocity.y;
                    }
                }
            }
            bool isEnemyContact = otherEnemy != null;
            if (otherEnemy == null && tag == "enemy")
            {
                return;
            }

            // Reaching here with an enemy contact makes GoCollisionAction treat every side as
            // killEnemy, so the enemy struck by a thrown or held one takes damage.
            GoCollisionAction(contact, tag, isEnemyContact);
        }
    }

    /// <summary>
    /// Classifies the contact normal: a downward part over 0.1 is top, an upward part is bottom,
    /// and a horizontal dot over 0.5 is right or left. It then runs that side's action, or
    /// killEnemy for enemy contacts.
    /// </summary>
    private void GoCollisionAction(ContactPoint2D contact, string colliderTag, bool changeActionTokillEnemy)
    {
        EnemyActionType type = EnemyActionType.none;
        collisionDirection = string.Empty;
        // A non-super player standing on an angry follower, with the enemy's top at or below the
        // player's feet, skips the side tests so the contact can only be top or bottom.
        bool guardAngry = colliderTag == "player" && !Player.IsSuper && bc2d.bounds.max.y <= Player.FootCollider.bounds.min.y && enemyMovingType == EnemyMovingType.followPlayer ?
                transform.IsNameContain("angry") : false;
        if (Vector3.Dot(contact.normal, Vector2.down) > .1f)
        {
            collisionDirection = "top";
            type = changeActionTokillEnemy ? EnemyActionType.killEnemy : collisionActionTop;

            if (bounceTop)
            {
                if (colliderTag == "player")
                {
                    bool forceBounce = true;
                    if (canGrabbed)
                    {
                        // The player does not bounce only when a grabbable enemy's top action is
                        // throwEnemy and the player is running and not holding anything, which
                        // leaves the contact free to become a grab.
                        forceBounce = type != EnemyActionType.throwEnemy || !Player.Running || Player.Grabbing;
                    }
                    if (forceBounce)
                    {
                        Player.GoEnemyBounce();
                    }
                }
            }
        }
        else if (Vector3.Dot(contact.normal, Vector2.up) > .1f)
        {
            collisionDirection = "bottom";
            type = changeActionTokillEnemy ? EnemyActionType.killEnemy : collisionActionBottom;
        }
        else if (!guardAngry && Vector3.Dot(contact.normal, Vector2.left) > .5f)
        {
            collisionDirection = "right";
            type = changeActionTokillEnemy ? EnemyActionType.killEnemy : collisionActionRight;
        }
        else if (!guardAngry && Vector3.Dot(contact.normal, Vector2.right) > .5f)
        {
            collisionDirection = "left";
            type = changeActionTokillEnemy ? EnemyActionType.killEnemy : collisionActionLeft;
        }

        switch (type)
        {
            case EnemyActionType.killEnemy:
                // Positive thresholds require that much contact impulse before a kill counts; zero
                // or below turns the check off.
                if (requiredKillEnemyImpulseNomal > 0f && contact.normalImpulse < Mathf.Abs(requiredKillEnemyImpulseNomal))
                {
                    break;
                }

                if (requiredKillEnemyImpulseTangenet > 0f && contact.tangentImpulse < Mathf.Abs(requiredKillEnemyImpulseTangenet))
                {
                    break;
                }
                int point = colliderTag == "player" ? Player.DamagePoint : enemyPower;
                killNomalX = contact.normal.x;
                TakeDamage(colliderTag, point);
                break;
            case EnemyActionType.killPlayer:
                Player.Dead();
                break;
            case EnemyActionType.throwEnemy:
                // A grab needs canGrabbed, IsTouchingRun, empty hands and no climbing. Clearing
                // collisionColliderId lets the next contact after the grab register.
                if (canGrabbed && IsTouchingRun && !Player.Grabbing && Player.MoveState != PlayerMoveState.climb)
                {
                    Player.GoGrab(gameObject);
                    collisionColliderId = 0;
                }
                else if (!grabbed)
                {
                    Vector2 throwTo = contact.normal;
                    if (collisionDirection == "top")
                    {
                        // A kick from above goes away from where the player landed: a contact left
                        // of centre sends the enemy right.
                        throwTo = contact.point.x < bc2d.bounds.center.x ? Vector2.right : Vector2.left;
                    }
                    ThrowEnemy(throwTo);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A walker pushed into ground dies as a platform crush when a box 60% of its size, centred
    /// half a body height above its pivot, overlaps GroundLayer. Thrown enemies and through-ground
    /// walkers are exempt.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (enemyType != EnemyType.fly && enemyState != EnemyState.dead)
        {
            if (enemyMovingType == EnemyMovingType.throughGroundAndWalk)
            {
                return;
            }
            string tag = collision.collider.tag.ToLower();
            if (tag.IsEquals("ground") && enemyState != EnemyState.thrown)
            {
                Vector2 nextCenterPos = new Vector2(transform.position.x, transform.position.y + enemyHeight * .5f),
                    checkArea = new Vector2(enemyWidth * .6f, enemyHeight * .6f);
                Collider2D hit = Physics2D.OverlapBox(nextCenterPos, checkArea, 0f, GroundLayer);
                if (hit)
                {
                    if (enemyDeadType == EnemyDeadType.notDead)
                    {
                        canKillNotDead = true;
                    }
                    TakeDamage("platform", enemyPower);
                }
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (fromMagicPot)
        {
            return;
        }

        // Ground separations only count for the body collider, so the foot collider leaving the
        // ground keeps the stored contact id.
        if (collision.collider.tag.ToLower() == "ground" && !collision.otherCollider.Equals(bc2d))
        {
            return;
        }
        if (collision.collider.tag.ToLower() == "player")
        {
            collisionColliderId = 0;
        }
        else if (collision.collider.transform.GetInstanceID() == collisionColliderId)
        {
            collisionColliderId = 0;
        }
    }

    /// <summary>
    /// Trigger enemies kill the player on contact. A thrown enemy whose foot collider enters kills
    /// this one and plays its next hit clip.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (triggerEnemy)
        {
            if (collider.tag.ToLower() == "player")
            {
                Player.Dead();
            }
            if (collider.tag.ToLower() == "enemy" && collider.transform.HasComponent<EnemyContoller>())
            {
                var otherEnemy = collider.GetComponent<EnemyContoller>();
                if (collider.Equals(otherEnemy.footCollider) && otherEnemy.enemyState == EnemyState.thrown)
                {
                    otherEnemy.PlayThrownEnemyHitSound();
                    TakeDamage(collider.tag.ToLower(), enemyPower);
                }
            }
        }
    }

    private void GoTransform()
    {
        if (transformToPrefab)
        {
            StartCoroutine(TransformToOtherEnemy());
        }
    }

    /// <summary>
    /// Toggles facing and mirrors the scale; when the enemy holds the player, the player's position
    /// is mirrored as well.
    /// </summary>
    public void FlipX()
    {
        facingLeft = !facingLeft;
        Vector3 localScale = transform.localScale;
        localScale.x *= -1;
        transform.localScale = localScale;
        if (isHoldingPlayer)
        {
            Player.ConnectedSlideJoint.FlipPlayerPos();
        }
    }

    public void FlipX(Vector2 look)
    {
        // Only the sign of x matters: (0.3, 1) becomes right and any x of 0 counts as right. Right
        // gives scale x -|x| and left +|x|, whatever the scale was before; this overload leaves
        // the held player alone.
        look = look.x < 0 ? Vector2.left : Vector2.right;
        facingLeft = look == Vector2.left;

        Vector3 localScale = transform.localScale;
        localScale.x = Mathf.Abs(transform.localScale.x) * look.x * -1;
        transform.localScale = localScale;
    }

    private void FlipY()
    {
        facingUp = !facingUp;
    }

    private void GoIdle()
    {
        if (enemyState != EnemyState.dead)
        {
            enemyState = EnemyState.idle;
        }
    }

    /// <summary>
    /// Plays the clip, waits out soundInterval, counted only while visible, then clears
    /// soundTriggered so the next GoMove call starts another round.
    /// </summary>
    IEnumerator PlayPeriodicSound()
    {
        if (periodicSound)
        {
            if (playSoundEfx) SoundMngr.PlaySingle(periodicSound);

            if (soundInterval > 0f)
            {
                soundTimer = soundInterval;
                yield return new WaitUntil(() => soundTimer < 0f);
                // Waits for the shared enemy sync before ending, then lets GoMove start it again.
                yield return StageMngr._sync("enemy");
                soundTriggered = false;
            }
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Builds x and y from enemyVelocity and moveSpeed, lets the moving type adjust them, applies
    /// slopes and airborne overrides, then the facing signs, the minimum y and any stool velocity.
    /// A zero result is not written to the body, so the existing velocity carries on.
    /// </summary>
    private void GoMove()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        Vector2 velocity = Vector2.zero;
        float x = enemyVelocity.x * moveSpeed * (isHoldingPlayer ? holdingPlayerSpeed : 1f),
            y = enemyVelocity.y * moveSpeed;
        bool applying = true;
        bool xyMustPositive = true;

        if (soundInterval > 0f && !soundTriggered)
        {
            StartCoroutine(PlayPeriodicSound());
            soundTriggered = true;
        }

        switch (enemyMovingType)
        {
            case EnemyMovingType.followPlayer:
                // Followers get their sign straight from FacingDir and are exempt from the facing
                // signs at the end.
                xyMustPositive = false;
                Vector2 lookat = Player.transform.position.x - transform.position.x > 0f ? Vector2.right : Vector2.left;
                if (Mathf.Abs(Player.transform.position.x - transform.position.x) > followPlayerMargin && FacingDir != lookat.x)
                {
                    FlipX(lookat);
                }
                x = Mathf.Abs(x) * FacingDir;
                // A zero y setting leaves gravity in charge of the vertical speed.
                y = y == 0f ? rb2d.velocity.y : y;
                break;
            case EnemyMovingType.walk:
                if (hitOther)
                {
                    FlipX();
                }
                y = y == 0f ? rb2d.velocity.y : y;
                break;
            case EnemyMovingType.pingpongH:
                if (hitOther)
                {
                    FlipX();
                }
                else
                {
                    if (pingpongHoldTime != 0f && !pauseMove)
                    {
                        Vector3 destinationPos = facingLeft ? movePointL.position : movePointR.position;
                        // Within 0.02 horizontally of the target point, the hold timer starts and
                        // the enemy waits before steering again.
                        if (Mathf.Abs((rb2d.position - (Vector2)destinationPos).x) < .02f)
                        {
                            pingpongHoldTimer = pingpongHoldTime;
                        }
                    }

                    if (pingpongHoldTimer > 0f)
                    {
                        pauseMove = true;
                    }
                    else
                    {
                        pauseMove = false;
                        Vector2 look = Vector2.right;
                        if (!facingLeft)
                        {
                            // Facing right it keeps going while left of the right point and turns
                            // once past it; facing left works the same against the left point.
                            look = (rb2d.position - (Vector2)movePointR.position).x < 0f ? Vector2.right : Vector2.left;
                        }
                        else
                        {
                            look = (rb2d.position - (Vector2)movePointL.position).x > 0f ? Vector2.left : Vector2.right;
                        }
                        if (FacingDir != look.x)
                        {
                            FlipX();
                        }
                    }
                }
                break;
            case EnemyMovingType.pingpongV:
                if (!rb2d.isKinematic)
                {
                    rb2d.isKinematic = true;
                }
                // Example: with pingpongDistance.y 2, moving 2.01 from the last turning point
                // starts the hold. When the hold ends, FlipY reverses the direction and that spot
                // becomes the new start.
                float dist = Mathf.Abs(moveStartPos.y - transform.position.y);
                if (pingpongHoldTime != 0f && !pauseMove && dist > pingpongDistance.y)
                {
                    pingpongHoldTimer = pingpongHoldTime;
                }

                if (pingpongHoldTimer > 0f)
                {
                    pauseMove = true;
                }
                else
                {
                    pauseMove = false;
                    if (dist > pingpongDistance.y)
                    {
                        FlipY();
                        moveStartPos = transform.position;
                    }
                }
                break;
            case EnemyMovingType.pingpongGround:
                // Ledge test under the hit box: a mover turns at a blocker or a drop, unless the
                // previous slope ray still sees slope below.
                bool groundAhead = Physics2D.OverlapCircle(new Vector2(hitCheck.position.x, groundCheck.position.y), groundRadius, WalkableLayer);
                if (hitOther || (!groundAhead && !hitSlopeV))
                {
                    FlipX();
                }
                break;
            case EnemyMovingType.throughGroundAndWalk:
            case EnemyMovingType.throughGroundAndGoback:
                if (!groundThroughTriggered)
                {
                    groundThroughTriggered = true;
                    anim.SetTrigger("GroundThrough");
                }
                // Zero velocity is never applied, so these movers stay wherever they are while the
                // animation surfaces them.
                x = 0f;
                y = 0f;
                break;
            case EnemyMovingType.fallDownAndWalk:
                if (grounded || onOthers)
                {
                    // Once down, the faller gets its normal gravity back and becomes a plain
                    // walker.
                    rb2d.gravityScale = gravityScaleOnGround;
                    enemyMovingType = EnemyMovingType.walk;
                }
                else
                {
                    x = 0f;
                    y = rb2d.velocity.y;
                }
                break;
            case EnemyMovingType.fallDown:
                x = 0f;
                y = rb2d.velocity.y;
                break;
            case EnemyMovingType.flyParabolicReverse:
                if (rb2d.bodyType == RigidbodyType2D.Static)
                {
                    rb2d.bodyType = RigidbodyType2D.Kinematic;
                }
                anim.SetBool("Sleep", false);
                anim.SetBool("Fly", true);
                if (transform.IsNameContain("bat") && !soundTriggered)
                {
                    if (playSoundEfx) SoundMngr.PlaySingle(Sounds.pumkin_bat_fly);
                    soundTriggered = true;
                }
                // Horizontal speed follows the offset from the start to the vertex, and vertical
                // speed grows linearly with moveAccTime through the fixed factors here.
                x = ((flyVertext - moveStartPos).x - 2.56f) * enemyVelocity.x * moveSpeed;
                y = enemyVelocity.y * moveSpeed * (Mathf.Abs(moveStartPos.y - flyVertext.y + 5.12f) / Mathf.Pow(moveStartPos.x - flyVertext.x, 2)) *
                    (enemyVelocity.y * .5f * moveSpeed * moveAccTime + Mathf.Abs(moveStartPos.x - flyVertext.x));
                break;
            case EnemyMovingType.flyParabolic:
                if (rb2d.bodyType == RigidbodyType2D.Static)
                {
                    rb2d.bodyType = RigidbodyType2D.Kinematic;
                    rb2d.constraints = RigidbodyConstraints2D.None;
                }
                anim.SetBool("Sleep", false);
                anim.SetBool("Fly", true);
                if (transform.IsNameContain("ghost") && !soundTriggered)
                {
                    if (playSoundEfx) SoundMngr.PlaySingle(Sounds.ghost_diving);
                    soundTriggered = true;
                }
                x = enemyVelocity.x * moveSpeed;
                // Vertical speed drops by 20 per second of movement: with enemyVelocity.y 5 and
                // moveSpeed 1 it is 5 at the start, 0 after 0.25 s and -5 after 0.5 s. The body
                // also turns by moveSpeed degrees every step.
                y = enemyVelocity.y * moveSpeed - moveAccTime * 20f;
                rb2d.MoveRotation(rb2d.rotation + moveSpeed);
                break;
            case EnemyMovingType.jumpToPlayer:
                if (!jumpStarted)
                {
                    StartCoroutine(StartJumpToPlayer());
                }
                // The jump coroutine drives the body with impulses, so this step writes no
                // velocity.
                applying = false;
                break;
            default:
                rb2d.isKinematic = false;
                break;
        }
        hitSlopeF = Physics2D.Raycast(groundCheck.position, Vector2.right * FacingDir, hitSlopeLength, SlopeLayer);
        hitSlopeB = Physics2D.Raycast(groundCheck.position, Vector2.left * FacingDir, hitSlopeLength, SlopeLayer);
        hitSlopeV = Physics2D.Raycast(groundCheck.position, Vector2.down, hitSlopeLength, SlopeLayer);
        if (canClimbSlope)
        {
            // A slope ahead makes the enemy climb; a slope behind and below makes it descend.
            // Example facing left with enemyVelocity.x -2, moveSpeed 1 and a 30° slope ahead: x =
            // -1.73 and y = 1, so it walks up; with the slope behind, y = -1 and it walks down.
            onSlope = (hitSlopeF || (hitSlopeB && hitSlopeV));
            if (hitSlopeF)
            {
                float angle = Vector2.Angle(hitSlopeF.normal, Vector2.up);
                if (angle < 90f)
                {
                    x = enemyVelocity.x * moveSpeed * Mathf.Cos(angle * Mathf.Deg2Rad);
                    y = (-enemyVelocity.x) * moveSpeed * Mathf.Sin(angle * Mathf.Deg2Rad);
                }
            }
            else if (hitSlopeB && hitSlopeV)
            {
                float angle = Vector2.Angle(hitSlopeV.normal, Vector2.up);
                if (angle < 90f)
                {
                    x = enemyVelocity.x * moveSpeed * Mathf.Cos(angle * Mathf.Deg2Rad);
                    y = enemyVelocity.x * moveSpeed * Mathf.Sin(angle * Mathf.Deg2Rad);
                }
            }
        }
        else
        {
            if (enemyType != EnemyType.fly)
            {
                // Enemies that cannot climb turn around at any slope ray hit.
                if (hitSlopeF || hitSlopeB || hitSlopeV)
                {
                    FlipX();
                }
            }
        }
        if (!rb2d.isKinematic)
        {
            // In the air or embedded, physics keeps the vertical speed, and horizontal speed is
            // kept too while the front edge of the foot still touches ground.
            if (!grounded || hitGroundMiddle)
            {
                if (enemyMovingType != EnemyMovingType.fallDown && enemyMovingType != EnemyMovingType.fallDownAndWalk)
                {
                    if (footCollider)
                    {
                        Vector3 footpos = facingLeft ? footCollider.bounds.min : footCollider.bounds.max;
                        bool footground = Physics2D.OverlapCircle(new Vector2(footpos.x, groundCheck.position.y), groundRadius, WalkableLayer);
                        if (footground)
                        {
                            x = rb2d.velocity.x;
                        }
                    }
                    y = rb2d.velocity.y;
                }
            }
        }
        // With xyMustPositive, x is multiplied by 1 when facing left and -1 when facing right:
        // enemyVelocity.x -2 moves left at 2 when facing left and right at 2 when facing right.
        float velocityXYNomal = xyMustPositive ? facingLeft ? 1f : -1f : 1f;
        float velocityXYNomalupdown = xyMustPositive ? facingUp ? 1f : -1f : 1f;
        // Clamping to the range from minVelocityY to y raises y to the minimum: with -3, a y of -5
        // becomes -3.
        y = minVelocityY != 0f ? Mathf.Clamp(y, minVelocityY, y) : y;
        velocity = new Vector2(x * velocityXYNomal, y * velocityXYNomalupdown);
        if (stoolStepOn)
        {
            // On a stool, the stool's horizontal speed is added and its vertical speed replaces
            // the enemy's own.
            velocity.x += stoolStepOn.Velocity.x;
            velocity.y = stoolStepOn.Velocity.y;
        }
        anim.SetFloat("Speed", Mathf.Abs(velocity.x));
        anim.SetFloat("vSpeed", Mathf.Abs(velocity.y));
        if (pauseMove)
        {
            rb2d.velocity = Vector2.zero;
        }
        else
        if (applying && velocity != Vector2.zero && rb2d.bodyType != RigidbodyType2D.Static)
        {
            rb2d.velocity = velocity;
        }

    }

    /// <summary>
    /// Marks surfacing: through-ground walkers become walkers, and go-back movers start their loop
    /// of staying, sinking and resurfacing.
    /// </summary>
    private void Land()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        landed = true;
        if (enemyMovingType == EnemyMovingType.throughGroundAndWalk)
        {
            enemyMovingType = EnemyMovingType.walk;
        }
        if (enemyMovingType == EnemyMovingType.throughGroundAndGoback)
        {
            if (playSoundEfx) SoundMngr.PlaySingle(Sounds.ghost_mr);
            StartCoroutine(StartGroundBackAndForth());
        }
    }

    /// <summary>
    /// Turns the body collider back on as the enemy surfaces, since it was off while underground.
    /// </summary>
    private void OutOfGround()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        if (transform.IsNameContain("root") && playSoundEfx) SoundMngr.PlaySingle(Sounds.root_groundthrough);
        if (!bc2d.enabled)
        {
            bc2d.enabled = true;
        }
    }

    private void HideUnderGround()
    {
        bc2d.enabled = false;
    }

    /// <summary>
    /// The body type check makes this run once: the faller becomes dynamic with gravity scaled by
    /// fallDownGravityMultiplier.
    /// </summary>
    private void StartFallDown()
    {
        if (rb2d.bodyType != RigidbodyType2D.Dynamic)
        {
            rb2d.bodyType = RigidbodyType2D.Dynamic;
            rb2d.gravityScale = gravityScaleOnGround * fallDownGravityMultiplier;
        }
    }

    private void GoAttack()
    {
        if (!attacking)
        {
            StartCoroutine(StartAttack());
        }
    }

    /// <summary>
    /// Visible, free enemies are killed with their own tag as killer, notDead ones included.
    /// Off-screen or held ones just stop simulating.
    /// </summary>
    private void GoDisactive()
    {
        disactived = true;
        if (sprd.isVisible && !grabbed)
        {
            if (enemyDeadType == EnemyDeadType.notDead)
            {
                canKillNotDead = true;
            }
            TakeDamage(transform.tag.ToLower(), enemyPower);
        }
        else
        {
            rb2d.simulated = false;
        }
    }

    /// <summary>
    /// Each pass waits out groundStayTimer, which only runs after Land, then triggers the sink. It
    /// resets the stay time and waits actionInterval, then sleeps and re-arms the GroundThrough
    /// trigger. The loop ends unless the state is move again when checked.
    /// </summary>
    IEnumerator StartGroundBackAndForth()
    {
        while (enemyState == EnemyState.move)
        {
            yield return new WaitWhile(() => groundStayTimer > 0f);
            anim.SetTrigger("GoBackUnderground");
            groundStayTimer = groundStayTime;
            landed = false;
            actionTimer = actionInterval;
            yield return new WaitUntil(() => actionTimer < 0f);
            enemyState = EnemyState.sleep;
            groundThroughTriggered = false;
            yield return StageMngr._sync("enemy");
        }
    }

    /// <summary>
    /// Repeats while visible: start the jump animation, wait for ReadyToJump, then jump toward the
    /// player. After the landing it sleeps for actionInterval before the next round.
    /// </summary>
    IEnumerator StartJumpToPlayer()
    {
        while (sprd.isVisible)
        {
            jumpStarted = true;
            anim.SetTrigger("Jump");
            yield return new WaitUntil(() => readyToJump);
            readyToJump = false;
            Vector3 toPlayer = (Player.transform.position - transform.position).normalized;
            // Only the x of the unit vector to the player scales the horizontal impulse: a player
            // level to the right gives the full value, one at 45° up-right gives about 0.71 of it,
            // and the vertical impulse is fixed.
            rb2d.AddForce(new Vector2(enemyVelocity.x * toPlayer.x * moveSpeed, enemyVelocity.y * moveSpeed), ForceMode2D.Impulse);
            if (playSoundEfx) SoundMngr.PlaySingle(Sounds.scarecrow_jump);
            yield return new WaitUntil(() => grounded || onOthers);
            enemyState = EnemyState.sleep;
            actionTimer = actionInterval;
            yield return new WaitUntil(() => actionTimer < 0f);
            yield return StageMngr._sync("enemy");
            jumpStarted = false;
        }
    }

    private void ReadyToJump()
    {
        readyToJump = true;
    }

    /// <summary>
    /// Runs only when weapon positions exist. Each loop starts the Attack animation, waits for
    /// FireBullet, fires a volley by weaponFireType, then waits actionInterval (counted only while
    /// visible) and repeats while the state is attack.
    /// </summary>
    IEnumerator StartAttack()
    {
        if (attackWeaponPos.Count > 0)
        {
            attacking = true;
            while (enemyState == EnemyState.attack)
            {
                anim.SetTrigger("Attack");
                yield return new WaitUntil(() => fireBullet);
                if (weaponFireType == EnemyContoller.WeaponFireType.sequentially)
                {
                    foreach (var weaponPos in attackWeaponPos)
                    {
                        GameObject bulletObj = InstantiateWithParent(weaponPos.bulletPrefab, weaponPos.transform.position, prefix: "EnemyBullet", name: $"{transform.name}-Bullet");
                        EnemyBulletController bullet = bulletObj.GetComponent<EnemyBulletController>();
                        // Each bullet is launched only once it reports started, and then the next
                        // weapon waits nextBulletInterval.
                        yield return new WaitUntil(() => bullet.started);
                        bullet.InitiateWeapon(weaponPos.freezeRotation, weaponPos.speed, weaponPos.targetSpeed, weaponPos.accelSpeed, weaponPos.velocity, weaponPos.forceMode, weaponPos.parachuteMove);
                        if (transform.IsNameContain("rafflesia") && playSoundEfx) SoundMngr.PlaySingle(Sounds.rafflesia_shoot);
                        if (transform.IsNameContain("shootplant") && playSoundEfx) SoundMngr.PlaySingle(Sounds.shootingplant_shoot);
                        yield return new WaitForSeconds(weaponPos.nextBulletInterval);
                    }
                    fireBullet = false;
                }
                else if (weaponFireType == EnemyContoller.WeaponFireType.atSameTime)
                {
                    GameObject[] bulletObjs = new GameObject[attackWeaponPos.Count];
                    EnemyBulletController[] bullets = new EnemyBulletController[attackWeaponPos.Count];
                    for (int i = 0; i < attackWeaponPos.Count; i++)
                    {
                        bulletObjs[i] = InstantiateWithParent(attackWeaponPos[i].bulletPrefab, attackWeaponPos[i].transform.position, prefix: "EnemyBullet", name: $"{transform.name}-Bullet");
                        bullets[i] = bulletObjs[i].GetComponent<EnemyBulletController>();
                        bullets[i].myEnemy = this;
                    }
                    for (int i = 0; i < bullets.Length; i++)
                    {
                        yield return new WaitUntil(() => bullets[i].started);
                    }
                    if (transform.IsNameContain("rafflesia") && playSoundEfx) SoundMngr.PlaySingle(Sounds.rafflesia_shoot);
                    if (transform.IsNameContain("shootplant") && playSoundEfx) SoundMngr.PlaySingle(Sounds.shootingplant_shoot);
                    for (int i = 0; i < bullets.Length; i++)
                    {
                        bullets[i].InitiateWeapon(attackWeaponPos[i].freezeRotation, attackWeaponPos[i].speed, attackWeaponPos[i].targetSpeed, attackWeaponPos[i].accelSpeed, attackWeaponPos[i].velocity, attackWeaponPos[i].forceMode, attackWeaponPos[i].parachuteMove);
                    }
                    fireBullet = false;
                }
                actionTimer = actionInterval;
                yield return new WaitUntil(() => actionTimer < 0f);
            }
        }
    }

    private void FireBullet()
    {
        fireBullet = true;
    }

    /// <summary>
    /// Stops motion, picks the point loss and hurt reaction, and kills the enemy when its power
    /// drops below 1 or a super player hit it. Example: power 3 and point 1 leave 2; point 3 leaves
    /// 0 and kills.
    /// </summary>
    public void TakeDamage(string killerTag, int point = 0)
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        killerTag = killerTag.ToLower();
        if (!superPlayerHitEnemy)
        {
            superPlayerHitEnemy = killerTag == "player" && Player.IsSuper;
        }
        if (rb2d && rb2d.bodyType != RigidbodyType2D.Static)
        {
            rb2d.velocity = Vector2.zero;
        }
        // Any hit restarts the periodic transform timer.
        if (transformIntervally)
        {
            actionTimer = actionInterval;
        }
        if (killerTag == "playerweapon" && !isPlayerWeaponAffect)
        {
            point = 0;
        }
        if (hurtAni && !Player.TouchEndingStone && !superPlayerHitEnemy)
        {
            enemyState = EnemyState.hurt;

            if (transform.IsNameContain("mud") && playSoundEfx) SoundMngr.PlaySingle(Sounds.mud_hurt);
            if (transform.IsNameContain("pumpkin") &&
                transform.IsNameContain("angry") && playSoundEfx) SoundMngr.PlaySingle(Sounds.pumkin_angry_walk);

            anim.SetTrigger("Hurt");
            if (rb2d.bodyType != RigidbodyType2D.Static)
            {
                rb2d.velocity = Vector2.zero;
            }
        }
        // notDead enemies lose nothing unless canKillNotDead is set or the killer is the player
        // weapon, and a weapon-immune enemy has already had its point zeroed.
        enemyPower -= enemyDeadType == EnemyDeadType.notDead && !canKillNotDead && killerTag != "playerweapon" ? 0 : point;
        if (enemyPower < 1 || superPlayerHitEnemy)
        {
            // Super hits and enemy kills use knockback unless a dead-pop animation exists;
            // platform kills do the same except for canThrow types.
            if (superPlayerHitEnemy || killerTag == "enemy")
            {
                if (!deadPopAni)
                {
                    enemyDeadType = EnemyDeadType.knockBack;
                }
            }
            if (killerTag == "platform" && !deadPopAni && enemyDeadType != EnemyDeadType.canThrow)
            {
                enemyDeadType = EnemyDeadType.knockBack;
            }
            if (killerTag == "playerweapon")
            {
                if (enemyDeadType == EnemyDeadType.canThrow)
                {
                    // A canThrow enemy shot while resting switches to knockback; one shot while
                    // thrown bounces and becomes kickable again.
                    if (enemyState == EnemyState.canThrow)
                    {
                        enemyDeadType = EnemyDeadType.knockBack;
                    }
                    else if (enemyState == EnemyState.thrown)
                    {
                        playerWeaponBounceOn = true;
                    }
                }
                else
                {
                    if (!deadPopAni && enemyDeadType != EnemyDeadType.transformer)
                    {
                        enemyDeadType = EnemyDeadType.knockBack;
                    }
                }
                deadTorque = 0;
            }
            if (mySpawner)
            {
                if (killerTag == "playerweapon")
                {
                    mySpawner.DontRespawn = true;
                }
            }
            if (killerTag == "player" || killerTag == "playerweapon")
            {
                if (!superPlayerHitEnemy) SoundMngr.PlaySingle(Sounds.enemy_damage);
            }
            KillEnemy();
        }
    }

    /// <summary>
    /// Records the death time and sets the dead state, releases a held player and starts the
    /// dead-pop animation. The death type then decides what happens to the body; a dead state is
    /// destroyed by Update after deadbodyStayTime.
    /// </summary>
    private void KillEnemy()
    {
        if (enemyState == EnemyState.dead)
        {
            return;
        }
        deadTime = Time.time;
        enemyState = EnemyState.dead;
        if (isHoldingPlayer)
        {
            if (Player.ConnectedSlideJoint.playerMask)
            {
                Player.ConnectedSlideJoint.SetActivePlayerMask(false);
            }
            Player.ConnectedSlideJoint.DisconnectSlideJoint();
        }
        if (deadPopAni && anim_deadPop)
        {
            anim_deadPop.SetTrigger("DeadPop");
        }
        switch (enemyDeadType)
        {
            case EnemyDeadType.destroyAtPos:
                anim.SetBool("Dead", true);
                if (propeller)
                {
                    propeller.gameObject.SetActive(false);
                }
                // Stops the body and turns off its colliders and its children's, so it stays where
                // it died while the Dead animation plays.
                rb2d.simulated = false;
                transform.SetActiveCollidersIncludeChildren(false, true);
                break;
            case EnemyDeadType.knockBack:
                rb2d.bodyType = RigidbodyType2D.Dynamic;
                transform.SetActiveCollidersIncludeChildren(false, true);
                if (deadTorque != 0f)
                {
                    rb2d.constraints = RigidbodyConstraints2D.None;
                    rb2d.AddTorque(deadTorque, ForceMode2D.Impulse);
                }

                // On the ground the launch is set as a velocity; in the air it is applied as an
                // impulse after zeroing, so its size depends on the body's mass.
                if (grounded)
                {
                    rb2d.velocity = new Vector2(deadFallDownVelocity.x * killNomalX, deadFallDownVelocity.y);
                }
                else
                {
                    rb2d.velocity = Vector2.zero;
                    rb2d.AddForce(new Vector2(deadFallDownVelocity.x * killNomalX, deadFallDownVelocity.y), ForceMode2D.Impulse);
                }
                break;
            case EnemyDeadType.canThrow:
                // Turns the death into a kickable shell: the state becomes canThrow right away, so
                // Update never removes it. While rightBeforethrown is set this branch does
                // nothing, the state stays dead, and the object is removed after deadbodyStayTime.
                if (!rightBeforethrown)
                {
                    thrownHitCount = 0;
                    rb2d.velocity = Vector2.zero;
                    if (playerWeaponBounceOn)
                    {
                        rb2d.AddForce(new Vector2(playerWeaponBounceForce.x * killNomalX, playerWeaponBounceForce.y), ForceMode2D.Impulse);
                    }
                    anim.SetFloat("ThrowSpeed", .1f);
                    enemyState = EnemyState.canThrow;
                    rb2d.collisionDetectionMode = CollisionDetectionMode2D.Discrete;

                    if (!stoolStepOn)
                    {
                        rb2d.interpolation = RigidbodyInterpolation2D.None;
                        transform.SetMaterialColliders();
                    }
                    if (propeller)
                    {
                        propeller.gameObject.SetActive(false);
                    }
                    collisionActionTop = EnemyActionType.throwEnemy;
                    collisionActionLeft = EnemyActionType.throwEnemy;
                    collisionActionRight = EnemyActionType.throwEnemy;
                    collisionActionBottom = EnemyActionType.throwEnemy;
                }
                break;
            case EnemyDeadType.transformer:
                GoTransform();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Waits on the shared enemy sync and captures the position, then waits until the player's feet
    /// leave the body. It spawns the prefab, passes facing, flight and propeller state to the new
    /// enemy before its Start, and destroys this one.
    /// </summary>
    IEnumerator TransformToOtherEnemy()
    {
        yield return StageMngr._sync("enemy");
        Vector3 spawnPos = transform.position;
        yield return new WaitWhile(() => bc2d.IsTouching(Player.FootCollider));
        GameObject transformObj = InstantiateWithParent(transformToPrefab, spawnPos, prefix: transformToPrefab.name.GetPrefix(), name: transformToPrefab.name);
        if (transformObj.HasComponent<EnemyContoller>())
        {
            var newEnemy = transformObj.GetComponent<EnemyContoller>();
            newEnemy.transformed = true;
            newEnemy.startFacingRight = !facingLeft;
            newEnemy.wasFormerFlying = enemyType == EnemyType.fly;
            if (activePropeller)
            {
                newEnemy.activePropeller = false;
            }
            if (transformObj.transform.IsNameContain("pumpkin") &&
                transformObj.transform.IsNameContain("angry") && newEnemy.playSoundEfx) SoundMngr.PlaySingle(Sounds.pumkin_angry_walk);
        }
        Destroy(gameObject);
        yield break;
    }

    /// <summary>
    /// Clears the contact id and destroys the rigidbody, so the held enemy has no physics; Update
    /// and FixedUpdate skip their movement work while grabbed, and ThrowEnemy adds a new body if
    /// needed.
    /// </summary>
    public void GrabEnemy()
    {
        grabbed = true;
        collisionColliderId = 0;
        Destroy(rb2d);
    }

    /// <summary>
    /// From the player's hands it marks rightBeforethrown, makes the body dynamic and applies
    /// Player.throwForceUp when IsTouchingUp, else Player.throwForce. A nonzero direction then
    /// turns the enemy, sets it thrown and sets its top to kill it and its other sides to kill the
    /// player.
    /// </summary>
    public void ThrowEnemy(Vector2 throwTo)
    {
        if (grabbed)
        {
            grabbed = false;
            rightBeforethrown = true;
            if (rb2d == null)
            {
                rb2d = gameObject.AddComponent<Rigidbody2D>();
            }
            rb2d.bodyType = RigidbodyType2D.Dynamic;
            SoundMngr.PlaySingle(Sounds.walnut_kick);

            if (throwTo != Vector2.zero)
            {
                // The x of the force is multiplied by throwTo.x, so Vector2.left sends it left at
                // the full throw force.
                Vector2 velo = IsTouchingUp ? Player.throwForceUp : Player.throwForce;
                rb2d.AddForce(new Vector2(velo.x * throwTo.x, velo.y), ForceMode2D.Impulse);
            }
        }
        else
        {
            if (playSoundEfx) SoundMngr.PlaySingle(Sounds.walnut_thrown);
        }

        if (throwTo != Vector2.zero)
        {
            if (throwTo.x != (facingLeft ? -1f : 1f))
            {
                FlipX();
            }
            enemyState = EnemyState.thrown;
            transform.SetMaterialColliders(Materials.thrownEnemy);
            rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rb2d.interpolation = RigidbodyInterpolation2D.Interpolate;
            collisionActionTop = EnemyActionType.killEnemy;
            collisionActionLeft = EnemyActionType.killPlayer;
            collisionActionRight = EnemyActionType.killPlayer;
            collisionActionBottom = EnemyActionType.killPlayer;
        }
    }

    /// <summary>
    /// Puts the enemy in the dead state without KillEnemy, keeping its body and colliders; the
    /// Absorbed animation plays and Update destroys it after deadbodyStayTime, while a player
    /// holding it lets go.
    /// </summary>
    public void GetAbsorbed()
    {
        if (playSoundEfx) SoundMngr.PlaySingle(Sounds.mud_walnut);
        enemyState = EnemyState.dead;
        anim.SetTrigger("Absorbed");
        deadTime = Time.time;
        if (grabbed)
        {
            Player.GoShoot(ShootOption.drop);
        }
    }
}
