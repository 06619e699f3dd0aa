/*
 * Drives a collectible that pops out of a block, falls, walks along the ground, turns at obstacles
 * and is handed to the player on touch. Start fixes one of two modes. With a Rigidbody2D, physics
 * moves it: FixedUpdate sets walking, torque and freezing, and OnCollisionEnter2D adds bounces.
 * Without one, Update adds gravity itself and Move clips each step with raycasts. In both modes
 * HitCheck flips direction, and the landed flag separates the launch phase from walking.
 */
using UnityEngine;

public class PickupItemController : MonoBehaviourExtend
{
    public ItemType item;
    public int bonusScore;

    /// <summary>
    /// Launch velocity; the default (5,5) sends the item up and right. Until landing, the
    /// non-physics mode keeps reapplying its x.
    /// </summary>
    public Vector2 popupForce = Vector2.one * 5f;
    public float speed = 3f;
    public bool moveRight;
    public float rotationSpeed;
    public float bounceRangeMin;
    public float bounceRangeMax;

    private bool isRigidbody;
    private Rigidbody2D rb2d;

    public Transform groundCheck;
    public Collider2D colGround;
    public CircleCollider2D colTrigger;

    /// <summary>
    /// Set by the first ground or wall contact and never cleared here. It switches horizontal speed
    /// from popupForce.x to speed and makes myBlock count in HitCheck and VerticalCollisions.
    /// </summary>
    [SerializeField]
    private bool landed;
    private float rayLength = .25f;
    private float hitSlopeLength;
    /// <summary>
    /// Added to velocity.y per second in the non-physics mode; at 60 frames per second that is -0.4
    /// per frame.
    /// </summary>
    private float gravity = -24f;

    private Vector2 rayOriginUp;
    private Vector2 rayOriginMiddle;
    private Vector2 rayOriginLower;

    private bool pickedUp;

    public GameObject myBlock;
    private StoolController stoolStepOn;

    public StoolController StoolStepOn
    {
        get { return stoolStepOn; }
        set { stoolStepOn = value; }
    }

    /// <summary>
    /// Units per second. In physics mode it only mirrors rb2d.velocity so the HitCheck condition in
    /// Update can read it.
    /// </summary>
    [SerializeField]
    private Vector2 velocity;
    private bool hitBelow;
    private bool hitAbove;
    private bool hitHorizontal;
    private bool onSlopeDesending;

    void Start()
    {
        isRigidbody = ExtensionMethods.HasComponent<Rigidbody2D>(transform);
        if (isRigidbody)
        {
            rb2d = GetComponent<Rigidbody2D>();
            rb2d.constraints = (rotationSpeed > 0) ? RigidbodyConstraints2D.None : RigidbodyConstraints2D.FreezeRotation;
            rb2d.velocity = popupForce;
        }
        else
        {
            velocity = popupForce;
        }

        hitSlopeLength = colGround.bounds.extents.x;
        // The player never collides with the ground collider. The item's own block and that
        // block's parent are ignored until OnCollisionEnter2D makes them solid on landing, so the
        // item can rise out of them.
        ExtensionMethods.IgnoreCollisions2DWithChildren(colGround, Player.gameObject, true);
        ExtensionMethods.IgnoreCollisions2DWithChildren(gameObject, myBlock, true);
        ExtensionMethods.IgnoreCollisions2DWithChildren(gameObject, myBlock.transform.parent.gameObject, true);
    }

    void Update()
    {
        if (!isRigidbody)
        {
            // From the default upward 5, passing -100 takes about (5 + 100) / 24, roughly 4.4
            // seconds of falling, so an item with nothing below it is removed.
            if (velocity.y < -100)
            {
                Destroy(gameObject);
            }

            // Vertical speed is cleared after Move found ground or ceiling, so gravity does not
            // build up while resting.
            if (hitBelow || hitAbove)
                velocity.y = 0f;

            if (hitHorizontal)
            {
                velocity.x = 0f;
                hitHorizontal = false;
            }

            if (StageMngr.Freezing)
            {
                velocity = Vector2.zero;
            }
            else
            {
                if (landed)
                {
                    velocity.x = speed * LocalScaleXNomal;
                }
                else
                {
                    velocity.x = popupForce.x;
                }

                // Riding a stool adds half its horizontal speed; vertical motion on a stool is
                // handled in VerticalCollisions.
                if (stoolStepOn)
                {
                    velocity.x += stoolStepOn.Velocity.x * .5f;
                }

                velocity.y += gravity * Time.deltaTime;

                CheckSlope();
            }

            Move(velocity * Time.deltaTime);
        }

        if (isRigidbody)
        {
            velocity = rb2d.velocity;
        }

        // Flip checks run when grounded, when vertical speed is below 0.1, or always for a star;
        // an item rising faster skips them.
        if (landed || velocity.y < 0.1f || item == ItemType.star)
        {
            HitCheck();
        }
    }

    /// <summary>
    /// The flags are reset each call, so Update only sees contacts from this step. Horizontal rays
    /// are cast only before landing and only detect the first wall; the x step itself is never
    /// shortened.
    /// </summary>
    public void Move(Vector2 _velocity)
    {
        hitBelow = false;
        hitAbove = false;

        if (!landed && Mathf.Abs(velocity.x) > 0)
        {
            HorizontalCollisions(ref _velocity);
        }

        if (Mathf.Abs(velocity.y) > 0)
        {
            VerticalCollisions(ref _velocity);
        }

        transform.Translate(_velocity);
    }

    void HorizontalCollisions(ref Vector2 _velocity)
    {
        float dirX = Mathf.Sign(_velocity.x);
        // The ray covers the whole x step plus skinWidth, so a wall within this frame's travel is
        // found.
        float rayLength = Mathf.Abs(_velocity.x) + skinWidth;

        var bounds = colTrigger.bounds;
        bounds.Expand(-0.3f);

        Vector3 rayOriginLower = new Vector3((dirX > 0) ? bounds.max.x : bounds.min.x, colGround.bounds.min.y + skinWidth);
        Vector3 rayOriginUpper = new Vector3((dirX > 0) ? bounds.max.x : bounds.min.x, colGround.bounds.max.y - skinWidth);

        RaycastHit2D hitLower = Physics2D.Raycast(rayOriginLower, Vector2.right * dirX, rayLength, GameMngr.ItemHitLayer);
        RaycastHit2D hitUpper = Physics2D.Raycast(rayOriginUpper, Vector2.right * dirX, rayLength, GameMngr.ItemHitLayer);

        if (hitLower || (hitUpper && !landed))
        {
            RaycastHit2D hit = (hitLower) ? hitLower : hitUpper;

            if (!hit.collider.gameObject.Equals(myBlock.gameObject))
            {
                landed = true;
            }
        }
    }

    void VerticalCollisions(ref Vector2 _velocity)
    {
        float dirY = Mathf.Sign(_velocity.y);
        // On a stool or a descending slope the ray stays 0.25 long, so contact holds while the
        // ground moves away. Otherwise it covers the y step, e.g. 0.1 for a fall of 6 units per
        // second at 60 frames per second.
        float rayLength = ((stoolStepOn || onSlopeDesending) ? .25f : Mathf.Abs(_velocity.y)) + skinWidth;

        var bounds = colTrigger.bounds;
        // Three rays, at the centre and 0.24 inside each side, start from the ground collider's
        // top when moving up or its bottom when moving down.
        bounds.Expand(-0.24f);

        float rayOriginY = (dirY > 0) ? colGround.bounds.max.y - skinWidth : colGround.bounds.min.y + skinWidth;
        Vector3 rayOriginMiddle = new Vector3(bounds.center.x, rayOriginY);
        Vector3 rayOriginLeft = new Vector3(bounds.min.x, rayOriginY);
        Vector3 rayOriginRight = new Vector3(bounds.max.x, rayOriginY);

        RaycastHit2D hitMiddle = Physics2D.Raycast(rayOriginMiddle, Vector2.up * dirY, rayLength, GameMngr.ItemHitLayer);
        RaycastHit2D hitLeft = Physics2D.Raycast(rayOriginLeft, Vector2.up * dirY, rayLength, GameMngr.ItemHitLayer);
        RaycastHit2D hitRight = Physics2D.Raycast(rayOriginRight, Vector2.up * dirY, rayLength, GameMngr.ItemHitLayer);

        if (hitMiddle || hitLeft || hitRight)
        {
            RaycastHit2D hit = (hitMiddle) ? hitMiddle : ((hitLeft) ? hitLeft : hitRight);

            if (landed || (!hit.collider.gameObject.Equals(myBlock.gameObject)))
            {
                hitBelow = dirY < 0;
                hitAbove = dirY > 0;

                if (hitBelow && !landed)
                {
                    // Landing needs the ground within 0.2, so a long ray that only sees ground far
                    // below does not land the item early.
                    if (hit.distance < .2f)
                    {
                        landed = true;
                    }
                }

                // A stool is adopted only while it is moving; a still stool counts as plain
                // ground.
                if (!stoolStepOn && hit.distance < .2f && ExtensionMethods.HasComponent<StoolController>(hit.collider.gameObject))
                {
                    stoolStepOn = hit.collider.GetComponent<StoolController>();
                    if (!stoolStepOn.Moving)
                    {
                        stoolStepOn = null;
                    }
                }

                if (stoolStepOn)
                {
                    // On a stool, the step becomes the stool's own vertical move this frame.
                    // Otherwise it ends skinWidth short of the surface: a downward hit at 0.15
                    // gives a step of -(0.15 - skinWidth).
                    _velocity.y = stoolStepOn.Velocity.y * Time.deltaTime;
                }
                else
                {
                    _velocity.y = (hit.distance - skinWidth) * dirY;
                }
            }
        }
        else if (stoolStepOn)
        {
            stoolStepOn = null;
        }
    }

    void HitCheck()
    {
        // Rays start skinWidth inside the trigger's front edge, at its top, its centre and the
        // ground collider's bottom, and point in the direction given by LocalScaleXNomal.
        var dirX = LocalScaleXNomal;
        var offsetX = (dirX > 0) ? colTrigger.bounds.max.x - skinWidth : colTrigger.bounds.min.x + skinWidth;

        rayOriginUp = new Vector2(offsetX, colTrigger.bounds.max.y);
        rayOriginMiddle = new Vector2(offsetX, colTrigger.bounds.center.y);
        rayOriginLower = new Vector2(offsetX, colGround.bounds.min.y + skinWidth);

        RaycastHit2D hitUp = Physics2D.Raycast(rayOriginUp, Vector2.right * dirX, rayLength, GameMngr.ItemFlipLayer);
        RaycastHit2D hitMiddle = Physics2D.Raycast(rayOriginMiddle, Vector2.right * dirX, rayLength, GameMngr.ItemFlipLayer);
        RaycastHit2D hitLower = Physics2D.Raycast(rayOriginLower, Vector2.right * dirX, rayLength, GameMngr.ItemFlipLayer);

        if (hitUp)
        {
            // A hit is discarded by replacing it with an empty RaycastHit2D, which tests false.
            // This happens when the hit is the item's own block before landing, or anything
            // carrying PlayerInBox.
            if ((!landed && hitUp.collider.gameObject.Equals(myBlock.gameObject)) || ExtensionMethods.HasComponent<PlayerInBox>(hitUp.collider.transform))
            {
                hitUp = new RaycastHit2D();
            }
        }

        if (hitMiddle)
        {
            if ((!landed && hitMiddle.collider.gameObject.Equals(myBlock.gameObject)) || ExtensionMethods.HasComponent<PlayerInBox>(hitMiddle.collider.transform))
            {
                hitMiddle = new RaycastHit2D();
            }
        }

        if (hitLower)
        {
            if ((!landed && hitLower.collider.gameObject.Equals(myBlock.gameObject)) || ExtensionMethods.HasComponent<PlayerInBox>(hitLower.collider.transform))
            {
                hitLower = new RaycastHit2D();
            }
        }

        if (hitUp || hitMiddle || hitLower)
        {
            Flip();
        }
    }

    void FixedUpdate()
    {
        if (isRigidbody)
        {
            if (StageMngr.FreezingOthers)
            {
                // freezed makes freezing and unfreezing run once per transition. Dynamic bodies
                // are locked by constraints; kinematic ones get zero velocity instead.
                if (!freezed)
                {
                    freezed = true;
                    if (rb2d)
                    {
                        if (rb2d.bodyType == RigidbodyType2D.Dynamic)
                        {
                            rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
                        }
                        else if (rb2d.bodyType == RigidbodyType2D.Kinematic)
                        {
                            rb2d.velocity = Vector2.zero;
                        }
                    }
                }
            }
            else
            {
                if (freezed)
                {
                    if (rb2d && rb2d.bodyType == RigidbodyType2D.Dynamic)
                    {
                        rb2d.constraints = (rotationSpeed > 0) ? RigidbodyConstraints2D.None : RigidbodyConstraints2D.FreezeRotation;
                    }
                    freezed = false;
                }

                // Walking keeps the physics fall speed in y. On a moving stool, the stool's x is
                // added and its y replaces the item's.
                if (moveRight)
                {
                    velocity = new Vector2(LocalScaleXNomal * speed, rb2d.velocity.y);
                    CheckSlope();
                    rb2d.velocity = new Vector2(velocity.x, velocity.y);
                    if (stoolStepOn)
                    {
                        rb2d.velocity += new Vector2(stoolStepOn.Velocity.x, 0f);
                        rb2d.velocity = new Vector2(rb2d.velocity.x, stoolStepOn.Velocity.y);
                    }
                }

                if (rotationSpeed > 0)
                {
                    rb2d.AddTorque(rotationSpeed * Time.deltaTime);
                }
            }
        }
    }

    void CheckSlope()
    {
        RaycastHit2D slopeAhead = Physics2D.Raycast(groundCheck.position, Vector2.right * LocalScaleXNomal, hitSlopeLength, GameMngr.SlopeLayer);
        RaycastHit2D slopeBehind = Physics2D.Raycast(groundCheck.position, Vector2.left * LocalScaleXNomal, hitSlopeLength, GameMngr.SlopeLayer);
        RaycastHit2D slopeBelow = Physics2D.Raycast(groundCheck.position, Vector2.down, hitSlopeLength, GameMngr.SlopeLayer);

        // Only descending is tracked: ground both behind and below means the item is on a downward
        // slope. slopeAhead is unused.
        onSlopeDesending = slopeBehind && slopeBelow;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (StageMngr.FreezingOthers)
            return;

        string colliderTag = collision.collider.tag.ToLower();

        if (colliderTag == "player")
        {
            ExtensionMethods.IgnoreCollisions2DWithChildren(colGround, Player.gameObject, true);
        }

        if (ExtensionMethods.Included(collision.collider.gameObject.layer, GameMngr.ItemHitLayer))
        {
            // The first contact with a hit-layer surface lands the item and makes its block and
            // the block's parent solid again.
            if (!landed)
            {
                landed = true;

                ExtensionMethods.IgnoreCollisions2DWithChildren(gameObject, myBlock, false);
                ExtensionMethods.IgnoreCollisions2DWithChildren(gameObject, myBlock.transform.parent.gameObject, false);
            }

            if (isRigidbody)
            {
                ContactPoint2D[] contacts = new ContactPoint2D[1];
                if (bounceRangeMax > 0 && collision.GetContacts(contacts) > 0)
                {
                    if (landed)
                    {
                        // A contact above the item's centre pushes down and one below pushes up,
                        // after zeroing vertical speed so each bounce starts the same. With
                        // bounceRangeMin 4 and bounceRangeMax 6, a floor contact gives an upward
                        // impulse between 4 and 6.
                        int dir = (contacts[0].point.y > transform.position.y) ? -1 : 1;
                        float x = 0f;
                        float y = Random.Range(bounceRangeMin, bounceRangeMax) * dir;
                        rb2d.velocity = new Vector2(rb2d.velocity.x, 0f);
                        rb2d.AddForce(new Vector2(x, y), ForceMode2D.Impulse);
                    }
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        string colliderTag = collider.tag.ToLower();

        // pickedUp stops a second player collider entering in the same frame from collecting the
        // item twice, since Destroy only takes effect after the current update loop.
        if (colliderTag == "player" && !pickedUp)
        {
            pickedUp = true;
            Player.GoPickupItem(item);
            if (isRigidbody)
            {
                rb2d.velocity = Vector2.zero;
            }
            else
            {
                velocity = Vector2.zero;
            }
            Destroy(gameObject);
        }
    }

    void Flip()
    {
        // Mirroring the x scale reverses the facing used by HitCheck, CheckSlope and walking;
        // hitHorizontal tells the next Update to clear horizontal speed.
        Vector3 localScale = transform.localScale;
        localScale.x *= -1;
        transform.localScale = localScale;
        hitHorizontal = true;
    }
}
