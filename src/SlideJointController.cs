/*
 * Pins the player to the enemy or boss on this object with a SliderJoint2D and undoes that on
 * release. ConnentSlideJoint adds or reuses the joint and connects it to the player's body with
 * zero-width limits. It then places the player at playerPos when playerInBox is set, sets the
 * player's and holder's flags, and ignores Player–EnemyBullet and Player–PassingEnemy collisions.
 * DisconnectSlideJoint reverses each of those steps. The anchor and position helpers do nothing
 * until IsSlideJointActive is true, which needs a connected body and an enabled joint.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SlideJointController : MonoBehaviourExtend
{
    public Transform playerInBox;
    public Transform playerPos;
    public Transform playerMask;
    /// <summary>
    /// Exposed as BreakDistance and set in Start: infinite when playerInBox is assigned, otherwise
    /// the box collider's half width.
    /// </summary>
    private float breakDistance;

    private SliderJoint2D slider;
    private BoxCollider2D bc2d;
    private Rigidbody2D rb2d;
    private EnemyContoller myEnemy;
    private EnemyBossController myEnemyBoss;

    public float BreakDistance { get { return this.breakDistance; } }
    /// <summary>
    /// Mathf.Sign returns 1 for zero, so a holder at rest reports facing right.
    /// </summary>
    public float FacingDir { get { return Mathf.Sign(rb2d.velocity.x); } }

    private void Start()
    {
        this.rb2d = GetComponent<Rigidbody2D>();
        this.bc2d = GetComponent<BoxCollider2D>();
        this.myEnemy = GetComponent<EnemyContoller>();
        this.myEnemyBoss = GetComponent<EnemyBossController>();
        this.breakDistance = playerInBox ? Mathf.Infinity : this.bc2d.bounds.extents.x;
        if (this.playerMask)
            SetActivePlayerMask(false);
    }

    public Vector2 Velocity { get { return this.rb2d.velocity; } }
    public bool IsSlideJointActive
    {
        get
        {
            bool active = false;
            if (this.slider)
                active = slider.connectedBody != null && this.slider.enabled;
            return active;
        }
    }

    public void ConnentSlideJoint()
    {
        // The joint is added only once and reused on later connections; GetComponent below fetches
        // it either way.
        if (!this.transform.HasComponent<SliderJoint2D>())
            this.gameObject.AddComponent<SliderJoint2D>();

        if (playerInBox)
            Player.Body.GetComponent<SpriteRenderer>().enabled = false;

        this.slider = GetComponent<SliderJoint2D>();
        this.slider.enabled = true;
        this.slider.enableCollision = true;
        // The connected body must be set and the joint enabled before SetPlayerInBoxPos and
        // SetSlideJointAnchor, since both do nothing unless IsSlideJointActive is true.
        this.slider.connectedBody = Player.Rb2d;
        this.slider.autoConfigureConnectedAnchor = true;
        SetPlayerInBoxPos();
        SetSlideJointAnchor(true, true);
        this.slider.useLimits = true;
        // A min and max of zero leave no travel along the slide axis, so the player stays put
        // relative to the anchor until SetActiveSlideJointLimit(false) is called.
        JointTranslationLimits2D limit2d = new JointTranslationLimits2D { max = 0f, min = 0f };
        this.slider.limits = limit2d;


        // ホールド
        if (myEnemyBoss)
            Player.Rb2dGravityScale = 0f;
        
        Player.FootCollider.sharedMaterial = null;
        Player.IsConnectedToEnemy = true;
        Player.IsOnMovingObject = true;
        Player.ConnectedSlideJoint = this;
        // Interpolation stays off while joined and is set back to Interpolate in
        // DisconnectSlideJoint.
        Player.Rb2d.interpolation = RigidbodyInterpolation2D.None;
        if (myEnemy)
            myEnemy.isHoldingPlayer = true;
        if (myEnemyBoss)
            myEnemyBoss.isHoldingPlayer = true;
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("EnemyBullet"));
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"));
    }

    public void DisconnectSlideJoint()    
    {
        // Runs only while the joint is connected and enabled, so repeated calls after release
        // change nothing.
        if (IsSlideJointActive)
        {
            if (playerInBox)
                Player.Body.GetComponent<SpriteRenderer>().enabled = true;
            this.slider.connectedBody = null;
            this.slider.enabled = false;

            // ホールド解除
            if (myEnemyBoss)
                Player.Rb2dGravityScale = Player.GravityScaleOnGround;

            Player.FootCollider.sharedMaterial = Materials.playerFoot;
            Player.IsOnMovingObject = false;
            Player.IsConnectedToEnemy = false;
            Player.IsInEnemyBox = false;
            Player.ConnectedSlideJoint = null;
            Player.Rb2d.interpolation = RigidbodyInterpolation2D.Interpolate;
            if (myEnemy)
                myEnemy.isHoldingPlayer = false;
            if (myEnemyBoss)
                myEnemyBoss.isHoldingPlayer = false;
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("EnemyBullet"), false);
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("PassingEnemy"), false);
        }
    }

    public void SetPlayerInBoxPos()
    {
        float my_facingdir = myEnemy ? myEnemy.FacingDir : myEnemyBoss.FacingDir;
        float my_localScalex = myEnemy ? myEnemy.LocalScaleXNomal : myEnemyBoss.LocalScaleXNomal;
        // The offset from the holder is 0.1 for a mini player. Otherwise it is 0.165 when player
        // and holder face the same way and 0.02 when they face opposite ways. For example, player
        // facing 1 and holder facing -1 give a product of -1, so 0.02.
        float x = Player.IsMini ? 0.1f : Player.FacingDir * my_facingdir > 0f ? 0.165f : 0.02f;

        if (playerInBox)
        {
            // The offset is scaled by the holder's normal x scale and signed by the player's
            // facing, so with scale 1 and the player facing -1, an offset of 0.165 puts playerPos
            // at x -0.165.
            this.playerPos.localPosition = new Vector3(x * my_localScalex * Player.FacingDir, this.playerPos.localPosition.y, this.playerPos.localPosition.z);
            if (IsSlideJointActive)
                this.Player.transform.position = new Vector3(this.playerPos.position.x, this.Player.transform.position.y, this.Player.transform.position.z);
        }
    }

    public void FlipPlayerPos()
    {
        if (Player.IsConnectedToEnemy && IsSlideJointActive)
        {
            this.SetPlayerInBoxPos();
            // Only the x anchor is recomputed; the y anchor keeps its earlier value.
            this.SetSlideJointAnchor(true, false);
        }
    }

    public void SetActiveSlideJointLimit(bool active)
    {
        this.slider.useLimits = active;
    }

    public void SetSlideJointAnchor(bool x, bool y)
    {
        if (this.IsSlideJointActive)
        {
            float anchorX = this.slider.anchor.x, anchorY = this.slider.anchor.y;
            if (x)
                anchorX = this.playerInBox ? this.playerPos.localPosition.x : Mathf.Abs(this.transform.position.x - Player.Position.x);
            if (y)
                anchorY = Mathf.Abs(this.transform.position.y - Player.Position.y);
            this.slider.anchor = new Vector2(anchorX, anchorY);
        }
    }

    public void SetActivePlayerMask(bool active)
    {
        // Nothing changes when playerMask has no SpriteMask; otherwise the mask and the player's
        // four body sprites are switched together.
        if (playerMask.HasComponent<SpriteMask>())
        {
            playerMask.GetComponent<SpriteMask>().enabled = active;
            Player.SetSpriteMask(Player.Body, active, SpriteMaskInteraction.VisibleOutsideMask);
            Player.SetSpriteMask(Player.Head, active, SpriteMaskInteraction.VisibleOutsideMask);
            Player.SetSpriteMask(Player.Arm, active, SpriteMaskInteraction.VisibleOutsideMask);
            Player.SetSpriteMask(Player.Foot, active, SpriteMaskInteraction.VisibleOutsideMask);
        }
    }
}
