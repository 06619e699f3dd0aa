/*
 * Drives a 2D platformer player character on a Rigidbody2D. Update probes ground, slopes and
 * enemies each frame and feeds the results to four body-part animators. It then turns arrow,
 * Space, F and G keys into walk, run, jump, climb, sit, grab and shoot actions, and FixedUpdate
 * adds fall gravity and handles freezing. There are two sets of skin transforms and colliders:
 * mini, and a larger set shared by girl, rabbit, cat and squirrel. SetCharacter activates one set,
 * and most properties pick their part through IsMini. Item pickups freeze the stage and hand off
 * to PlayerChangeCharacter; CharacterChanged later finishes the switch. Damage runs through the
 * Dead, GetHurt and RecoverLife coroutines, which toggle Player–Enemy layer collision globally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// SelectionBase makes a scene-view click on any child body part select this root object instead.
/// </summary>
[SelectionBase]
public class PlayerController : MonoBehaviourExtend
{
    /// <summary>
    /// Holds the PlayerChangeCharacter whose ShowChangeAnimation GoPickupItem starts when the
    /// picked item changes the character.
    /// </summary>
    public Transform changeCharacter;
    /// <summary>
    /// Shown only during the cat water action. Its Animator (anim_water) plays that action, and
    /// WaterActionFinished hides it again.
    /// </summary>
    public Transform catWaterAction;
    /// <summary>
    /// Holds a StarShieldController. It is hidden in Start, receives CatchStar on a star pickup and
    /// is repositioned after SetCharacter while IsSuper.
    /// </summary>
    public Transform starShield;
    /// <summary>
    /// Popup that PopupLife1up raises and returns. Its rest local position differs between the mini
    /// skin and the others.
    /// </summary>
    public Transform life1up;
    public Transform life1upMask;

    /// <summary>
    /// These point at the active skin's children and are assigned in SetCharacter, so they stay
    /// null until InitializePlayer has run.
    /// </summary>
    Transform groundCheck;
    Transform grabPos;
    Transform shootPos;

    //  Character's Skin
    public Transform groundCheck_mini;
    /// <summary>
    /// Each skin has a parallel set of transforms. SetCharacter activates one set and deactivates
    /// the other, and the Head/Body/Arm/Foot properties choose between them by IsMini.
    /// </summary>
    public Transform head_mini;
    public Transform arm_mini;
    public Transform body_mini;
    public Transform foot_mini;
    public Transform footSlope_mini;
    public Transform grabPos_mini;
    public Transform kickPos_mini;

    /// <summary>
    /// The girl set serves the girl, rabbit, cat and squirrel characters alike; only the animator
    /// controllers assigned in SetCharacter differ.
    /// </summary>
    public Transform groundCheck_girl;
    public Transform head_girl;
    public Transform arm_girl;
    public Transform body_girl;
    public Transform foot_girl;
    public Transform footSlope_girl;
    public Transform grabPos_girl;
    public Transform shootPos_girl;
    public Transform kickPos_girl;
    /// <summary>
    /// Its Animator (anim_jump) receives the DoubleJump trigger when an air jump is taken by a
    /// character that can double jump.
    /// </summary>
    public Transform jumpPongPong;

    /// <summary>
    /// The four part animators are fetched again from the active skin on every SetCharacter.
    /// anim_jump and anim_water are fetched once in Start.
    /// </summary>
    Animator anim_head;
    Animator anim_arm;
    Animator anim_body;
    Animator anim_foot;
    Animator anim_kick;
    Animator anim_jump;
    Animator anim_water;

    [HideInInspector]
    public Transform cameraFollowAnchor;

    /// <summary>
    /// Exposed only through DamagePoint; nothing in this class reads it.
    /// </summary>
    [SerializeField] int enemyDamagePoint = 2;

    /// <summary>
    /// Read by PopupLife1up: the rise in local units, the Lerp rate per second, and the seconds
    /// held at the top before snapping back.
    /// </summary>
    public float lifeupPopLength;
    public float lifeupPopSpeed;
    public float lifeupStayTime;


    //  Character's Skin Colliders
    BoxCollider2D headCollider_mini;
    BoxCollider2D headCollider_girl;

    /// <summary>
    /// All eight colliders are cached in Start from the skin transforms, and the properties below
    /// read them.
    /// </summary>
    BoxCollider2D bodyCollider_mini;
    BoxCollider2D bodyCollider_girl;

    BoxCollider2D footCollider_mini;
    BoxCollider2D footCollider_girl;
    CircleCollider2D footSlopeCollider_mini;
    CircleCollider2D footSlopeCollider_girl;

    /// <summary>
    /// Each property resolves to the active skin at call time. A collider or transform a caller
    /// keeps across a character change refers to the skin that is now hidden.
    /// </summary>
    public BoxCollider2D HeadCollider { get { return IsMini ? headCollider_mini : headCollider_girl; } }
    public BoxCollider2D BodyCollider { get { return IsMini ? bodyCollider_mini : bodyCollider_girl; } }
    public BoxCollider2D FootCollider { get { return IsMini ? footCollider_mini : footCollider_girl; } }
    public CircleCollider2D FootSlopeCollider { get { return IsMini ? footSlopeCollider_mini : footSlopeCollider_girl; } }
    /// <summary>
    /// On a slope the circle collider is the one in use, because Update disables the box foot
    /// collider there. Ground probes measure from whichever is active.
    /// </summary>
    public Collider2D CurFootCollider { get { return onSlope ? FootSlopeCollider as Collider2D : FootCollider as Collider2D; } }
    /// <summary>
    /// GetComponents builds a new array on each call and sees only colliders on this root object,
    /// not those on the skin children.
    /// </summary>
    public Collider2D[] PlayerColliders { get { return GetComponents<Collider2D>(); } }

    public Transform Head { get { return IsMini ? head_mini : head_girl; } }
    public Transform Body { get { return IsMini ? body_mini : body_girl; } }
    public Transform Arm { get { return IsMini ? arm_mini : arm_girl; } }
    public Transform Foot { get { return IsMini ? foot_mini : foot_girl; } }

    public Animator Anim_arm { get { return anim_arm; } }

    /// <summary>
    /// Width is the body collider width less skinWidth; height is the real character height less
    /// 0.375.
    /// </summary>
    public Vector2 GroundStuckBodySize { get { return new Vector2(BodyCollider.size.x - skinWidth, RedyHeight_real - 0.375f); } }
    /// <summary>
    /// Center of a box of real height whose bottom sits half the full height below the transform.
    /// Example: full height 2, real 1.2, y 5 gives 5 − 1 + 0.6 = 4.6, so the box runs from 4.0 to
    /// 5.2.
    /// </summary>
    public Vector2 RedyBoundsCenter { get { return new Vector2(BodyCollider.bounds.center.x, transform.position.y - RedyHeightHalf + RedyHeightHalf_real); } }
    /// <summary>
    /// Reads and writes the material of the active skin's box foot only; the hidden skin's foot
    /// keeps its own.
    /// </summary>
    public PhysicsMaterial2D FootPhysicsMaterial {
        get { return FootCollider.sharedMaterial; }
        set { FootCollider.sharedMaterial = value; }
    }

    /// <summary>
    /// Heights come from GameMngr and are scaled by the current y scale. The real height uses the
    /// mini value while IsMini.
    /// </summary>
    public float RedyHeight { get { return GameMngr.redyHeight * transform.localScale.y; } }
    public float RedyHeight_real { get { return (IsMini ? GameMngr.redyHeight_real_mini : GameMngr.redyHeight_real) * transform.localScale.y; } }
    public float RedyHeightHalf { get { return RedyHeight / 2f; } }
    /// <summary>
    /// Equal to RedyHeight_real / 2, computed again from the GameMngr values.
    /// </summary>
    public float RedyHeightHalf_real { get { return (IsMini ? GameMngr.redyHeight_real_mini : GameMngr.redyHeight_real) * transform.localScale.y / 2f; } }

    /// <summary>
    /// Written by SetCharacter, SetRedyMini and GetHurt's dead path. IsMini and every
    /// skin-dependent property read it.
    /// </summary>
    PlayerCharacterState characterState;
    public PlayerCharacterState CharacterState { get { return characterState; } }

    /// <summary>
    /// Target set by GoPickupItem. CharacterChanged applies it once the change animation ends.
    /// </summary>
    PlayerCharacterState characterChangeTo;
    /// <summary>
    /// Overwritten in Start from GameMngr.CurPlayerCharacter before InitializePlayer reads it.
    /// </summary>
    public PlayerCharacterState initCharacterState;

    /// <summary>
    /// Becomes hurt, then recovering, then active again through the damage coroutines, or dead.
    /// Dead ignores ordinary hits while the state is hurt or recovering.
    /// </summary>
    [SerializeField] PlayerState playerState;

    public PlayerState State { get { return playerState; } }

    /// <summary>
    /// While set, Dead ignores ordinary hits and Update turns enemy layer collision back on.
    /// </summary>
    bool super = false;

    public bool IsSuper {
        get { return super; }
        set { super = value; }
    }

    public bool IsMini { get { return characterState == PlayerCharacterState.mini; } }

    /// <summary>
    /// True while the cat water action runs; Flip() does nothing during that time.
    /// </summary>
    bool catIsWater = false;
    /// <summary>
    /// WaterActionFinished uses only its x to place the player after the action.
    /// </summary>
    Vector3 waterEndPosition;

    public bool IsCatWater {
        get { return catIsWater; }
        set { catIsWater = value; }
    }

    public Vector3 WaterEndPosition {
        get { return waterEndPosition; }
        set { waterEndPosition = value; }
    }

    /// <summary>
    /// True from the moment GoPickupItem starts a change until SetCharacter finishes. GoShoot will
    /// not release a grabbed object in between.
    /// </summary>
    bool isChangingCharacter = false;

    /// <summary>
    /// onLogPathEntree blocks sitting. onLogPath locks the control pad, blocks running and skips
    /// the extra fall gravity.
    /// </summary>
    bool onLogPathEntree = false;
    bool onLogPath = false;

    public bool IsOnLogPathEntree {
        get { return onLogPathEntree; }
        set { onLogPathEntree = value; }
    }

    public bool IsOnLogPath {
        get { return onLogPath; }
        set { onLogPath = value; }
    }

    [HideInInspector]
    bool lockControllpad = false;
    /// <summary>
    /// The getter is true while the manual lock, the log path or the cannon applies. The setter
    /// changes only the manual lock, so setting false does not unlock during a log path or cannon.
    /// </summary>
    public bool LockControllPad {
        get { return lockControllpad || onLogPath || InCanon; }
        set { lockControllpad = value; }
    }

    [SerializeField] PlayerMoveState moveState;
    public PlayerMoveState MoveState { get { return moveState; } }

    /// <summary>
    /// Both Flip overloads keep this in step with the sign of transform.localScale.x. FacingDir
    /// turns it into ±1 for forces and raycast directions.
    /// </summary>
    bool facingRight = true;
    public bool FacingRight { get { return facingRight; } }
    public float FacingDir { get { return facingRight ? 1 : -1; } }
    

    bool running = false;
    public bool Running {
        get { return running; }
        set { running = value; }
    }

    /// <summary>
    /// Set by GoInCanon and GoOutCanon. FixedUpdate freezes the body once its squared distance to
    /// canonPos is at most 0.1, which is about 0.32 units.
    /// </summary>
    bool inCanon = false;
    public bool InCanon { get { return inCanon; } }
    Vector3 canonPos;

    bool warping = false;
    public bool IsWarping {
        get { return warping; }
        set { warping = value; }
    }

    /// <summary>
    /// While set, walk forces are skipped and the Speed animation reads 0. GoJump disconnects
    /// connectedSlideJoint, and SetCharacter re-enables its player mask when playerInBox is set.
    /// </summary>
    bool connectedToEnemy = false;
    /// <summary>
    /// While set, GoIdle skips its braking force.
    /// </summary>
    bool inEnemyBox = false;
    SlideJointController connectedSlideJoint;

    public bool IsConnectedToEnemy {
        get { return connectedToEnemy; }
        set { connectedToEnemy = value; }
    }

    public bool IsInEnemyBox {
        get { return inEnemyBox; }
        set { inEnemyBox = value; }
    }

    public SlideJointController ConnectedSlideJoint {
        get { return connectedSlideJoint; }
        set { connectedSlideJoint = value; }
    }


    /// <summary>
    /// Collider found under the foot on WalkableLayer by Update's probe, or null. The bool property
    /// uses Unity's object-to-bool test.
    /// </summary>
    [SerializeField] Collider2D grounded = null;
    public bool Grounded { get { return grounded; } }

    /// <summary>
    /// Collider on PlayerCanGetOnLayer found by a wider circle. Update clears it again when it
    /// carries IgnorePlayerCollider, or when it is a one-way platform and the player is rising.
    /// </summary>
    [SerializeField] Collider2D onGroundlike = null;
    public bool OnGroundlike { get { return onGroundlike; } }

    /// <summary>
    /// Ray length for the three slope probes, set once in InitializePlayer to the foot width of the
    /// starting character.
    /// </summary>
    float hitSlopeLength = 0f;
    /// <summary>
    /// Rays from groundCheck: F points along the facing direction, B against it, and V straight
    /// down.
    /// </summary>
    RaycastHit2D hitSlopeF;
    RaycastHit2D hitSlopeB;
    RaycastHit2D hitSlopeV;
    bool onSlope = false;
    public bool OnSlope { get { return onSlope; } }

    /// <summary>
    /// Impulse vectors. Their x parts are signed at use by FacingDir, by the wall normal or by
    /// horizontal, and the jump variants are scaled by jumpScale.
    /// </summary>
    public Vector2 enemyBounceForce;
    public Vector2 enemyBounceForcePlus;
    public Vector2 wallJumpForce;
    public Vector2 climbJumpForce;
    public Vector2 throwForce;
    public Vector2 throwForceUp;

    /// <summary>
    /// walkMaxSpeed and runMaxSpeed are checked before force is added, so a single AddForce can
    /// carry speed a little past them. The Run animation starts above walkMaxSpeed + 0.5.
    /// </summary>
    public float movementForce;
    public float runForce;
    public float walkMaxSpeed;
    public float runMaxSpeed;
    public float slopeClimbAddSpeed;
    public float slopeDescendDragSpeed;

    /// <summary>
    /// While enterStageEnding, EndingSpeedMplr scales both the speed caps and the walk force in
    /// GoRight and GoLeft; otherwise it is 1.
    /// </summary>
    public float endingSpeedMplr;
    bool enterStageEnding = false;
    bool touchEndingStone = false;
    float EndingSpeedMplr { get { return enterStageEnding ? endingSpeedMplr : 1; } }

    public bool EnterStageEnding {
        get { return enterStageEnding; }
        set { enterStageEnding = value; }
    }

    public bool TouchEndingStone {
        get { return touchEndingStone; }
        set { touchEndingStone = value; }
    }

    /// <summary>
    /// −1, 0 or 1, set by GoLeft, GoRight, GoIdle and SetCharacter. It drives flipping, slope
    /// handling, sitting and the moving-object Speed value.
    /// </summary>
    int horizontal;

    public int Horizontal {
        get { return horizontal; }
    }

    /// <summary>
    /// −1, 0 or 1 from GoDown, GoUp and the idle resets.
    /// </summary>
    int vertical;
    public int Vertical { get { return vertical; } }

    bool onMovingObject = false;
    public bool IsOnMovingObject {
        get { return onMovingObject; }
        set { onMovingObject = value; }
    }

    /// <summary>
    /// Recomputed every Update: standing on ground or groundlike, not jumping, not shooting, no
    /// horizontal input and not at a log path entrance.
    /// </summary>
    bool canSitDown = false;
    public bool CanSitDown { get { return canSitDown; } }

    /// <summary>
    /// Drag of the Rigidbody2D as configured, captured in Start. linearDragOnJump multiplies walk
    /// and run force while airborne; 1 keeps airborne force equal to ground force.
    /// </summary>
    float linearDragStart;
    public float LinearDragStart { get { return linearDragStart; } }
    public float linearDragOnJump = 1;

    /// <summary>
    /// True below walkMaxSpeed, or below runMaxSpeed while run is touched. Example: caps 4 and 7
    /// with speed 5 give true only while run is touched.
    /// </summary>
    public bool CanAddWalkForce { get { return Mathf.Abs(rb2d.velocity.x) < walkMaxSpeed || (GameMngr.IsTouchingRun && Mathf.Abs(rb2d.velocity.x) < runMaxSpeed) ? true : false; } }

    /// <summary>
    /// Reset to false by every SetCharacter and set to true only for rabbit.
    /// </summary>
    public bool canDoubleJump = false;

    /// <summary>
    /// Jumps apply force × jumpScale as an upward impulse: jumpForce from the ground,
    /// doubleJumpForce in the air. doubleJumpDelay is the number of seconds after a ground jump
    /// before an air press is accepted.
    /// </summary>
    public float jumpScale = 1;
    public float jumpForce;
    public float doubleJumpForce;
    public float hangJumpForce;
    public float doubleJumpDelay = 0f;
    float doubleJumpDelayTimer = 0f;

    public float JumpScale {
        get { return jumpScale; }
        set { jumpScale = value; }
    }

    /// <summary>
    /// While Space is held, GoJumpHang counts jumpHangTimer down from jumpHangTime; EndJump refills
    /// it. The setter lets other code cut the hang short.
    /// </summary>
    public float jumpHangTime;
    float jumpHangTimer;
    public float JumpHangTimer {
        set { jumpHangTimer = value; }
    }

    /// <summary>
    /// doubleJump is true once the air jump is spent, or once it was attempted by a character
    /// without one; it is cleared on ground. jumping blocks repeated jumps until EndJump.
    /// </summary>
    bool doubleJump = false;
    bool jumping = false;
    public bool IsDoubleJump { get { return doubleJump; } }
    public bool IsJumping { get { return jumping; } }

    /// <summary>
    /// FixedUpdate keeps falling speed at or above minVelocityY through Mathf.Max. fallMultiplier
    /// 1.8 adds 0.8 × normal gravity while falling.
    /// </summary>
    public float minVelocityY;
    float fallMultiplier = 1.8f;

    /// <summary>
    /// Set by GoOutCanon. While rising, GoJump is ignored and Update rescales the vSpeed animation
    /// value.
    /// </summary>
    bool shootJump = false;
    bool lockJump = false;
    public bool LockJump {
        get { return lockJump; }
        set { lockJump = value; }
    }

    Vector2 shootJumpForce = Vector2.zero;

    /// <summary>
    /// Set each frame while the groundlike surface has a BouncerController, to whether jump is
    /// touched. GoJump refuses while it is set on groundlike, and real ground clears it.
    /// </summary>
    bool bouncerBonusJump = false;
    public bool IsBouncerBonusJump {
        get { return bouncerBonusJump; }
        set { bouncerBonusJump = value; }
    }

    /// <summary>
    /// climbJump is not counted here, so a climb jump does not block walk state changes or slope
    /// standing.
    /// </summary>
    public bool OnJumpState { get { return moveState == PlayerMoveState.jump || moveState == PlayerMoveState.doubleJump || moveState == PlayerMoveState.wallJump; } }

    bool slidingWall = false;
    public bool SlidingWall {
        get { return slidingWall; }
        set { slidingWall = value; }
    }

    public float wallSlideDrag;
    /// <summary>
    /// Normal of the wall being slid on. GoWallJump acts only when its y is below 0.1, and its x
    /// sets the jump direction and facing.
    /// </summary>
    Vector2 wallHitNomal = Vector2.zero;
    public Vector2 WallHitNomal {
        get { return wallHitNomal; }
        set { wallHitNomal = value; }
    }

    BlockController curClimbBlock = null;
    public BlockController CurClimbBlock {
        get { return curClimbBlock; }
        set { curClimbBlock = value; }
    }

    /// <summary>
    /// Set from outside. GoUp and GoDown start climbing only while it is true, and Update leaves
    /// climb state when it turns false.
    /// </summary>
    bool canClimb = false;
    public bool CanClimb {
        get { return canClimb; }
        set { canClimb = value; }
    }

    public float climbSpeed;

    /// <summary>
    /// Gravity scale captured in Start. It is restored in Update and on a climb jump after climbing
    /// or slope standing set gravity to 0.
    /// </summary>
    float gravityScaleOnGround;
    public float GravityScaleOnGround { get { return gravityScaleOnGround; } }

    /// <summary>
    /// Minimum seconds between squirrel acorn shots; shootingTimer counts down in Update.
    /// </summary>
    public float shootingInterval;
    float shootingTimer = 0f;

    bool grabbing = false;
    public bool Grabbing { get { return grabbing; } }

    GameObject grabObject = null;
    public GameObject GrabObject { get { return grabObject; } }

    /// <summary>
    /// Original layer and tag of the grabbed object, saved by GoGrab and restored by GoShoot.
    /// </summary>
    LayerMask grabObjectLayer = new LayerMask();
    string grabObjectTag;

    //  Player Life
    public int initLife = 1;
    /// <summary>
    /// lifeRecoverTime is the number of seconds of enemy immunity after a hurt, counted down in
    /// Update. hurtFreezeTime is how long the stage stays frozen after a hurt.
    /// </summary>
    public float lifeRecoverTime = 0f;
    float lifeRecoverTimer;
    public float hurtFreezeTime = 0f;
    /// <summary>
    /// Lost only when no item pickups remain to absorb a hit. Reaching 0 in GetHurt fails the
    /// stage.
    /// </summary>
    int life;
    public int DamagePoint { get { return enemyDamagePoint; } }
    public int Life {
        get { return life; }
        set { life = value; }
    }

    /// <summary>
    /// Rest positions of life1up for the larger and mini skins, computed in Start and chosen by
    /// IsMini.
    /// </summary>
    Vector3 lifeupLocalPos;
    Vector3 lifeupLocalPos_mini;
    bool isGettingLife = false;

    /// <summary>
    /// When GameMngr.CoinCount reaches this, GoGetCoin grants a life and resets the count to 0.
    /// </summary>
    public int lifeupCoinCount = 100;

    int coinPickupCountInStage = 0;
    public int Coins { get { return coinPickupCountInStage; } }

    /// <summary>
    /// Hit buffer from 0 to 2: mini starts at 0, girl at 1 and the others at 2. Each hurt spends
    /// one before any life is lost.
    /// </summary>
    int itemPickupCount = 0;

    int score;
    public int Score {
        get { return score; }
        set { score = value; }
    }

    /// <summary>
    /// Three collection flags, restored from StageMngr on revival and written through
    /// SetCottoncandy.
    /// </summary>
    bool[] cottoncandy = new bool[3] { false, false, false };
    public bool[] Cottoncandy { get { return cottoncandy; } }

    Vector3 deadLinePlayerPos;
    public Vector3 DeadLinePlayerPos {
        get { return deadLinePlayerPos; }
        set { deadLinePlayerPos = value; }
    }

    /// <summary>
    /// Invoked at the end of SetCharacter and in WaterActionFinished. It starts as an empty lambda,
    /// so it can be called without a null check.
    /// </summary>
    public delegate void AfterSetCharacterDel();
    public AfterSetCharacterDel AfterSetCharacter = () => { };

    /// <summary>
    /// Makes Dead bypass super and hurt immunity. GetHurt then fails the stage even with lives
    /// left, and clears the flag.
    /// </summary>
    bool enterDeadLine = false;
    public bool EnterDeadLine {
        get { return enterDeadLine; }
        set { enterDeadLine = value; }
    }

    /// <summary>
    /// Makes Dead bypass super and hurt immunity; GetHurt clears it and plays the hurt sound.
    /// </summary>
    bool stuckInGround = false;
    public bool IsStuckInGround {
        get { return stuckInGround; }
        set { stuckInGround = value; }
    }

    /// <summary>
    /// These defaults are overwritten by SetCharacter with half and the full foot width.
    /// </summary>
    float groundRadius = 0.2f;
    float groundLikeRadius = 0.45f;
    Rigidbody2D rb2d;

    public Rigidbody2D Rb2d { get { return rb2d; } }

    //  Camera anchor variables
    PlayerCameraAnchor camAnchor;
    /// <summary>
    /// Fall back to zero or false when no PlayerCameraAnchor was found on the instantiated anchor.
    /// </summary>
    public Vector3 CamAnchorOffset { get { return camAnchor ? camAnchor.offset : Vector3.zero; } }
    public bool IsCamAnchorExtended { get { return camAnchor ? camAnchor.IsOffestExtended : false; } }
    public float CamAnchorSpeedY { get { return camAnchor ? camAnchor.speedY : 0f; } }


    //  Properties of the Rigidbody2D
    public Vector2 Velocity {
        get { return rb2d.velocity; }
        set { rb2d.velocity = value; }
    }

    /// <summary>
    /// Write-only helpers that replace one velocity component and keep the other.
    /// </summary>
    public float SetVelocityX {
        set { rb2d.velocity = new Vector2(value, rb2d.velocity.y); }
    }

    public float SetVelocityY {
        set { rb2d.velocity = new Vector2(rb2d.velocity.x, value); }
    }

    public Vector2 Position {
        get { return rb2d.position; }
    }

    public void AddForce(Vector2 velocity) {
        rb2d.AddForce(velocity);
    }

    public void AddForce(Vector2 velocity, ForceMode2D forceMode) {
        rb2d.AddForce(velocity, forceMode);
    }

    public void MovePosition(Vector2 position) {
        rb2d.MovePosition(position);
    }

    public RigidbodyType2D Rb2dBodyType {
        get { return rb2d.bodyType; }
        set { rb2d.bodyType = value; }
    }

    public RigidbodyConstraints2D Rb2dConstraint {
        get { return rb2d.constraints; }
        set { rb2d.constraints = value; }
    }

    public bool Rb2dSimulated {
        get { return rb2d.simulated; }
        set { rb2d.simulated = value; }
    }

    public float Rb2dLinearDrag {
        get { return rb2d.drag; }
        set { rb2d.drag = value; }
    }

    public float Rb2dGravityScale {
        get { return rb2d.gravityScale; }
        set { rb2d.gravityScale = value; }
    }

    [HideInInspector]
    public static PlayerController instance = null;

    void Awake()
    {
        // The first controller becomes the static instance; any later one destroys its own
        // GameObject.
        if (!instance)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        // Instantiates a camera anchor at the player position, named after the prefab and placed
        // first among its siblings. cameraFollowAnchor and camAnchor both refer to it.
        var instantiateCam = Instantiate(Prefabs.playerCamAnchor, transform.position, Quaternion.identity);
        instantiateCam.name = Prefabs.playerCamAnchor.name;
        instantiateCam.transform.SetAsFirstSibling();
        cameraFollowAnchor = instantiateCam.transform;

        camAnchor = instantiateCam.GetComponent<PlayerCameraAnchor>();
    }

    private void OnDestroy()
    {
        // Layer-collision ignores are global Physics2D settings that outlive this object, so they
        // are switched back on here in case it is destroyed during recovery.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("EnemyBullet"), false);
    }

    /// <summary>
    /// Order matters: colliders and rb2d are cached before InitializePlayer, which calls
    /// SetCharacter and reads FootCollider.
    /// </summary>
    void Start()
    {
        //  Colliders starting value
        headCollider_mini = head_mini.GetComponent<BoxCollider2D>();
        headCollider_girl = head_girl.GetComponent<BoxCollider2D>();

        bodyCollider_mini = body_mini.GetComponent<BoxCollider2D>();
        bodyCollider_girl = body_girl.GetComponent<BoxCollider2D>();

        footCollider_mini = foot_mini.GetComponent<BoxCollider2D>();
        footCollider_girl = foot_girl.GetComponent<BoxCollider2D>();

        footSlopeCollider_mini = footSlope_mini.GetComponent<CircleCollider2D>();
        footSlopeCollider_girl = footSlope_girl.GetComponent<CircleCollider2D>();

        rb2d = GetComponent<Rigidbody2D>();

        anim_jump = jumpPongPong.GetComponent<Animator>();
        anim_water = catWaterAction.GetComponent<Animator>();

        anim_jump.SetAnimFreezing(false);
        anim_water.SetAnimFreezing(false);

        initCharacterState = (PlayerCharacterState)GameMngr.CurPlayerCharacter;
        starShield.gameObject.SetActive(false);
        catWaterAction.gameObject.SetActive(false);

        jumpHangTimer = jumpHangTime;

        // Baseline gravity and drag are read from the Rigidbody2D as configured, before any code
        // in this class changes them.
        gravityScaleOnGround = rb2d.gravityScale;
        linearDragStart = rb2d.drag;

        lifeupLocalPos = life1up.localPosition;
        // The mini popup position is offset in y from the larger skin's by
        // GameMngr.RedyHeightDiffHalf − 0.3.
        lifeupLocalPos_mini = new Vector3(life1up.localPosition.x, life1up.localPosition.y + (GameMngr.RedyHeightDiffHalf - 0.3f), life1up.localPosition.z);

        InitializePlayer();

        // Assigned last. Update calls the delegate on a Space press, so reassigning it replaces
        // the jump action.
        GoJumpDel = GoJump;
    }

    public delegate void JumpDel();
    public JumpDel GoJumpDel;

    void InitializePlayer()
    {
        // A RevivalPos of exactly zero means no revival point. Otherwise the player, camera anchor
        // and stage camera move there and the cottoncandy flags are restored.
        if (StageMngr.RevivalPos != Vector3.zero)
        {
            transform.position = StageMngr.RevivalPos;
            cameraFollowAnchor.position = StageMngr.RevivalPos;
            cottoncandy[0] = StageMngr.RevivalCottoncandy[0];
            cottoncandy[1] = StageMngr.RevivalCottoncandy[1];
            cottoncandy[2] = StageMngr.RevivalCottoncandy[2];

            StageMngr.StageCamera.MoveTo(StageMngr.RevivalPos);
        }
        else
        {
            StageMngr.StageCamera.MoveTo(Player.transform.position);
        }

        playerState = PlayerState.active;
        life = initLife;

        SetCharacter(initCharacterState);

        // Sets the hit buffer to match the starting character: mini 0, girl 1, any other 2.
        itemPickupCount = initCharacterState == PlayerCharacterState.mini ? 0 : initCharacterState == PlayerCharacterState.girl ? 1 : 2;
        // Uses the foot width of the starting character; later character changes do not update it.
        hitSlopeLength = FootCollider.bounds.size.x;

        SetFloatAnimationAllPart("AnimSpeedMultiplier", 1f);
    }

    /// <summary>
    /// Turns physics off and clears input at the start. At the end it turns simulation back on,
    /// clears isChangingCharacter and Freezing, and reconciles jump, move and hold state with the
    /// buttons still touched.
    /// </summary>
    void SetCharacter(PlayerCharacterState state)
    {
        rb2d.simulated = false;

        vertical = 0;
        horizontal = 0;

        characterState = state;

        // The grabbed object is unparented first because deactivating the old grab position would
        // also deactivate its children. It is parented to the new grabPos further down.
        if (grabbing && grabObject)
        {
            grabObject.transform.SetParent(null);
        }

        // A trigger body collider left over from earlier code is made solid again on both skins.
        bodyCollider_mini.isTrigger = false;
        bodyCollider_girl.isTrigger = false;

        canDoubleJump = false;

        //  When character chaned to Redy mini
        if (IsMini)
        {
            head_mini.gameObject.SetActive(true);
            arm_mini.gameObject.SetActive(true);
            body_mini.gameObject.SetActive(true);
            foot_mini.gameObject.SetActive(true);
            footSlope_mini.gameObject.SetActive(true);
            grabPos_mini.gameObject.SetActive(true);
            kickPos_mini.gameObject.SetActive(true);
            groundCheck_mini.gameObject.SetActive(true);

            head_girl.gameObject.SetActive(false);
            arm_girl.gameObject.SetActive(false);
            body_girl.gameObject.SetActive(false);
            foot_girl.gameObject.SetActive(false);
            footSlope_girl.gameObject.SetActive(false);
            grabPos_girl.gameObject.SetActive(false);
            kickPos_girl.gameObject.SetActive(false);
            groundCheck_girl.gameObject.SetActive(false);

            grabPos = grabPos_mini;
            groundCheck = groundCheck_mini;
            shootPos = shootPos_girl;

            anim_head = head_mini.GetComponent<Animator>();
            anim_arm = arm_mini.GetComponent<Animator>();
            anim_body = body_mini.GetComponent<Animator>();
            anim_foot = foot_mini.GetComponent<Animator>();
            anim_kick = kickPos_mini.GetComponent<Animator>();

            anim_head.runtimeAnimatorController = Anims.anim_mini_head;
            anim_arm.runtimeAnimatorController = Anims.anim_mini_arm;
            anim_body.runtimeAnimatorController = Anims.anim_mini_body;
            anim_foot.runtimeAnimatorController = Anims.anim_mini_foot;
        }
        else
        {
            head_mini.gameObject.SetActive(false);
            arm_mini.gameObject.SetActive(false);
            body_mini.gameObject.SetActive(false);
            foot_mini.gameObject.SetActive(false);
            footSlope_mini.gameObject.SetActive(false);
            grabPos_mini.gameObject.SetActive(false);
            kickPos_mini.gameObject.SetActive(false);
            groundCheck_mini.gameObject.SetActive(false);

            head_girl.gameObject.SetActive(true);
            arm_girl.gameObject.SetActive(true);
            body_girl.gameObject.SetActive(true);
            foot_girl.gameObject.SetActive(true);
            footSlope_girl.gameObject.SetActive(true);
            grabPos_girl.gameObject.SetActive(true);
            kickPos_girl.gameObject.SetActive(true);
            groundCheck_girl.gameObject.SetActive(true);

            grabPos = grabPos_girl;
            shootPos = shootPos_girl;
            groundCheck = groundCheck_girl;

            anim_head = head_girl.GetComponent<Animator>();
            anim_arm = arm_girl.GetComponent<Animator>();
            anim_body = body_girl.GetComponent<Animator>();
            anim_foot = foot_girl.GetComponent<Animator>();
            anim_kick = kickPos_girl.GetComponent<Animator>();

            // Mini controllers were assigned above. This switch gives the shared larger skin its
            // controllers per character, and only rabbit turns double jump on.
            switch (characterState)
            {
                case PlayerCharacterState.girl:
                    anim_head.runtimeAnimatorController = Anims.anim_girl_head;
                    anim_arm.runtimeAnimatorController = Anims.anim_girl_arm;
                    anim_body.runtimeAnimatorController = Anims.anim_girl_body;
                    anim_foot.runtimeAnimatorController = Anims.anim_girl_foot;
                    break;
                case PlayerCharacterState.rabbit:
                    anim_head.runtimeAnimatorController = Anims.anim_rabbit_head;
                    anim_arm.runtimeAnimatorController = Anims.anim_rabbit_arm;
                    anim_body.runtimeAnimatorController = Anims.anim_rabbit_body;
                    anim_foot.runtimeAnimatorController = Anims.anim_rabbit_foot;
                    canDoubleJump = true;
                    break;
                case PlayerCharacterState.cat:
                    anim_head.runtimeAnimatorController = Anims.anim_cat_head;
                    anim_arm.runtimeAnimatorController = Anims.anim_cat_arm;
                    anim_body.runtimeAnimatorController = Anims.anim_cat_body;
                    anim_foot.runtimeAnimatorController = Anims.anim_cat_foot;
                    break;
                case PlayerCharacterState.squirrel:
                    anim_head.runtimeAnimatorController = Anims.anim_squirrel_head;
                    anim_arm.runtimeAnimatorController = Anims.anim_squirrel_arm;
                    anim_body.runtimeAnimatorController = Anims.anim_squirrel_body;
                    anim_foot.runtimeAnimatorController = Anims.anim_squirrel_foot;
                    break;
            }
        }

        // Makes the new skin's sprites visible and clears any sprite mask, such as one left from a
        // cannon.
        SetActiveSprite(true);
        SetSpriteMask(false);

        anim_body.SetLayerWeight(anim_body.GetLayerIndex("WholeAction Layer"), 1f);

        // Example: a foot width of 0.6 gives groundRadius 0.3 and groundLikeRadius 0.6.
        groundRadius = FootCollider.size.x * 0.5f;
        groundLikeRadius = FootCollider.size.x * 1f;

        // The mask follows the popup so that both sit at the new skin's rest position.
        life1up.localPosition = IsMini ? lifeupLocalPos_mini : lifeupLocalPos;
        life1upMask.localPosition = life1up.localPosition;


        // The new part animators start fresh, so an ongoing recovery has to set its animation
        // again.
        if (playerState == PlayerState.recovering)
        {
            SetBoolAnimationAllPart("Recovery", true);
        }

        // Shows the held object again at the new grab position. Arm order 5 keeps the arm drawn
        // over the held sprite's order 4.
        if (grabbing && grabObject)
        {
            SetBoolAnimationAllPart("Hold", true);
            grabObject.transform.position = grabPos.position;
            grabObject.transform.SetParent(grabPos);
            grabObject.GetComponent<SpriteRenderer>().enabled = true;

            Arm.GetComponent<SpriteRenderer>().sortingOrder = 5;

            gameObject.IgnoreCollisions2DOfChildren(grabObject, true);
        }

        if(connectedToEnemy && connectedSlideJoint && connectedSlideJoint.playerInBox)
        {
            connectedSlideJoint.SetActivePlayerMask(true);
        }

        if (IsSuper && starShield.gameObject.activeSelf)
        {
            starShield.GetComponent<StarShieldController>().SetStarShieldPos();
        }

            AfterSetCharacter();

        rb2d.simulated = true;
        isChangingCharacter = false;
        StageMngr.Freezing = false;

        // Release handlers that Update did not run while the change was in progress are replayed
        // here against the current touch state.
        if (!GameMngr.IsTouchingJump)
        {
            EndJump();
        }

        if (!GameMngr.IsTouchingRight && !GameMngr.IsTouchingLeft)
        {
            GoIdle();
        }

        // Run released while holding throws the object, the same as the F key-up branch in Update.
        if (grabbing && !GameMngr.IsTouchingRun)
        {
            GoShoot(ShootOption.shoot);
        }
    }

    /// <summary>
    /// Each frame runs, in order: animation speed, timers, slope probes, ground probes, move-state
    /// corrections, animation parameters, enemy layer ignores and flipping. Keyboard input comes
    /// last and only while the pad is unlocked.
    /// </summary>
    void Update()
    {
        //  Set update timeScale
        SetFloatAnimationAllPart("AnimSpeedMultiplier", StageMngr.FreezingPlayer ? 0f : 1f);

        // At stage end, once the body sprite is off screen, physics stops and the rest of the
        // frame is skipped.
        if(StageMngr.IsStageEnd && !Body.GetComponent<SpriteRenderer>().isVisible)
        {
            Rb2dSimulated = false;
            return;
        }

        anim_water.SetAnimFreezing(StageMngr.FreezingPlayer);
        anim_jump.SetAnimFreezing(StageMngr.FreezingPlayer);

        // While frozen, the timers do not advance, so cooldowns and recovery pause with the game.
        if (StageMngr.FreezingPlayer)
            return;

        if (life <= 0)
            return;

        // These timers count down toward 0 and may end slightly negative; each check uses > 0 or
        // <= 0.
        if (lifeRecoverTimer > 0f)
            lifeRecoverTimer -= Time.deltaTime;

        if (shootingTimer > 0f)
            shootingTimer -= Time.deltaTime;

        if (doubleJumpDelayTimer > 0f)
            doubleJumpDelayTimer -= Time.deltaTime;


        // Three foot-width rays from groundCheck run forward, backward and down. Idle input holds
        // the player still; a forward hit climbs; a down plus back hit descends. If the slope
        // layer touches but neither F nor V hits, onSlope keeps its previous value.
        if (Physics2D.IsTouchingLayers(FootSlopeCollider, GameMngr.SlopeLayer))
        {
            hitSlopeF = Physics2D.Raycast(groundCheck.position, Vector2.right * FacingDir, hitSlopeLength, GameMngr.SlopeLayer);
            hitSlopeB = Physics2D.Raycast(groundCheck.position, Vector2.left * FacingDir, hitSlopeLength, GameMngr.SlopeLayer);
            hitSlopeV = Physics2D.Raycast(groundCheck.position, Vector2.down, hitSlopeLength, GameMngr.SlopeLayer);

            if (hitSlopeF || hitSlopeV)
            {
                onSlope = true;

                if(horizontal == 0)
                {
                    StandSlope();
                }
                else
                {
                    if (hitSlopeF)
                    {
                        ClimbSlope();
                    }
                    else if (hitSlopeV && hitSlopeB)
                    {
                        DescendSlope();
                    }
                }
            }
        }
        else
        {
            onSlope = false;
        }

        // The box foot collider is switched off on slopes so that only the circle foot touches the
        // incline.
        FootCollider.enabled = !onSlope;

        if (onSlope)
        {
            // On a slope the probe is a circle of groundRadius whose bottom sits 0.05 below the
            // bottom of the current foot collider.
            Vector2 groundCheckPos = new Vector2(Player.CurFootCollider.bounds.center.x, Player.CurFootCollider.bounds.min.y + (groundRadius - 0.05f));
            grounded = Physics2D.OverlapCircle(groundCheckPos, groundRadius, GameMngr.WalkableLayer);
        }
        else
        {
            // On flat ground, the probe is a thin box skinWidth tall, 0.05 below the foot bottom
            // and 0.04 narrower than the foot. The narrower width keeps walls beside the player
            // from counting as ground.
            Vector2 groundCheckPos = new Vector2(Player.FootCollider.bounds.center.x, Player.FootCollider.bounds.min.y - 0.05f);
            grounded = Physics2D.OverlapBox(groundCheckPos, new Vector2(Player.FootCollider.bounds.size.x - 0.04f, skinWidth), 0f, GameMngr.WalkableLayer);
        }

        // The groundlike circle's bottom reaches 0.5 below the foot. Example: radius 0.6 puts its
        // center 0.1 above the foot bottom.
        Vector2 groundLikeCheckPos = new Vector2(Player.CurFootCollider.bounds.center.x, Player.CurFootCollider.bounds.min.y + (groundLikeRadius - 0.5f));
        onGroundlike = Physics2D.OverlapCircle(groundLikeCheckPos, groundLikeRadius, GameMngr.PlayerCanGetOnLayer);

        canSitDown = ((grounded || onGroundlike) && !(OnJumpState || GameMngr.IsTouchingShoot || horizontal != 0) && !onLogPathEntree);

        //  If is platformer and hit from bottom, player is not grounded
        if (grounded && !IsOnMovingObject && grounded.transform.HasComponent<PlatformEffector2D>())
        {
            if (rb2d.velocity.y > 0.0f)
            {
                // A foot bottom below the platform's own bottom while rising means the player is
                // passing up through it.
                if(FootCollider.bounds.min.y < grounded.bounds.min.y)
                {
                    grounded = null;
                }
            }
        }

        bool groundLikeIsEnemy = false;
        if (onGroundlike)
        {
            if (onGroundlike.transform.HasComponent<BouncerController>())
            {
                IsBouncerBonusJump = GameMngr.IsTouchingJump;
            }

            // Standing on an enemy sets the Ground animation, but it does not end the jump state
            // or restore the double jump.
            groundLikeIsEnemy = onGroundlike.transform.HasComponent<EnemyContoller>();

            if (onGroundlike.transform.HasComponent<IgnorePlayerCollider>())
            {
                onGroundlike = null;
            }
            else if(onGroundlike.transform.HasComponent<PlatformEffector2D>())
            {
                if(rb2d.velocity.y > 0f)
                {

                    onGroundlike = null;
                }
            }

        }
        if(IsBouncerBonusJump && grounded)
        {
            IsBouncerBonusJump = false;
        }

        SetBoolAnimationAllPart("Ground", grounded || onGroundlike);

        if (anim_body.isActiveAndEnabled)
        {
            anim_body.SetBool("SlidingWall", slidingWall);
        }

        //  Ground response when character on the air
        if (OnJumpState)
        {
            // Velocity below 0.1 allows a small leftover upward speed when landing. On moving
            // objects the velocity is not checked at all.
            if (rb2d.velocity.y < 0.1f || IsOnMovingObject)
            {
                if (grounded || (onGroundlike && !groundLikeIsEnemy))
                {
                    moveState = PlayerMoveState.idle;
                }
            }
        }

        // A wall jump keeps its state only while rising, so input-driven flips resume at the apex.
        if (moveState == PlayerMoveState.wallJump)
        {
            if (rb2d.velocity.y <= 0.0f)
            {
                moveState = PlayerMoveState.idle;
            }
        }

        //  Always set false double jump state when player on the ground
        if (grounded || (onGroundlike && !groundLikeIsEnemy))
        {
            doubleJump = false;
        }

        // A climb jump counts as the spent air jump, so GoJump cannot add another in the air.
        if(moveState == PlayerMoveState.climbJump)
        {
            doubleJump = true;
        }

        if (moveState == PlayerMoveState.climb)
        {
            rb2d.gravityScale = 0.0f;
        }

        //  Enable gravity on bottom immediately
        if (grounded || onGroundlike || !canClimb)
        {
            // On a slope with no horizontal input, gravity stays at the 0 set by StandSlope. On
            // moving objects it is left to whatever set it.
            if (!onSlope || horizontal != 0)
            {
                if (!IsOnMovingObject)
                {
                    rb2d.gravityScale = gravityScaleOnGround;
                }
            }
        }

        if(!canClimb && moveState == PlayerMoveState.climb)
        {
            GoIdle();
        }

        // The 0.5 margin keeps walking at the cap from showing the run animation.
        SetBoolAnimationAllPart("Run", Mathf.Abs(rb2d.velocity.x) > walkMaxSpeed + 0.5) ;

        //  Animations
        if(IsOnMovingObject && horizontal == 0)
        {
            // On a moving object with no input, Speed reads 0, so the carried velocity does not
            // play a walk.
            SetFloatAnimationAllPart("Speed", Mathf.Abs(horizontal));
        }
        else
        {
            SetFloatAnimationAllPart("Speed", IsConnectedToEnemy ? 0 : Mathf.Abs(rb2d.velocity.x));
        }


        if (shootJump)
        {
            if(rb2d.velocity.y > 0.0f && shootJumpForce != Vector2.zero)
            {
                // Cannon launches scale vSpeed by jumpForce / shootJumpForce.y so the animation
                // sees a normal-jump range. Example: jumpForce 10, launch y 20 and vy 8 give 4.
                float playerVY = rb2d.velocity.y * (jumpForce / shootJumpForce.y);
                SetFloatAnimationAllPart("vSpeed", playerVY);
            }
            else
            {
                // The first frame that is no longer rising ends the cannon jump and clears the
                // launch force.
                shootJump = false;
                shootJumpForce = Vector2.zero;
                SetFloatAnimationAllPart("vSpeed", rb2d.velocity.y);
            }
        }
        else
        {
            SetFloatAnimationAllPart("vSpeed", !IsOnMovingObject ? rb2d.velocity.y : 0);
        }

        SetFloatAnimationAllPart("ClimbSpeed", moveState == PlayerMoveState.climb ? Mathf.Abs(rb2d.velocity.y) : 0);
        SetBoolAnimationAllPart("Climbing", moveState == PlayerMoveState.climb);

        //  If player body touch enemy, ignore enemy collider
        if(playerState == PlayerState.recovering && !IsSuper)
        {
            UpdateEnemyLayerIgnore();
        }

        //  if super
        if (IsSuper && Physics2D.GetIgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy")))
        {
            // Super turns Player–Enemy and Player–PassingEnemy collision back on, even in the
            // middle of a recovery.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), false);
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), false);
        }

        // During a wall jump, input does not flip the player, so the facing set by
        // Flip(wallHitNomal) holds.
        if (moveState != PlayerMoveState.wallJump)
        {
            if (horizontal > 0 && !facingRight || horizontal < 0 && facingRight)
            {
                Flip();
            }
        }

        // Locking the pad also ends running, because the F key-up below would not be read while
        // locked.
        if(LockControllPad && running)
        {
            running = false;
        }

        // Only keyboard input follows, so probes, physics helpers and animation above still run
        // while locked.
        if (LockControllPad)
            return;
        
        //  when letting hand off the down key or no longer touching platform down button
        if (Input.GetKeyUp(KeyCode.DownArrow) || !canSitDown)
        {
            GoStandUp();
        }

        //  When pressing the key
        if (Input.GetKey(KeyCode.RightArrow))
        {
            GoRight();
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            GoLeft();
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            GoUp();
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            GoDown();
        }

        if (Input.GetKey(KeyCode.F))
        {
            GoRun();
        }

        // A press while sliding on a wall always goes to a wall jump; otherwise it goes through
        // the replaceable GoJumpDel.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (slidingWall)
            {
                GoWallJump();
            }
            else
            {
                GoJumpDel();
            }
        }

        if (Input.GetKey(KeyCode.Space))
        {
            if (!slidingWall)
            {
                GoJumpHang();
            }
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            GoShoot(ShootOption.shoot);
        }

        //  When letting hand off the key
        if (Input.GetKeyUp(KeyCode.F))
        {
            running = false;

            if (grabbing)
            {
                GoShoot(ShootOption.shoot);
            }
        }

        if (Input.GetKeyUp(KeyCode.Space))
        {
            EndJump();
        }

        // Releasing any arrow resets horizontal and vertical. An arrow still held sets them again
        // through its GetKey branch on the next frame.
        if (Input.GetKeyUp(KeyCode.RightArrow) ||
            Input.GetKeyUp(KeyCode.LeftArrow) ||
            Input.GetKeyUp(KeyCode.UpArrow) ||
            Input.GetKeyUp(KeyCode.DownArrow))
        {
            GoIdle();
        }
    }

    /// <summary>
    /// Runs each frame while recovering and not super, and decides whether enemies stay passable.
    /// Collision comes back when a stompable enemy is under an airborne player, or a throwable
    /// enemy is just ahead.
    /// </summary>
    void UpdateEnemyLayerIgnore()
    {
        // Length of the three downward probes below the feet.
        float probeLength = 0.35000002f;
        RaycastHit2D enemyBelowHit = new RaycastHit2D();
        if (!grounded)
        {
            // Three rays start skinWidth above the foot bottom: one at the center and two 0.1 in
            // from each edge. They run only while airborne.
            Vector2 downCenter = new Vector2(Player.CurFootCollider.bounds.center.x, Player.CurFootCollider.bounds.min.y + skinWidth);
            Vector2 downLeft = new Vector2(Player.CurFootCollider.bounds.min.x + 0.1f, Player.CurFootCollider.bounds.min.y + skinWidth);
            Vector2 downRight = new Vector2(Player.CurFootCollider.bounds.max.x - 0.1f, Player.CurFootCollider.bounds.min.y + skinWidth);

            RaycastHit2D downCenterHit = Physics2D.Raycast(downCenter, Vector2.down, probeLength, GameMngr.EnemyLayer);
            RaycastHit2D downLeftHit = Physics2D.Raycast(downLeft, Vector2.down, probeLength, GameMngr.EnemyLayer);
            RaycastHit2D downRightHit = Physics2D.Raycast(downRight, Vector2.down, probeLength, GameMngr.EnemyLayer);

            // The first hit wins, in the order center, left, right.
            enemyBelowHit = downCenterHit ? downCenterHit : downLeftHit ? downLeftHit : downRightHit;
        }

        if(enemyBelowHit && enemyBelowHit.collider.transform.HasComponent<EnemyBossController>())
        {
            // A boss counts as below only when the hit lies within skinWidth of its top edge;
            // otherwise the hit is discarded.
            if(enemyBelowHit.point.y < enemyBelowHit.collider.bounds.max.y - skinWidth)
            {
                enemyBelowHit = new RaycastHit2D();
            }
        }

        bool enemyCanDamage = false;
        if(enemyBelowHit && enemyBelowHit.transform.HasComponent<EnemyContoller>())
        {
            EnemyContoller enemy = enemyBelowHit.transform.GetComponent<EnemyContoller>();
            // A hit enemy can still hurt when it is alive and not marked bounceTop. Such an enemy
            // stays passable.
            enemyCanDamage = (enemy.enemyDeadType == EnemyDeadType.notDead && !enemy.bounceTop);
        }

        // The ray length works out to 0.5 units along the facing direction from groundCheck.
        RaycastHit2D enemyAheadHit = Physics2D.Raycast(groundCheck.position, Vector2.right * FacingDir, 0.25f / 0.5f, GameMngr.EnemyLayer);
        bool enemyCanThrow = false;
        if (enemyAheadHit && enemyAheadHit.transform.HasComponent<EnemyContoller>())
        {
            EnemyContoller enemy = enemyAheadHit.transform.GetComponent<EnemyContoller>();
            enemyCanThrow = (enemy.State == EnemyState.canThrow);
        }

        // Ignore is the negation of (stompable below or throwable ahead). Example: an airborne
        // player over a non-damaging enemy collides; a grounded player with nothing ahead passes
        // through.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), (enemyBelowHit && !enemyCanDamage) || enemyCanThrow ? false : true);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), (enemyBelowHit && !enemyCanDamage) || enemyCanThrow ? false : true);
    }

    void OnDrawGizmos()
    {
        // Editor-only drawing of the flat-ground box, the slope circle and the groundlike circle,
        // using the same centers as Update.
        if (instance)
        {
            Vector2 groundCheckPos = new Vector2(Player.FootCollider.bounds.center.x, Player.FootCollider.bounds.min.y - 0.05f);
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(groundCheckPos, new Vector2(Player.FootCollider.size.x, skinWidth));

            Vector2 slopeGroundCheckPos = new Vector2(Player.CurFootCollider.bounds.center.x, Player.CurFootCollider.bounds.min.y + (groundRadius - 0.05f));
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(slopeGroundCheckPos, groundRadius);

            Vector2 groundLikeCheckPos = new Vector2(Player.CurFootCollider.bounds.center.x, Player.CurFootCollider.bounds.min.y + (groundLikeRadius - 0.5f));
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(groundLikeCheckPos, groundLikeRadius);
        }
    }

    /// <summary>
    /// Velocity from the last unfrozen physics step, put back when freezing ends so the player
    /// resumes its motion.
    /// </summary>
    Vector2 storedVelocity;
    bool freezed = false;

    private void FixedUpdate()
    {
        //  stop player's movement
        if (StageMngr.FreezingPlayer)
        {
            // FreezeAll is applied once on entering the freeze. Leaving the freeze sets
            // FreezeRotation, which replaces any other constraints set in between.
            if (!freezed)
            {
                freezed = true;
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

            storedVelocity = rb2d.velocity;
        }

        if (life <= 0)
            return;

        // Extra gravity applies only while falling freely. Example: gravity −9.81, scale 3,
        // multiplier 1.8 and step 0.02 add −0.47 to velocity.y per step.
        if (!slidingWall && !IsOnMovingObject && !onLogPath && !grounded && !onGroundlike)
        {
            if (rb2d.velocity.y < 0.0f)
            {
                Vector2 velocity = rb2d.velocity;
                velocity += Vector2.up * Physics2D.gravity.y * rb2d.gravityScale * (fallMultiplier - 1.0f) * Time.deltaTime;
                SetVelocityY = Mathf.Max(velocity.y, minVelocityY);
            }
        }

        //  if on canon, but isn't frozen
        if (inCanon && canonPos != Vector3.zero && rb2d.constraints != RigidbodyConstraints2D.FreezeAll)
        {
            // The body is frozen once it is within √0.1 ≈ 0.32 units of the cannon position,
            // unless it is frozen already.
            float sqrDistance = (transform.position - canonPos).sqrMagnitude;
            if(Mathf.Abs(sqrDistance) <= 0.1f)
            {
                rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
            }
        }
    }

    /// <summary>
    /// Mirrors the whole hierarchy through a negative x scale, then flips the camera anchor and the
    /// connected slide joint's player position. It does nothing during the cat water action.
    /// </summary>
    public void Flip()
    {
        if (!IsCatWater)
        {
            facingRight = !facingRight;

            Vector3 theScale = transform.localScale;
            theScale.x *= -1f;
            transform.localScale = theScale;

            if (transform.localScale.x < 0f)
            {
                life1up.localScale = new Vector3(life1up.localScale.x * -1f, life1up.localScale.y, life1up.localScale.z);
            }
            else
            {
                life1up.localScale = new Vector3(life1up.localScale.x < 0f ? life1up.localScale.x * -1f : life1up.localScale.x, life1up.localScale.y, life1up.localScale.z);
            }

            camAnchor.Flip();

            if (IsConnectedToEnemy && connectedSlideJoint)
            {
                connectedSlideJoint.FlipPlayerPos();
            }
        }
    }

    /// <summary>
    /// Faces the sign of look.x, with zero counting as right, and acts only when that differs from
    /// the current scale sign. Unlike Flip(), it also turns the grabbed enemy and ignores
    /// IsCatWater.
    /// </summary>
    public void Flip(Vector2 look)
    {
        look = look.x < 0f ? Vector2.left : Vector2.right;

        if (Mathf.Sign(transform.localScale.x) != look.x)
        {
            facingRight = (look == Vector2.right);

            Vector3 theScale = transform.localScale;
            theScale.x = Mathf.Abs(transform.localScale.x) * look.x;
            transform.localScale = theScale;

            if (grabbing)
            {
                grabObject.GetComponent<EnemyContoller>().FlipX(look);
            }

            if (transform.localScale.x < 0f)
            {
                life1up.localScale = new Vector3(life1up.localScale.x * -1f, life1up.localScale.y, life1up.localScale.z);
            }
            else
            {
                life1up.localScale = new Vector3(life1up.localScale.x < 0f ? life1up.localScale.x * -1f : life1up.localScale.x, life1up.localScale.y, life1up.localScale.z);
            }

            camAnchor.Flip();
        }
    }

    void ClimbSlope()
    {
        // The angle between the surface normal and up equals the slope's steepness; 90° or more is
        // a wall or ceiling and is skipped.
        float angle = Vector2.Angle(hitSlopeF.normal, Vector2.up);

        if (angle < 90.0f)
        {
            // Gives a slow player at least half walk speed along its facing so that it can start
            // up the incline.
            if (Mathf.Abs(rb2d.velocity.x) < walkMaxSpeed)
            {
                SetVelocityX = (walkMaxSpeed * 0.5f) * FacingDir;
            }

            // Downward velocity is cleared so the player does not slide back while climbing.
            if (rb2d.velocity.y < 0f)
            {
                rb2d.velocity = Vector2.zero;
            }

            // Example: facing right, velocity (3, 0) and a 30° slope add (0.87, −0.5) ×
            // slopeClimbAddSpeed.
            rb2d.velocity += new Vector2(FacingDir * Mathf.Cos(angle * Mathf.Deg2Rad), -rb2d.velocity.normalized.x * Mathf.Sin(angle * Mathf.Deg2Rad)) * slopeClimbAddSpeed;
        }
    }

    void DescendSlope()
    {
        // Uses the down ray's normal. Example: facing right, velocity (2, −1) normalized gives x ≈
        // 0.89, so on a 30° slope it subtracts (0.87, 0.45) × slopeDescendDragSpeed.
        float angle = Vector2.Angle(hitSlopeV.normal, Vector2.up);

        if (angle < 90.0f)
        {
            rb2d.velocity -= new Vector2(FacingDir * Mathf.Cos(angle * Mathf.Deg2Rad), rb2d.velocity.normalized.x * Mathf.Sin(angle * Mathf.Deg2Rad)) * slopeDescendDragSpeed;
        }
    }

    void StandSlope()
    {
        // Gravity goes to 0 and velocity eases toward zero at rate 20 per second, so an idle
        // player does not slide. Update restores gravity once horizontal input resumes.
        if (onSlope && !OnJumpState)
        {
            rb2d.gravityScale = 0f;
            rb2d.velocity = Vector2.Lerp(rb2d.velocity, Vector2.zero, Time.deltaTime * 20f);
        }
    }

    public void GoIdle()
    {
        // While climbing, the player stops dead on the ladder. Otherwise a one-step force of −vx
        // brakes it, except inside an enemy box, and the jump states are left in place.
        if (moveState == PlayerMoveState.climb && canClimb)
        {
            vertical = 0;
            horizontal = 0;
            rb2d.velocity = Vector2.zero;
        }
        else
        {
            if (!OnJumpState)
            {
                moveState = PlayerMoveState.idle;
            }

            vertical = 0;
            horizontal = 0;

            if (!IsInEnemyBox)
            {
                rb2d.AddForce(new Vector2(rb2d.velocity.x * -1f, 0f));
            }
        }
    }

    public void StopHorizontalMove()
    {
        // The impulse changes velocity by −0.5 × vx / mass. Example: mass 1 and vx 6 leave 3.
        horizontal = 0;
        rb2d.AddForce(new Vector2(rb2d.velocity.x * -0.5f, 0f), ForceMode2D.Impulse);
    }

    public void GoRight()
    {
        // Walk state is set only on ground, outside jump states, and when not running or near a
        // climbable block.
        if (grounded || onGroundlike)
        {
            if (!OnJumpState && !running && !canClimb)
            {
                moveState = PlayerMoveState.walk;
            }
        }

        horizontal = 1;

        // Force is added only under the applicable cap. Example: walkMaxSpeed 4 and an ending
        // multiplier of 0.5 cap walking at 2. While connected to an enemy the direction is still
        // set but no force is added.
        if (!running && Mathf.Abs(rb2d.velocity.x) < walkMaxSpeed * EndingSpeedMplr ||
            running && Mathf.Abs(rb2d.velocity.x) < runMaxSpeed * EndingSpeedMplr)
        {
            if(IsConnectedToEnemy)
            {
                return;
            }

            // Airborne force is also multiplied by linearDragOnJump.
            rb2d.AddForce(new Vector2(((grounded || onGroundlike) ? movementForce * EndingSpeedMplr : movementForce * EndingSpeedMplr * linearDragOnJump) * horizontal, 0));
        }
    }

    public void GoLeft()
    {
        // Same as GoRight with the direction reversed: horizontal becomes −1 and the force points
        // left.
        if (grounded || onGroundlike)
        {
            if (!OnJumpState && !running && !canClimb)
            {
                moveState = PlayerMoveState.walk;
            }
        }

        horizontal = -1;

        if (!running && Mathf.Abs(rb2d.velocity.x) < walkMaxSpeed * EndingSpeedMplr ||
            running && Mathf.Abs(rb2d.velocity.x) < runMaxSpeed * EndingSpeedMplr)
        {
            if (IsConnectedToEnemy)
            {
                return;
            }

            rb2d.AddForce(new Vector2(((grounded || onGroundlike) ? movementForce * EndingSpeedMplr : movementForce * EndingSpeedMplr * linearDragOnJump) * horizontal, 0));
        }
    }

    public void GoRun()
    {
        // The F key does nothing on a log path.
        if (onLogPath)
            return;

        // Needs a direction already set, so F alone does nothing. Update calls this after GoRight
        // and GoLeft, so run force stacks on top of walk force.
        if (moveState != PlayerMoveState.climb && horizontal != 0)
        {
            running = true;

            if (grounded || onGroundlike)
            {
                if (!OnJumpState)
                {
                    moveState = PlayerMoveState.run;
                }
            }

            // The run force follows the facing direction, not horizontal, and none is added while
            // sliding on a wall.
            if (Mathf.Abs(rb2d.velocity.x) < runMaxSpeed && !slidingWall)
            {
                rb2d.AddForce(new Vector2(FacingDir * ((grounded || onGroundlike) ? runForce : runForce * linearDragOnJump), 0));
            }
        }
    }

    public void GoWallJump()
    {
        // Acts only on walls whose normal y is below 0.1. Velocity is cleared so the slide speed
        // does not reduce the impulse, and the normal's x pushes the player away from the wall.
        if(wallHitNomal.y < 0.1f)
        {
            moveState = PlayerMoveState.wallJump;
            Flip(wallHitNomal);

            rb2d.velocity = Vector2.zero;
            rb2d.AddForce(new Vector2(wallJumpForce.x * jumpScale * wallHitNomal.x, wallJumpForce.y * jumpScale), ForceMode2D.Impulse);
        }
    }

    public void GoJump()
    {
        // Ignored during a rising cannon launch or while jumping is locked.
        if (shootJump || lockJump)
            return;

        if (bouncerBonusJump && onGroundlike)
            return;

        // From a ladder the jump always succeeds: gravity is restored and the impulse's x follows
        // the input direction.
        if (moveState == PlayerMoveState.climb)
        {
            moveState = PlayerMoveState.climbJump;
            rb2d.gravityScale = gravityScaleOnGround;
            rb2d.AddForce(new Vector2(climbJumpForce.x * jumpScale * horizontal, climbJumpForce.y * jumpScale), ForceMode2D.Impulse);
            if (GameMngr.ButtonVibes)
            {
                VibeMngr.ButtonVibe();
            }

            SoundMngr.PlaySingle(Sounds.redy_jump, 1f);
            return;
        }

        // Within doubleJumpDelay seconds after a ground jump, air presses are dropped without
        // spending the air jump.
        if (doubleJump == false && !grounded)
        {
            if (doubleJumpDelayTimer > 0f)
            {
                return;
            }
        }

        if (doubleJump == false || grounded)
        {
            if (moveState != PlayerMoveState.wallJump)
            {
                moveState = PlayerMoveState.jump;

                // jumping stays true until EndJump runs on Space release, so one press gives one
                // jump.
                if (!jumping)
                {
                    jumping = true;

                    if (connectedSlideJoint)
                    {
                        connectedSlideJoint.DisconnectSlideJoint();
                    }

                    // The first air press spends the air jump. For characters without double jump
                    // it only zeroes the hang timer and returns, so no impulse is given.
                    if (!doubleJump && !grounded)
                    {
                        doubleJump = true;

                        if (canDoubleJump)
                        {
                            anim_jump.SetTrigger("DoubleJump");
                            moveState = PlayerMoveState.doubleJump;
                        }
                        else
                        {
                            jumpHangTimer = 0f;
                            return;
                        }
                        
                    }

                    // Example: grounded, jumpForce 8 and jumpScale 1.5 give a 12 upward impulse
                    // after velocity.y is zeroed.
                    float force = grounded ? jumpForce : doubleJumpForce;
                    float scale = jumpScale;

                    if (!doubleJump || (doubleJump && canDoubleJump))
                    {
                        // A zero force or scale skips the impulse, sound and vibration, but the
                        // jump state is still set.
                        if (force > 0 && scale > 0)
                        {
                            SetVelocityY = 0;
                            rb2d.AddForce(Vector2.up * (force * scale), ForceMode2D.Impulse);

                            if (GameMngr.ButtonVibes)
                            {
                                VibeMngr.ButtonVibe();
                            }

                            SoundMngr.PlaySingle(Sounds.redy_jump, 1f);
                        }

                        // The delay timer starts only on a ground jump, blocking an immediate air
                        // jump.
                        if (!doubleJump)
                        {
                            doubleJumpDelayTimer = doubleJumpDelay;
                        }
                    }
                }
            }
        }
    }

    public void GoJumpHang()
    {
        if (lockJump)
            return;

        // Adds upward velocity each frame while Space is held, scaled by the remaining timer. Once
        // the timer drops below 0.7 nothing more is added. Example: timer 0.9, hangJumpForce 20
        // and dt 0.016 add 0.288.
        if (jumping && !grounded && jumpHangTimer > 0f)
        {
            jumpHangTimer -= Time.deltaTime;

            if(jumpHangTimer < 0.7f)
                return;

            if (!doubleJump)
            {
                rb2d.velocity += Vector2.up * hangJumpForce * jumpScale * jumpHangTimer * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Called on Space release and after state changes; the next jump gets a full hang time.
    /// </summary>
    public void EndJump()
    {
        jumping = false;
        jumpHangTimer = jumpHangTime;
    }

    public void GoUp()
    {
        // A sleeping body is woken so that the velocity set below takes effect.
        if (rb2d.IsSleeping())
        {
            rb2d.WakeUp();
        }

        vertical = 1;

        if (canClimb)
        {
            // A climb jump is not caught back onto the ladder until it starts falling.
            if(moveState == PlayerMoveState.climbJump)
            {
                if (rb2d.velocity.y > 0.0f)
                    return;
            }

            if(moveState != PlayerMoveState.climb)
            {
                // Starting to climb throws the held object first.
                if (grabbing)
                {
                    GoShoot(ShootOption.shoot);
                }

                moveState = PlayerMoveState.climb;
                SetBoolAnimationAllPart("Climbing", true);
            }

            // The climb speed is constant; it is not a force, so gravity (0 while climbing) does
            // not act on it.
            rb2d.velocity = Vector2.up * climbSpeed;
        }
    }

    public void GoDown()
    {
        if (rb2d.IsSleeping())
        {
            rb2d.WakeUp();
        }

        vertical = -1;

        // Climbs down only while airborne near a climbable block. On the ground, down sits instead
        // when canSitDown.
        if (canClimb && !grounded)
        {
            if (moveState == PlayerMoveState.climbJump)
            {
                return;
            }

            if (moveState != PlayerMoveState.climb)
            {
                // Starting to climb down drops the held object instead of throwing it.
                if (grabbing)
                {
                    GoShoot(ShootOption.drop);
                }

                moveState = PlayerMoveState.climb;
                SetBoolAnimationAllPart("Climbing", true);
            }
            rb2d.velocity = Vector2.down * climbSpeed;
        }

        else if (canSitDown)
        {
            GoSitDown();
        }
    }

    void GoSitDown()
    {
        // Only the larger skin sits. The head animator plays sitting, the other parts go
        // transparent and the head collider is disabled, so the player takes less room.
        if (!IsMini)
        {
            if (anim_body.isActiveAndEnabled)
            {
                anim_body.SetLayerWeight(anim_body.GetLayerIndex("WholeAction Layer"), 1f);
            }

            if (anim_head.isActiveAndEnabled)
            {
                anim_head.SetBool("SitDown", true);
            }

            if (anim_body.isActiveAndEnabled)
            {
                anim_body.SetBool("Transparent", true);
            }

            if (anim_arm.isActiveAndEnabled)
            {
                anim_arm.SetBool("Transparent", true);
            }

            if (anim_foot.isActiveAndEnabled)
            {
                anim_foot.SetBool("Transparent", true);
            }

            HeadCollider.enabled = false;
        }
    }

    public void GoStandUp()
    {
        // Reverses GoSitDown and sets the WholeAction Layer weight to 0, whereas SetCharacter and
        // GoSitDown set it to 1. Mini characters are left untouched.
        if (!IsMini)
        {
            if (anim_body.isActiveAndEnabled)
            {
                anim_body.SetLayerWeight(anim_body.GetLayerIndex("WholeAction Layer"), 0f);
            }

            if (anim_head.isActiveAndEnabled)
            {
                anim_head.SetBool("SitDown", false);
            }

            if (anim_body.isActiveAndEnabled)
            {
                anim_body.SetBool("Transparent", false);
            }

            if (anim_arm.isActiveAndEnabled)
            {
                anim_arm.SetBool("Transparent", false);
            }

            if (anim_foot.isActiveAndEnabled)
            {
                anim_foot.SetBool("Transparent", false);
            }

            HeadCollider.enabled = true;
        }
    }

    public void GoGrab(GameObject obj)
    {
        // Only objects with EnemyContoller are taken, and only while nothing is held.
        if (obj.HasComponent<EnemyContoller>())
        {
            EnemyContoller newEnemy = obj.GetComponent<EnemyContoller>();

            if (!grabbing)
            {
                SetBoolAnimationAllPart("Hold", true);
                gameObject.IgnoreCollisions2DOfChildren(newEnemy.gameObject, true);
                newEnemy.GrabEnemy();

                grabbing = true;
                grabObject = obj;
                // The object is parented to grabPos so that it moves and flips with the player,
                // and it goes to the Grabbed layer until release.
                grabObject.transform.position = grabPos.position;
                grabObject.transform.SetParent(grabPos);

                grabObjectTag = grabObject.tag;
                grabObjectLayer = grabObject.layer;
                grabObject.layer = LayerMask.NameToLayer("Grabbed");

                if (grabObject.HasComponent<BoxCollider2D>())
                {
                    // The held enemy shares the foot's physics material; GoShoot clears it on
                    // release.
                    grabObject.GetComponent<BoxCollider2D>().sharedMaterial = FootCollider.sharedMaterial;
                }

                SpriteRenderer sprite = grabObject.GetComponent<SpriteRenderer>();
                sprite.sortingLayerName = "Player";

                // Sorting order 4 puts the enemy behind the arm (5) on the Player sorting layer.
                sprite.sortingOrder = 4;
                Arm.GetComponent<SpriteRenderer>().sortingOrder = 5;
            }
        }
    }

    public void GoShoot(ShootOption throwOrDrop)
    {
        if (grabbing && grabObject)
        {
            // Release waits while a character change is running, because the held object is hidden
            // and being moved to the new skin.
            if (isChangingCharacter)
                return;

            if(GameMngr.IsTouchingShoot && GameMngr.ButtonVibes)
            {
                VibeMngr.ButtonVibe();
            }

            SetBoolAnimationAllPart("Hold", false);
            anim_kick.SetTrigger("Kick");

            // Returns the object to a parent found through its name prefix, then restores its
            // original layer and tag.
            grabObject.transform.SetParent(grabObject.name.GetPrefix().GetParentObjectByName());
            grabObject.layer = grabObjectLayer;
            grabObject.tag = grabObjectTag;

            if (grabObject.HasComponent<BoxCollider2D>())
            {
                grabObject.GetComponent<BoxCollider2D>().sharedMaterial = null;
            }

            EnemyContoller releasedEnemy = grabObject.GetComponent<EnemyContoller>();
            releasedEnemy.FlipX(facingRight ? Vector2.right : Vector2.left);
            // The released enemy gets a new Rigidbody2D with rotation frozen. A throw sends it
            // along the facing direction; a drop passes zero.
            releasedEnemy.Rb2d = grabObject.AddComponent<Rigidbody2D>();
            releasedEnemy.Rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;

            releasedEnemy.ThrowEnemy(throwOrDrop == ShootOption.shoot ? (Vector2.right * FacingDir) : Vector2.zero);

            // Arm order 2 returns the arm to its place behind the body.
            Arm.GetComponent<SpriteRenderer>().sortingOrder = 2;

            grabbing = false;
            grabObject = null;
        }
        else
        {
            // With nothing held, only the squirrel fires, at most once per shootingInterval.
            if (characterState == PlayerCharacterState.squirrel)
            {
                if (shootingTimer <= 0f)
                {
                    if (GameMngr.IsTouchingShoot && GameMngr.ButtonVibes)
                    {
                        VibeMngr.ButtonVibe();
                    }

                    anim_arm.SetTrigger("Shoot");
                    anim_arm.SetBool("Shooting", true);

                    GameObject acornShoot = InstantiateWithParent(Prefabs.shootingItem_acorn, shootPos.position, Prefabs.shootingItem_acorn.name.GetPrefix(), Prefabs.shootingItem_acorn.name);
                    // The acorn's x scale is signed by FacingDir so that it points the way the
                    // player faces.
                    acornShoot.transform.localScale = new Vector3(acornShoot.transform.localScale.x * FacingDir, acornShoot.transform.localScale.y, acornShoot.transform.localScale.z);

                    shootingTimer = shootingInterval;

                    SoundMngr.PlaySingle(Sounds.redy_throw_acorn, 1f);
                }
            }
        }
    }

    public void GoEnemyBounce()
    {
        // Holding jump gives the stronger bounce. Its x follows the facing direction, and
        // velocity.y is zeroed first so the bounce height does not depend on fall speed.
        Vector2 bouncePower = GameMngr.IsTouchingJump ? enemyBounceForcePlus : enemyBounceForce;

        SetVelocityY = 0;
        rb2d.AddForce(new Vector2(bouncePower.x * FacingDir, bouncePower.y), ForceMode2D.Impulse);
    }

    public void GoEnemyBounce(Vector2 force)
    {
        // Same as above with a caller-given impulse that is not signed by facing.
        SetVelocityY = 0;
        rb2d.AddForce(new Vector2(force.x, force.y), ForceMode2D.Impulse);
    }

    public void GoPickupItem(ItemType item)
    {
        // For non-mini characters a coin only plays its sound.
        if(item == ItemType.coin && !IsMini)
        {
            SoundMngr.PlaySingle(Sounds.item_coin, 1f);
            return;
        }

        // Any item but a star raises the hit buffer, capped at 2. A mini gets a second increment
        // for non-coin items. Example: mini plus potion goes 0 to 2.
        if(item != ItemType.star)
        {
            itemPickupCount = Mathf.Clamp(++itemPickupCount, 0, 2);

            if (characterState == PlayerCharacterState.mini && item != ItemType.coin)
            {
                itemPickupCount = Mathf.Clamp(++itemPickupCount, 0, 2);
            }
        }

        // Items that match the current character, such as a potion for the girl, only raise the
        // buffer and play their sound.
        characterChangeTo = characterState;

        switch(item)
        {
            case ItemType.potion: characterChangeTo = PlayerCharacterState.girl;
                SoundMngr.PlaySingle(Sounds.redy_potion, 1f);
                break;
            case ItemType.carrot: characterChangeTo = PlayerCharacterState.rabbit;
                SoundMngr.PlaySingle(Sounds.redy_rabbit, 1f);
                break;
            case ItemType.mouse: characterChangeTo = PlayerCharacterState.cat;
                SoundMngr.PlaySingle(Sounds.redy_cat, 1f);
                break;
            case ItemType.acorn: characterChangeTo = PlayerCharacterState.squirrel;
                SoundMngr.PlaySingle(Sounds.redy_squirrel, 1f);
                break;
            case ItemType.star:
                SoundMngr.PlaySingle(Sounds.redy_star, 1f);
                starShield.GetComponent<StarShieldController>().CatchStar();

                break;
        }


        if (characterChangeTo != characterState)
        {
            // The change starts here: the held object is hidden, the part sprites are deactivated
            // and the stage freezes. CharacterChanged finishes it after the change animation.
            isChangingCharacter = true;

            if (grabbing)
            {
                grabObject.GetComponent<SpriteRenderer>().enabled = false;
            }

            head_mini.gameObject.SetActive(false);
            arm_mini.gameObject.SetActive(false);
            body_mini.gameObject.SetActive(false);
            foot_mini.gameObject.SetActive(false);
            head_girl.gameObject.SetActive(false);
            arm_girl.gameObject.SetActive(false);
            body_girl.gameObject.SetActive(false);
            foot_girl.gameObject.SetActive(false);

            StageMngr.Freezing = true;
            changeCharacter.GetComponent<PlayerChangeCharacter>().ShowChangeAnimation(characterState, characterChangeTo);
        }
    }

    public void SetCottoncandy(int idx, bool value)
    {
        // Indices at or above the array length of 3 are ignored.
        if(idx < cottoncandy.Length)
        {
            cottoncandy[idx] = value;
        }
    }

    public void CharacterChanged()
    {
        // Applies the pending character from GoPickupItem. If it matches the current one, nothing
        // happens.
        if (characterChangeTo != characterState)
        {
            SetCharacter(characterChangeTo);
        }
    }

    public void GoInCanon(Vector3 canonPlayerPos, bool headMaskOn)
    {
        // A zero cannon position only marks the player as in the cannon. A non-zero one also
        // throws any held object first, stops the body, makes it kinematic and places it there.
        inCanon = true;

        if (grabbing)
        {
            GoShoot(ShootOption.shoot);
        }

        if (canonPlayerPos != Vector3.zero)
        {
            canonPos = canonPlayerPos;

            rb2d.velocity = Vector2.zero;
            rb2d.bodyType = RigidbodyType2D.Kinematic;

            transform.position = new Vector3(canonPlayerPos.x, canonPlayerPos.y, Player.transform.position.z);

            // The body sprite, and a mini's head when headMaskOn, are drawn only outside the
            // cannon's mask.
            SetSpriteMask(Body, true);

            if (IsMini && headMaskOn)
            {
                SetSpriteMask(Head, true);
            }
        }
    }

    public void GoOutCanon(Vector2 shootVelocity)
    {
        // Reverses GoInCanon and launches with the given impulse. shootJump makes Update rescale
        // vSpeed until the player stops rising.
        inCanon = false;
        shootJump = true;
        shootJumpForce = shootVelocity;
        canonPos = Vector3.zero;

        rb2d.bodyType = RigidbodyType2D.Dynamic;
        rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
        rb2d.AddForce(shootVelocity, ForceMode2D.Impulse);

        SetSpriteMask(Body, false);

        if (IsMini)
        {
            SetSpriteMask(Head, false);
        }
    }

    public void GoCatWaterAction()
    {
        // Runs only for the cat, and only when the action is not already showing.
        if (characterState != PlayerCharacterState.cat || catWaterAction.gameObject.activeSelf)
            return;

        // Physics stops and the normal parts are hidden; the water animation then stands in for
        // the player.
        catIsWater = true;
        rb2d.velocity = Vector2.zero;
        rb2d.simulated = false;

        catWaterAction.gameObject.SetActive(true);

        if(super)
        {
            starShield.gameObject.SetActive(false);
        }

        Head.gameObject.SetActive(false);
        Body.gameObject.SetActive(false);
        Arm.gameObject.SetActive(false);
        Foot.gameObject.SetActive(false);

        SoundMngr.PlaySingle(Sounds.redy_cat_slide, 1f);

        anim_water.SetTrigger("WaterAction");
    }

    //  Call by cat_water animation's function
    public void WaterActionFinished()
    {
        // The active check makes repeated calls harmless once the action has been closed.
        if (catWaterAction.gameObject.activeSelf)
        {
            if (super)
            {
                starShield.gameObject.SetActive(true);
            }

            Head.gameObject.SetActive(true);
            Body.gameObject.SetActive(true);
            Arm.gameObject.SetActive(true);
            Foot.gameObject.SetActive(true);

            catWaterAction.gameObject.SetActive(false);

            //  Reset sprite mask effect
            AfterSetCharacter();

            //  Reset position after waterAction
            transform.position = new Vector3(waterEndPosition.x, transform.position.y, transform.position.z);

            // Physics resumes only after the x has been set from waterEndPosition; the y stays
            // where it was.
            rb2d.simulated = true;
            catIsWater = false;

            if (!GameMngr.IsTouchingJump)
            {
                EndJump();
            }

            if (!GameMngr.IsTouchingRight && !GameMngr.IsTouchingLeft)
            {
                GoIdle();
            }
        }
    }

    public void GoLife1up()
    {
        // The life is granted at once; only the popup waits its turn.
        GameMngr.AddLife(1);
        StartCoroutine(PopupLife1up());
    }

    IEnumerator PopupLife1up()
    {
        // Waits for a popup already running, so coin-driven lives stack up one after another.
        yield return new WaitWhile(() => isGettingLife);

        isGettingLife = true;

        SoundMngr.PlaySingle(Sounds.walnut_enemy_bonus, 1f);
        Vector3 newlife1upPos = new Vector3(life1up.localPosition.x, life1up.localPosition.y + lifeupPopLength, life1up.position.z);
        // Eases upward until within 0.1 of the target. Example: a Lerp rate of 10 at 60 fps covers
        // about a sixth of the remaining distance each frame.
        while (Mathf.Abs(life1up.localPosition.y - newlife1upPos.y) > 0.1f)
        {
            life1up.localPosition = Vector3.Lerp(life1up.localPosition, newlife1upPos, Time.deltaTime * lifeupPopSpeed);
            yield return null;
        }

        yield return new WaitForSeconds(lifeupStayTime);

        // Snaps back to the rest position of the skin active at that moment, so a mid-popup
        // character change still ends correctly.
        life1up.localPosition = IsMini ? lifeupLocalPos_mini : lifeupLocalPos;

        yield return null;
        isGettingLife = false;
    }

    public void GoGetCoin()
    {
        GameMngr.CoinCount++;
        ++coinPickupCountInStage;

        // Example: with lifeupCoinCount 100, the hundredth coin grants a life and the count
        // restarts at 0.
        if (GameMngr.CoinCount >= lifeupCoinCount)
        {
            GoLife1up();
            GameMngr.CoinCount = 0;
        }
    }

    public bool IsCurClimbBlock(BlockController block)
    {
        // Returns false when no block is stored; otherwise it compares with Equals.
        bool cur = curClimbBlock != null;

        if(cur)
        {
            cur = curClimbBlock.Equals(block);
        }
        
        return cur;
    }

    public void SetActiveSprite(bool active)
    {
        // Toggles only the renderers of the active skin's four parts and of the held object.
        Head.GetComponent<SpriteRenderer>().enabled = active;
        Body.GetComponent<SpriteRenderer>().enabled = active;
        Arm.GetComponent<SpriteRenderer>().enabled = active;
        Foot.GetComponent<SpriteRenderer>().enabled = active;

        if (grabbing)
        {
            grabObject.GetComponent<SpriteRenderer>().enabled = active;
        }
    }

    /// <summary>
    /// Masks one part. Turning the mask off always resets it to None, whatever interaction is
    /// passed.
    /// </summary>
    public void SetSpriteMask(Transform bodypart, bool active, SpriteMaskInteraction interaction = SpriteMaskInteraction.VisibleOutsideMask)
    {
        SpriteRenderer sprite = bodypart.GetComponent<SpriteRenderer>();
        sprite.maskInteraction = active ? interaction : SpriteMaskInteraction.None;
    }

    /// <summary>
    /// Same as above for all four parts of the active skin.
    /// </summary>
    public void SetSpriteMask(bool active, SpriteMaskInteraction interaction = SpriteMaskInteraction.VisibleOutsideMask)
    {
        SpriteRenderer sprite = Head.GetComponent<SpriteRenderer>();
        sprite.maskInteraction = active ? interaction : SpriteMaskInteraction.None;

        sprite = Body.GetComponent<SpriteRenderer>();
        sprite.maskInteraction = active ? interaction : SpriteMaskInteraction.None;

        sprite = Arm.GetComponent<SpriteRenderer>();
        sprite.maskInteraction = active ? interaction : SpriteMaskInteraction.None;

        sprite = Foot.GetComponent<SpriteRenderer>();
        sprite.maskInteraction = active ? interaction : SpriteMaskInteraction.None;
    }

    float CalculateJumpForce(float gravityMagnitude, float height)
    {
        // Launch speed for reaching a height: v = √(2gh). Example: g 9.81 and h 2 give about 6.26.
        return Mathf.Sqrt(2f * gravityMagnitude * height);
    }

    #region Get Hurt & Die & Revival
    public void Dead()
    {
        // Stuck in ground, a dead line or a timeout always hurts, even while super or already
        // hurt. Other hits land only when the player is neither hurt, recovering nor super.
        if (stuckInGround || enterDeadLine || StageMngr.TimeOut)
        {
            if (grabbing)
            {
                GoShoot(ShootOption.shoot);
            }

            StartCoroutine(GetHurt());
        }
        else if(playerState != PlayerState.hurt && playerState != PlayerState.recovering)
        {
            if(!IsSuper)
            {
                if (grabbing)
                {
                    GoShoot(ShootOption.shoot);
                }

                StartCoroutine(GetHurt());
            }
        }
    }

    public void SetRedyMini()
    {
        // Changes only the state value; the mini skin is not activated until a later SetCharacter.
        characterState = PlayerCharacterState.mini;
    }

    IEnumerator GetHurt()
    {
        playerState = PlayerState.hurt;

        // The hit buffer absorbs damage first, and a life is lost only when it is empty.
        if (itemPickupCount > 0)
        {
            itemPickupCount--;
        }
        else
        {
            life--;
        }

        if (life > 0)
        {
            StageMngr.Freezing = true;

            // A dead line or timeout fails the stage even with lives left, after the dead sound
            // finishes playing.
            if (enterDeadLine || StageMngr.TimeOut)
            {
                playerState = PlayerState.dead;
                enterDeadLine = false;

                SoundMngr.PlaySingle(Sounds.redy_dead, 1f);
                yield return new WaitForSeconds(Sounds.redy_dead.length);

                life = 0;

                characterState = PlayerCharacterState.mini;

                StageMngr.FailStage();
                yield break;
            }
            else
            {
                if (stuckInGround)
                {
                    stuckInGround = false;
                }

                SoundMngr.PlaySingle(Sounds.redy_hurt, 1f);
            }

            yield return new WaitForSeconds(hurtFreezeTime);
            StageMngr.Freezing = false;

            if (!GameMngr.IsTouchingJump)
            {
                EndJump();
            }

            if (!GameMngr.IsTouchingLeft && !GameMngr.IsTouchingRight)
            {
                GoIdle();
            }

            // Example: a girl with buffer 1 drops to 0 and becomes mini; a rabbit with 2 drops to
            // 1 and becomes girl.
            if (itemPickupCount < 1 && life > 0 && characterState != PlayerCharacterState.mini)
            {
                SetCharacter(PlayerCharacterState.mini);
            }
            else if (itemPickupCount > 0)
            {
                SetCharacter(PlayerCharacterState.girl);
            }


            // The body collider of the skin now active is made solid.
            BodyCollider.isTrigger = false;

            // GetHurt ends only when the recovery immunity has finished.
            yield return StartCoroutine(RecoverLife());
        }
        else
        {
            // With no life left, the player dies. Only a mini plays the dead animation, and the
            // stage fails after the sound.
            StageMngr.Freezing = true;

            playerState = PlayerState.dead;

            if (IsMini)
            {
                PlayDeadAnim();
            }

            SoundMngr.PlaySingle(Sounds.redy_dead, 1f);
            yield return new WaitForSeconds(Sounds.redy_dead.length);
            StageMngr.FailStage();
        }
    }

    IEnumerator RecoverLife()
    {
        // Enemies, passing enemies and enemy bullets stop colliding with the player for
        // lifeRecoverTime. Update's UpdateEnemyLayerIgnore may switch enemy collision back on
        // during that time.
        playerState = PlayerState.recovering;
        SetBoolAnimationAllPart("Recovery", true);

        lifeRecoverTimer = lifeRecoverTime;

        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), true);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), true);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("EnemyBullet"), true);

        yield return new WaitWhile(() => lifeRecoverTimer > 0);

        // The state becomes active before waiting out any freeze. The ignores stay as they were
        // until the freeze ends and they are switched off below.
        playerState = PlayerState.active;
        yield return new WaitWhile(() => StageMngr.FreezingPlayer);

        SetBoolAnimationAllPart("Recovery", false);
        lifeRecoverTimer = 0f;

        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Enemy"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), false);
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("EnemyBullet"), false);
    }

    void PlayDeadAnim()
    {
        // Head plays the Dead trigger while the other parts go transparent.
        anim_head.SetTrigger("Dead");
        anim_body.SetBool("Transparent", true);
        anim_arm.SetBool("Transparent", true);
        anim_foot.SetBool("Transparent", true);
    }
    #endregion

    void SetBoolAnimationAllPart(string param, bool value)
    {
        // Only animators on active, enabled parts receive the value. A hidden skin keeps old
        // parameters until it is shown and set again.
        if (anim_head.isActiveAndEnabled)
        {
            anim_head.SetBool(param, value);
        }

        if (anim_arm.isActiveAndEnabled)
        {
            anim_arm.SetBool(param, value);
        }

        if (anim_body.isActiveAndEnabled)
        {
            anim_body.SetBool(param, value);
        }

        if (anim_foot.isActiveAndEnabled)
        {
            anim_foot.SetBool(param, value);
        }
    }

    void SetFloatAnimationAllPart(string param, float value)
    {
        // Same guarded fan-out as above, for float parameters.
        if (anim_head.isActiveAndEnabled)
        {
            anim_head.SetFloat(param, value);
        }

        if (anim_arm.isActiveAndEnabled)
        {
            anim_arm.SetFloat(param, value);
        }

        if (anim_body.isActiveAndEnabled)
        {
            anim_body.SetFloat(param, value);
        }

        if (anim_foot.isActiveAndEnabled)
        {
            anim_foot.SetFloat(param, value);
        }
    }

    void SetIntergerAnimationAllPart(string param, int value)
    {
        // Same guarded fan-out, for integer parameters.
        if (anim_head.isActiveAndEnabled)
        {
            anim_head.SetInteger(param, value);
        }

        if (anim_arm.isActiveAndEnabled)
        {
            anim_arm.SetInteger(param, value);
        }

        if (anim_body.isActiveAndEnabled)
        {
            anim_body.SetInteger(param, value);
        }

        if (anim_foot.isActiveAndEnabled)
        {
            anim_foot.SetInteger(param, value);
        }
    }

    void SetTriggerAnimationAllPart(string param)
    {
        // Same guarded fan-out, for triggers.
        if (anim_head.isActiveAndEnabled)
        {
            anim_head.SetTrigger(param);
        }

        if (anim_arm.isActiveAndEnabled)
        {
            anim_arm.SetTrigger(param);
        }

        if (anim_body.isActiveAndEnabled)
        {
            anim_body.SetTrigger(param);
        }

        if (anim_foot.isActiveAndEnabled)
        {
            anim_foot.SetTrigger(param);
        }
    }
}
