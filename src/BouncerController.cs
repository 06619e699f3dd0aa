/*
 * Launches the player on contact. When the player's foot collider touches it from above, or the
 * head collider touches a reverse bouncer from below, GoBounce clears the player's velocity and
 * applies bounceForce as an impulse. The impulse is scaled by jumpMultiplier for a bonus jump.
 * bouncerOn blocks repeat launches until the player or a carried enemy leaves contact. Update can
 * also make the bouncer fall under its own gravity, using a vertical raycast, and steps through a
 * sprite animation whose frame interval can shrink as it plays.
 */
using UnityEngine;

public class BouncerController : MonoBehaviourExtend {
    public bool affectGravity;
    public Vector2 bounceForce;
    public bool flipPlayer;
    public bool reverseBouncer;
    public AudioClip bounceAudio;

    public float gravity = -25f;
    public float jumpMultiplier = 1.5f;

    public float bounceAnimInterval;
    public float bounceAnimExcelSpeed;
    public bool hasExitTime;
    public float exitTime;
    bool isBounceAnim;
    int bounceSpriteLength;
    int bounceSpriteIdx;
    float bounceAnimTimer;
    float exitTimer;
    float excelTimer;
    float animAccTime;
    Sprite[] bouceAnimSprites;

    bool bouncerOn;
    Vector2 velocity;

    Collider2D col2d;
    bool hitBelow;
    SpriteRenderer sprd;

    void Start() {
        sprd = GetComponent<SpriteRenderer>();
        col2d = GetComponent<Collider2D>();
        // Gravity is forced negative, so an inspector value of 25 becomes -25.
        if (gravity > 0f) {
            gravity = gravity * -1;
        }
        // A reverse bouncer ignores gravity and flips the force's y, so (0, 10) becomes (0, -10).
        if (reverseBouncer) {
            affectGravity = false;
            bounceForce = new Vector2(bounceForce.x, bounceForce.y * -1);
        }
        bouceAnimSprites = transform.IsNameContain("bangbang") ? Sprites.bouncerBangbangBounce : Sprites.bouncerSunflowerBounce;
        bounceSpriteLength = bouceAnimSprites.Length;
    }

    void Update() {
        if (affectGravity && col2d != null) {
            // Once the bouncer has landed, its vertical speed resets, so gravity does not build up
            // while it rests.
            if (hitBelow) {
                velocity.y = 0;
            }
            velocity.y += gravity * Time.deltaTime;
            Move(velocity * Time.deltaTime);
            col2d.IgnoreCollisions2DWithChildren(Player.gameObject, ! hitBelow);
        }

        if (isBounceAnim) {
            animAccTime += Time.deltaTime;
            // The timer drains by deltaTime plus excelTimer. excelTimer grows by
            // bounceAnimExcelSpeed times the elapsed animation time, so frames advance faster the
            // longer the animation runs.
            if (bounceAnimTimer > 0) {
                bounceAnimTimer -= (Time.deltaTime + excelTimer);
            }
            if (Mathf.Abs(bounceAnimExcelSpeed) > 0f) {
                excelTimer += bounceAnimExcelSpeed * animAccTime;
            }
            if (bounceAnimTimer < 0) {
                bounceSpriteIdx++;
                // Without exit time, stepping past the last sprite wraps back to the first sprite.
                if (!hasExitTime && bounceSpriteIdx > (bounceSpriteLength - 1)) {
                    bounceSpriteIdx = 0;
                } else {
                    // exitTimer counts frame steps spent past the last sprite, not seconds. For
                    // example, with 4 sprites and an exitTime of 2, the index goes 1, 2, 3, then 4
                    // (exitTimer 1), then 5 (exitTimer 2). The animation then ends, and the index
                    // reset shows the first sprite again.
                    if (bounceSpriteIdx > (bounceSpriteLength - 1)) {
                        exitTimer++;
                    }
                    if (exitTimer >= exitTime) {
                        EndBouceAnim();
                    }
                }
                // Once exitTimer has started, the index is past the last sprite, so the last sprite
                // stays until EndBouceAnim resets the index.
                sprd.sprite = bouceAnimSprites[Mathf.Min(bounceSpriteIdx, bounceSpriteLength - 1)];
                bounceAnimTimer = bounceAnimInterval;
            } 
        }
        
    }
    public void Move(Vector2 _velocity) {
        hitBelow = false;
        // The raycast runs only when the stored velocity has a vertical part.
        if (velocity.y != 0) {
            VerticalCollisions(ref _velocity);
        }
        transform.Translate(_velocity);
    }
    void VerticalCollisions(ref Vector2 _velocity) {
        float directionY = Mathf.Sign(_velocity.y);
        // The ray covers this frame's vertical travel plus skinWidth. It is cast from just inside
        // the collider's bottom edge.
        float rayLength = Mathf.Abs(_velocity.y) + skinWidth;

        Vector2 rayOriginCenter = new Vector3(col2d.bounds.center.x, col2d.bounds.min.y + skinWidth);
        var hit = Physics2D.Raycast(rayOriginCenter, Vector2.up * directionY, rayLength, GameMngr.WalkableLayer);
        if (hit) {
            // The move is shortened so the bouncer stops at the surface it hits. hitBelow is set
            // only when it was moving down.
            _velocity.y = (hit.distance - skinWidth) * directionY;
            hitBelow = (directionY == -1);
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        var otherTag = collision.collider.tag.ToLower();
        // While a bounce is active, further contacts are ignored until OnCollisionExit2D clears
        // the flag.
        if (bouncerOn) {
            return;
        }
        if (collision.collider.Equals(reverseBouncer ? Player.HeadCollider : Player.FootCollider)) {
            var bCarryEnemy = Player.Grabbing && collision.collider.gameObject.Equals(Player.GrabObject);

            ContactPoint2D[] contacts = new ContactPoint2D[1];
            if (otherTag == "player" || bCarryEnemy) {
                if (collision.GetContacts(contacts) > 0) {
                    var contact = contacts[0];
                    // Normal bouncers need a negative normal y and reverse ones a positive one,
                    // matching the force direction flipped in Start.
                    if ((contact.normal.y < 0 && !reverseBouncer) || (contact.normal.y > 0 && reverseBouncer)) {
                        GoBounce();
                    }
                }
            }
        }
    }

    void StartBounceAnim() {
        isBounceAnim = true;
        bounceAnimTimer = bounceAnimInterval;
    }

    void EndBouceAnim() {
        isBounceAnim = false;
        bounceSpriteIdx = 0;
        exitTimer = 0;
        excelTimer = 0f;
        animAccTime = 0f;
    }

    public void GoBounce() {
        if (bouncerOn) {
            return;
        }
        bouncerOn = true;
        StartBounceAnim();
        // Holding jump at the moment of contact grants the bonus multiplier.
        if (GameMngr.IsTouchingJump) { //기본 점프 보정량 적용
            Player.IsBouncerBonusJump = true;
        }
        if (flipPlayer) {
            Player.Flip(bounceForce.normalized);
        }
        // Sunflower bouncers clear the player's whole velocity. Other bouncers only zero the
        // vertical part, so horizontal momentum carries through.
        if (transform.IsNameContain("sunflower")) {
            Player.Velocity = Vector2.zero;
        } else {
            Player.SetVelocityY = 0f;
        }
        // Any active jump is ended first, so it does not add to the impulse.
        if (Player.IsJumping) {
            Player.EndJump();
        }
        // With a force of (0, 10) and the bonus flag set, the impulse is (0, 15) at a
        // jumpMultiplier of 1.5.
        Player.AddForce(bounceForce * (Player.IsBouncerBonusJump ? jumpMultiplier : 1f), ForceMode2D.Impulse);
        SoundMngr.PlaySingle(bounceAudio, 1.0f);
    }

    /// <summary>
    /// The bouncer can launch again only after the player or the carried enemy stops touching it.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision) {
        var otherTag = collision.collider.tag.ToLower();
        var bCarryEnemy = Player.Grabbing && collision.collider.gameObject.Equals(Player.GrabObject);
        if (otherTag == "player" || bCarryEnemy) {
            bouncerOn = false;
        }
    }
}
