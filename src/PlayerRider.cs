/*
 * Lets the player ride an object that copies the local position of a followed transform. When the
 * player's foot lands on top, the player is marked as on a moving object and the foot gets zero
 * friction. FixedUpdate then copies the followed body's velocity to the player on the chosen axes.
 */
using UnityEngine;

public class PlayerRider : MonoBehaviourExtend
{
    public Transform following;
    public bool playerMoveX;
    public bool playerMoveY;

    private Rigidbody2D followingRb2d;

    private bool playerStepOn;
    public bool PlayerStepOn
    {
        get { return playerStepOn; }
    }

    void Start()
    {
        followingRb2d = following.GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        // Position is only copied when the followed object has a Rigidbody2D.
        if (followingRb2d)
        {
            transform.localPosition = following.transform.localPosition;
        }

        if (playerStepOn)
        {
            // The ride also ends when the player's physics stops or the foot is disabled.
            if (!Player.Rb2dSimulated || !Player.Foot.gameObject.activeSelf)
            {
                StepOffPlayer();
            }
        }
    }

    void FixedUpdate()
    {
        if (followingRb2d && playerStepOn && Player.MoveState == PlayerMoveState.normal)
        {
            if (playerMoveX)
            {
                Player.SetVelocityX = followingRb2d.velocity.x;
            }

            if (playerMoveY)
            {
                Player.SetVelocityY = followingRb2d.velocity.y;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.Equals(Player.FootCollider))
        {
            ContactPoint2D[] contacts = new ContactPoint2D[1];
            collision.GetContacts(contacts);

            // On top means this object's origin is below the foot's bottom: at y 2.0 with the foot
            // at 2.3 the difference is -0.3, so the player rides.
            playerStepOn = transform.position.y - Player.FootCollider.bounds.min.y < 0;
            Player.IsOnMovingObject = playerStepOn;
            Player.FootPhysicsMaterial = Materials.zeroFriction;
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        string colliderTag = collision.collider.tag.ToLower();

        if (colliderTag == "player" && playerStepOn)
        {
            StepOffPlayer();
        }
    }

    public void StepOffPlayer()
    {
        playerStepOn = false;
        Player.IsOnMovingObject = playerStepOn;
        Player.FootPhysicsMaterial = Materials.playerFoot;
    }
}
