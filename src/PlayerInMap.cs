/*
 * Drives the map player each frame: Update turns jump, climb, move-to and stop requests into a
 * velocity, applies gravity and horizontal smoothing, then passes the frame's displacement to
 * MoveController.Move and reads back its collision flags for grounding and animation. Callers
 * steer it through public flags and through methods such as GoMoveTo, StopMove and SetPosition,
 * which mostly set fields that the next Update consumes. One instance is kept as a static
 * singleton. It shows either the mini body parts or the other character's parts, chosen by
 * GameMngr.CurPlayerCharacter, and runs a coroutine extra-life popup that locks user input while
 * it plays.
 */
using UnityEngine;
using System.Collections;

public class PlayerInMap : MonoBehaviourExtend {

    
    #region Variables
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static PlayerInMap instance = null;

    public float jumpHeight = 4;
    public float timeToJumpApex = 0.4f;
    private float accelerationTimeAirborne = 0.2f;
    private float accelerationTimeGrounded = 0.1f;
    private float moveSpeed = 6;
    public float climbSpeed = 6;
    private float timeToJumpApexCustom = 0.6f;
    private float fallingMultiplier = 1;
    private bool facingRight = true;
	
	/// <summary>
	/// Jump request; it is cleared only once a grounded jump happens, so a request made in the air
	/// fires on landing.
	/// </summary>
	[HideInInspector]
    public bool goJump = false;
    /// <summary>
    /// Applies the JumpHeightCustom launch velocity on the next Update whether grounded or not,
    /// then clears.
    /// </summary>
    [HideInInspector]
    public bool goCustomJump = false;
	/// <summary>
	/// While true, Update holds vertical velocity at climbSpeed in place of gravity; callers must
	/// clear it.
	/// </summary>
	[HideInInspector]
	public bool goClimbUp = false;

	/// <summary>
	/// One-shot: the next Update zeroes directionX and lets SmoothDamp ease the speed down.
	/// </summary>
	[HideInInspector]
    private bool stopMove = false;
    /// <summary>
    /// One-shot: the next Update zeroes direction and both velocity axes at once.
    /// </summary>
    [HideInInspector]
    private bool stopMoveInstantly = false;

	//스테이지 점프용
	private float _jumpHeightCustom = 0;
	private float _gravityCustom = 0;
	private float _jumpVelocityCustom = 0;

	/// <summary>
	/// Derived in Start from jumpHeight and timeToJumpApex.
	/// </summary>
	private float _gravity = 0;
	private float _jumpVelocity = 0;
	private Vector3 _velocity = new Vector3();
	/// <summary>
	/// Running state that SmoothDamp needs between frames.
	/// </summary>
	private float _velocityXSmoothing;

    /// <summary>
    /// While true, gravity is scaled by fallingMultiplier.
    /// </summary>
    [HideInInspector]
    public bool falling = false;
	
	MoveController controller;
	
	
    /// <summary>
    /// Horizontal intent of -1, 0 or 1, set by GoMoveTo and zeroed when targetPos is reached or a
    /// stop is requested.
    /// </summary>
    private float directionX = 0;
    private Vector3 targetPos;

    public Transform propeller;
	public Transform cameraFollowAnchor;
	
    public Transform playerMask;
    
    
    //1up
    public Transform life1up;
    public Transform life1upMask;
    public float lifeupPopLength;
    public float lifeupPopSpeed;
    public float lifeupStayTime;

    //transorm & animatior
    public Transform head_mini;
	public Transform arm_mini;
    public Transform body_mini;
    public Transform foot_mini;
	private Animator anim_head;
	private Animator anim_arm;
    private Animator anim_body;
    private Animator anim_foot;
    public Transform head_girl;
	public Transform arm_girl;
	public Transform body_girl;
    public Transform foot_girl;
    
    private Animator anim_propeller;

    private Vector3 propellerLocalPos;
    private Vector3 propellerLocalPos_mini;
    private Vector3 lifeupLocalPos;
    private Vector3 lifeupLocalPos_mini;

    private bool isGettingLife = false;
    private SpriteMask playerSpriteMask;

    private BoxCollider2D footCollider_mini;
    private BoxCollider2D footCollider_girl;

    #endregion
    #region Property
    /// <summary>
    /// Write-only; the new speed applies from the next Update's target velocity.
    /// </summary>
    public float SetMoveSpeed
    {
        set { moveSpeed = value; }
    }
    public float JumpHeightCustom
    {
        get
        {
            return _jumpHeightCustom;
        }
        set
        {
            _jumpHeightCustom = value;
            // Gives height h at the apex after timeToJumpApexCustom seconds; for example h = 3
            // with 0.6 s gives gravity -6/0.36 ≈ -16.7 and launch speed ≈ 10.
            _gravityCustom = -(2 * _jumpHeightCustom) / Mathf.Pow(timeToJumpApexCustom, 2);
            _jumpVelocityCustom = Mathf.Abs(_gravityCustom) * timeToJumpApexCustom;
        }
    }
    /// <summary>
    /// Returned as Vector2, so the z component is dropped.
    /// </summary>
    public Vector2 Velocity
	{
		get
		{
            return _velocity;
        }
	}
    public float DirectionX
	{
		get { return directionX; }
	}

    public bool IsMini
    {
        get
        {
            // Character index 0 selects the mini body; any other index uses the girl body
            // transforms.
            return GameMngr.CurPlayerCharacter == 0;
        }
    }
    public bool IsCollisionBelow
    {
        get
        {
            return controller.collisions.below;
        }
    }
    public bool IsCollisionAbove
    {
        get
        {
            return controller.collisions.above;
        }
    }
    /// <summary>
    /// Resolves to the foot collider of whichever body is active, so it changes when the character
    /// changes.
    /// </summary>
    public BoxCollider2D PlayerCollider
    {
        get
        {
            return (IsMini) ? footCollider_mini : footCollider_girl;
        }
    }
    public Bounds PlayerBounds
    {
		get
		{
            return PlayerCollider.bounds;
		}
    }

    public float RedyHeight
    {
        get
        {
            // Scaled by the player's y scale, so it follows any resize of the player.
            return GameMngr.redyHeight * transform.localScale.y;
        }
    }
    public float RedyHeightHalf
    {
        get
        {
            return RedyHeight / 2;
        }
    }
    public Transform Head
    {
        get
        {
            return (IsMini) ? head_mini : head_girl;
        }
    }
    public Transform Body
    {
        get
        {
            return (IsMini) ? body_mini : body_girl;
        }
    }
    public Transform Arm
    {
        get
        {
            return (IsMini) ? arm_mini : arm_girl;
        }
    }

    


    public Transform Foot
    {
        get
        {
            return (IsMini) ? foot_mini : foot_girl;
        }
    }
    public BoxCollider2D FootCollider
    {
		get
		{
            return (IsMini) ? footCollider_mini : footCollider_girl;
        }
	}
    public int PlayerFloor
    {
        get {
            return WorldMngr.GetMapFloor(transform.position.y);
        }
    }

    public bool IsMoving
    {
		get
		{
            // True while there is horizontal intent or the body is rising; a body that only falls
            // counts as not moving.
            return (directionX != 0) || (_velocity.y > 0);
        }
	}
    
    public bool IsFreeze
    {
        get
        {
            return freezed;
        }
        // While set, Update zeroes x velocity and also y velocity unless goClimbUp is on.
        set
        {
            freezed = value;
        }
    }

    [HideInInspector]
    public bool isInPortal = false;
    [HideInInspector]
    public bool isOnJumpTrigger = false;
    [HideInInspector]
    public int portalStartFloor;
    public StagePortal inPortal;
	[SerializeField]
	private bool lockUserInputMove = false;

    public bool LockUserInputMove
    {
        get
        {
            // Also reports locked while an extra-life popup runs, even if the field is false.
            return lockUserInputMove || isGettingLife;
        }
        set
        {
            lockUserInputMove = value;
        }
    }
    #endregion
    #region Unity Event Method
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        // Cached in Awake because PlayerCollider reads these; Awake runs before any Start.
        footCollider_mini = foot_mini.GetComponent<BoxCollider2D>();
        footCollider_girl = foot_girl.GetComponent<BoxCollider2D>();
    }
    void Start ()
	{
        controller = GetComponent<MoveController>();
        anim_propeller = propeller.GetComponent<Animator>();
        playerSpriteMask = playerMask.GetComponent<SpriteMask>();

        // Both variants are stored so SetCharacter can place the propeller for either body.
        propellerLocalPos = propeller.localPosition;
        propellerLocalPos_mini = new Vector3(propeller.localPosition.x, -0.05f, propeller.localPosition.z);

        // Moves each mini part's local y to GameMngr.RedyHeightDiffHalf.
        head_mini.localPosition = new Vector3(head_mini.localPosition.x, GameMngr.RedyHeightDiffHalf, head_mini.localPosition.z);
        arm_mini.localPosition = new Vector3(arm_mini.localPosition.x, GameMngr.RedyHeightDiffHalf, arm_mini.localPosition.z);
        body_mini.localPosition = new Vector3(body_mini.localPosition.x, GameMngr.RedyHeightDiffHalf, body_mini.localPosition.z);
        foot_mini.localPosition = new Vector3(foot_mini.localPosition.x, GameMngr.RedyHeightDiffHalf, foot_mini.localPosition.z);

        playerSpriteMask.enabled = false;

        // Called after anim_propeller is fetched; with false it only hides the propeller.
        SetPropellerActive(false);
        lifeupLocalPos = life1up.localPosition;
        // The mini popup start is raised by RedyHeightDiffHalf minus 0.3 relative to the scene
        // position.
        lifeupLocalPos_mini = new Vector3(life1up.localPosition.x, life1up.localPosition.y + (GameMngr.RedyHeightDiffHalf - 0.3f), life1up.localPosition.z);
        // Must run before any SetXxxAnimationAllPart call, since it assigns the four animators
        // those helpers use.
        SetCharacter();

        SetFloatAnimationAllPart("AnimSpeedMultiplier", 1);


        // From h = ½·g·t²: jumpHeight 4 and timeToJumpApex 0.4 give gravity -8/0.16 = -50 and jump
        // velocity 50·0.4 = 20.
        _gravity = -(2 * jumpHeight) / Mathf.Pow(timeToJumpApex, 2);
        _jumpVelocity = Mathf.Abs(_gravity) * timeToJumpApex;
    }
	
    private void Update()
    {
        if (!GameMngr.IsPlaying)
            return;

        
        
		// Touching a ceiling or floor cancels vertical speed, so gravity does not build up while
		// grounded and a head hit starts the fall at once.
		if (controller.collisions.above || controller.collisions.below)
		{
			_velocity.y = 0;
		}

        
        if (Input.GetKeyDown(KeyCode.Space) || goJump)
        {
            // Space and goJump only launch when the last move ended on the ground.
            if (controller.collisions.below)
            {
                _velocity.y = _jumpVelocity;
                goJump = false;
            }
        }


        if (goCustomJump)
        {
            _velocity.y = _jumpVelocityCustom;
            goCustomJump = false;
        }

        

        // Arrival test against targetPos; capping speed at ±3 lets SmoothDamp stop from a low
        // speed instead of sliding far past.
        if (Mathf.Abs(transform.position.x - targetPos.x) < 0.2f)
        {
            directionX = 0;

            _velocity.x = Mathf.Clamp(_velocity.x, -3, 3);
        }
        if (stopMove)
        {
            directionX = 0;
            stopMove = false;
        }
        if (stopMoveInstantly)
        {
            directionX = 0;
            _velocity.x = 0;
            _velocity.y = 0;
            stopMoveInstantly = false;
        }

		// With directionX at 0, the target is 0 and SmoothDamp decelerates to a stop.
		float targetVelocityX = directionX * moveSpeed;

        if (freezed)
        {
            _velocity.x = 0;
        }
        else
        {
            // Ground contact picks the shorter smoothing time (0.1 s vs 0.2 s), so turning is
            // quicker on the ground than in the air.
            _velocity.x = Mathf.SmoothDamp(_velocity.x, targetVelocityX, ref _velocityXSmoothing, (controller.collisions.below) ? accelerationTimeGrounded : accelerationTimeAirborne);
        }

        if (goClimbUp)
        {
            _velocity.y = climbSpeed;
		}
        else if (freezed)
        {
            _velocity.y = 0;
        }
        else
        {
            // Gravity is integrated once per frame; a climb overrides it and freezing holds y at
            // zero.
            _velocity.y += (_gravity * ((falling) ? (fallingMultiplier) : 1)) * Time.deltaTime;
        }
        
        // Velocity is per second, so it is scaled by the frame time into this frame's displacement
        // before collision resolution.
        controller.Move(_velocity * Time.deltaTime);

        SetBoolAnimationAllPart("Ground", controller.collisions.below);
        
        // Speeds under 0.1 are reported as 0 so the animators settle into idle while SmoothDamp is
        // still tailing off.
        SetFloatAnimationAllPart("Speed", (Mathf.Abs(_velocity.x) < 0.1f) ? 0 : Mathf.Abs(_velocity.x));

        SetFloatAnimationAllPart("vSpeed", _velocity.y);
        
        SetFloatAnimationAllPart("ClimbSpeed", (goClimbUp) ? Mathf.Abs(_velocity.y) : 0);
	}
    #endregion
    #region Core Method
    public void GoMoveTo(Vector3 _targetPos, bool flip = true)
    {
        // Mathf.Sign returns 1 for zero, so a target at the current x moves right.
        directionX = Mathf.Sign(_targetPos.x - transform.position.x);
        // Aims 0.2 short of the target; for a target at x 10 from x 0, stopX is 9.8, and Update
        // stops once x passes 9.6.
        float stopX = _targetPos.x - (0.2f * directionX);
        targetPos = new Vector3(stopX, transform.position.y, transform.position.z);
        if (flip)
        {
            // Turns the player only when its scale sign disagrees with the new direction.
            if (Mathf.Sign(transform.localScale.x) != directionX)
            {
                Flip();
            }
        }
    }
    public void StopMove()
    {
        // Sets the target just ahead so the arrival test also fires, then eases to a stop.
        targetPos = transform.position + 0.1f * directionX * Vector3.right;
        stopMove = true;

        
    }
    public void StopMove(bool force)
    {
        // Same target update, but it requests the instant stop that also zeroes velocity; force is
        // not read.
        targetPos = transform.position + 0.1f * directionX * Vector3.right;
        stopMoveInstantly = true;
    }

    //성장
    public void GoLife1up()
    {
        StartCoroutine(PopupLife1up());
    }
    public void GoLife1up(int lifes)
    {
        StartCoroutine(PopupLifesUp(lifes));
    }

    /// <summary>
    /// Starts one popup every 0.25 s; each popup waits on isGettingLife, so they run one after
    /// another.
    /// </summary>
    IEnumerator PopupLifesUp(int lifes)
    {
        WaitForSeconds waitSec = new WaitForSeconds(.25f);
        for (int i = 0; i < lifes; i++)
        {
            GoLife1up();
            yield return waitSec;
        }
	}
    IEnumerator PopupLife1up()
    {
        // Waits until any popup already running has finished.
        yield return new WaitWhile(() => isGettingLife);
        
        isGettingLife = true;
        
        // The goal is fixed in world y when the rise starts; only x is refreshed each frame.
        Vector3 newlife1upPos = new Vector3(life1up.position.x, life1up.position.y + lifeupPopLength, life1up.position.z);

        SoundMngr.PlaySingle(Sounds.walnut_enemy_bonus);
        
        
        // The Lerp covers a fraction of the remaining gap each frame, so the loop ends once within
        // 0.1 rather than on exact arrival.
        while (Mathf.Abs(life1up.position.y - newlife1upPos.y) > 0.1f)
        {
            // Keeps the goal under the icon's current x, so the rise stays vertical while the
            // player walks.
            newlife1upPos.x = life1up.position.x;
            life1up.position = Vector3.Lerp(life1up.position, newlife1upPos, Time.deltaTime * lifeupPopSpeed);
            yield return null;
        }
        // The life is added only after the rise finishes.
        GameMngr.AddLife(1);

        yield return new WaitForSeconds(lifeupStayTime);
        // Returns the icon to the start position for the active body, ready for the next popup.
        life1up.localPosition = (IsMini) ? lifeupLocalPos_mini : lifeupLocalPos;
        yield return null;
        // Releasing this lock lets a waiting popup start and lifts the input lock from
        // LockUserInputMove.
        isGettingLife = false;
    }
    public void Flip()
    {
        // Switch the way the player is labelled as facing
        facingRight = !facingRight;

        // store scale and flip.it by x
        Vector3 theScale = transform.localScale;
        theScale.x *= -1;
        transform.localScale = theScale;

        // Resets the camera anchor to the player's origin after the flip.
        cameraFollowAnchor.localPosition = Vector3.zero;

        // When the player's x scale becomes negative, life1up's x scale is negated; otherwise it
        // is forced positive.
        if (transform.localScale.x < 0)
        {
            life1up.localScale = new Vector3(life1up.localScale.x * -1, life1up.localScale.y, life1up.localScale.z);
        }
        else
        {
            life1up.localScale = new Vector3((life1up.localScale.x < 0) ? life1up.localScale.x * -1 : life1up.localScale.x, life1up.localScale.y, life1up.localScale.z);
        }
    }
    public void SetPosition(Vector2 pos, bool forceY = false)
    {
        // With forceY, y is set to pos.y plus half of RedyHeight plus skinWidth; otherwise the
        // current height is kept.
        float y = (forceY) ? pos.y + RedyHeightHalf + skinWidth : transform.position.y;
        transform.position = new Vector3(pos.x, y, transform.position.z);
        // Velocity is cleared on the next Update so the teleport carries no momentum.
        stopMoveInstantly = true;
    }
    /// <summary>
    /// Enables only the parts of the active character and binds their animators; the mini and girl
    /// part sets share the same four animator fields.
    /// </summary>
    private void SetCharacter()
    {
        if (IsMini)
        {
            head_mini.gameObject.SetActive(true);
            arm_mini.gameObject.SetActive(true);
            body_mini.gameObject.SetActive(true);
            foot_mini.gameObject.SetActive(true);

            head_girl.gameObject.SetActive(false);
            arm_girl.gameObject.SetActive(false);
            body_girl.gameObject.SetActive(false);
            foot_girl.gameObject.SetActive(false);

            anim_head = head_mini.GetComponent<Animator>();
            anim_arm = arm_mini.GetComponent<Animator>();
            anim_body = body_mini.GetComponent<Animator>();
            anim_foot = foot_mini.GetComponent<Animator>();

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

            head_girl.gameObject.SetActive(true);
            arm_girl.gameObject.SetActive(true);
            body_girl.gameObject.SetActive(true);
            foot_girl.gameObject.SetActive(true);

            anim_head = head_girl.GetComponent<Animator>();
            anim_arm = arm_girl.GetComponent<Animator>();
            anim_body = body_girl.GetComponent<Animator>();
            anim_foot = foot_girl.GetComponent<Animator>();
            // Indices that match no case keep whatever controllers the girl animators already
            // have.
            switch ((PlayerCharacterState)GameMngr.CurPlayerCharacter)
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

        // Must follow the cached positions stored in Start; the mask follows the popup icon.
        propeller.localPosition = (IsMini) ? propellerLocalPos_mini : propellerLocalPos;
        life1up.localPosition = (IsMini) ? lifeupLocalPos_mini : lifeupLocalPos;
        life1upMask.localPosition = life1up.localPosition;
    }

    public void SetClimbAnim(bool active)
	{
        SetBoolAnimationAllPart("Climbing", active);
    }


    public void SetPropellerActive(bool active)
    {
        propeller.gameObject.SetActive(active);
        // The Fly flag is only set on activation; hiding leaves it as it was.
        if (active) anim_propeller.SetBool("Fly", active);
    }
    /// <summary>
    /// Animators on inactive parts are skipped, so each parameter reaches only the active body.
    /// </summary>
    private void SetBoolAnimationAllPart(string param, bool value)
    {
        if (anim_head.isActiveAndEnabled) anim_head.SetBool(param, value);
        if (anim_arm.isActiveAndEnabled) anim_arm.SetBool(param, value);
        if (anim_body.isActiveAndEnabled) anim_body.SetBool(param, value);
        if (anim_foot.isActiveAndEnabled) anim_foot.SetBool(param, value);
    }
    private void SetFloatAnimationAllPart(string param, float value)
    {
        if (anim_head.isActiveAndEnabled) anim_head.SetFloat(param, value);
        if (anim_arm.isActiveAndEnabled) anim_arm.SetFloat(param, value);
        if (anim_body.isActiveAndEnabled) anim_body.SetFloat(param, value);
        if (anim_foot.isActiveAndEnabled) anim_foot.SetFloat(param, value);
    }
    private void SetIntergerAnimationAllPart(string param, int value)
    {
        if (anim_head.isActiveAndEnabled) anim_head.SetInteger(param, value);
        if (anim_arm.isActiveAndEnabled) anim_arm.SetInteger(param, value);
        if (anim_body.isActiveAndEnabled) anim_body.SetInteger(param, value);
        if (anim_foot.isActiveAndEnabled) anim_foot.SetInteger(param, value);
    }
    private void SetTriggerAnimationAllPart(string param)
    {
        if (anim_head.isActiveAndEnabled) anim_head.SetTrigger(param);
        if (anim_arm.isActiveAndEnabled) anim_arm.SetTrigger(param);
        if (anim_body.isActiveAndEnabled) anim_body.SetTrigger(param);
        if (anim_foot.isActiveAndEnabled) anim_foot.SetTrigger(param);
    }
    public void SetVisible(bool visible)
    {
        // Hiding enables the mask and sets the active parts to VisibleOutsideMask; showing
        // disables it and clears the interaction.
        playerSpriteMask.enabled = !visible;

        SetSpriteMask(Head, !visible);
        SetSpriteMask(Arm, !visible);
        SetSpriteMask(Body, !visible);
        SetSpriteMask(Foot, !visible);
    }
    public void SetSpriteMask(Transform bodypart, bool active, SpriteMaskInteraction interaction = SpriteMaskInteraction.VisibleOutsideMask)
    {
        // Assumes a SpriteRenderer on the part; active false sets the interaction to None.
        SpriteRenderer renderer = bodypart.GetComponent<SpriteRenderer>();
        if (active)
            renderer.maskInteraction = interaction;
        else
            renderer.maskInteraction = SpriteMaskInteraction.None;

    }
    #endregion


}
