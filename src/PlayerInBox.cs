/*
 * Traps the player in a box when the player's foot drops into its trigger from above, and releases
 * them when the foot leaves. OnTriggerEnter2D snaps the player to slideJointer.playerPos and
 * enables the box colliders. Update then waits until the foot is below the trigger's top while
 * still falling before capturing. OnTriggerExit2D undoes each step and clears both flags.
 */
using UnityEngine;

public class PlayerInBox : MonoBehaviourExtend
{
    public Collider2D jointCollider;

    SlideJointController slideJointer;
    public SlideJointController SlideJointer
    {
        get { return slideJointer; }
    }
    BoxCollider2D inBoxTrigger;

    /// <summary>
    /// enterTrigger marks a valid entry; activeBox makes the capture in Update happen once per
    /// entry.
    /// </summary>
    bool enterTrigger;
    bool activeBox;

    void Start()
    {
        inBoxTrigger = GetComponent<BoxCollider2D>();
        if (ExtensionMethods.HasComponentInParent<SlideJointController>(transform))
        {
            slideJointer = transform.GetComponentInParent<SlideJointController>();
        }

        ExtensionMethods.SetActiveAllColliders(transform, false);
    }

    void Update()
    {
        if (enterTrigger && !activeBox)
        {
            // The foot's bottom, raised by skinWidth, must be below the trigger's top.
            if (Player.FootCollider.bounds.min.y + skinWidth < inBoxTrigger.bounds.max.y)
            {
                if (Player.Velocity.y < 0)
                {
                    slideJointer.SetActivePlayerMask(true);
                    GoPlayerInBox();
                    activeBox = true;
                }
            }
        }
    }

    void GoPlayerInBox()
    {
        // A grabbing player is made to shoot before capture.
        if (Player.Grabbing)
        {
            Player.GoShoot(ShootOption.shoot);
        }

        SoundMngr.PlaySingle(Sounds.nepenthes_in);
        Player.IsInEnemyBox = true;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        string colliderTag = collider.tag.ToLower();

        // Only the foot collider counts, and only for a player that is not super, not grabbing and
        // not already held by an active slide joint. The foot must also be above the trigger's
        // centre and moving down.
        if (slideJointer != null && colliderTag == "player" && !Player.IsSuper && !Player.Grabbing && !slideJointer.IsSlideJointActive && collider.Equals(Player.FootCollider))
        {
            if (collider.bounds.center.y > inBoxTrigger.bounds.center.y)
            {
                if (Player.Velocity.y < 0)
                {
                    Player.transform.position = new Vector3(slideJointer.playerPos.position.x, slideJointer.playerPos.position.y, Player.transform.position.z);
                    ExtensionMethods.SetActiveAllColliders(transform, true);
                    enterTrigger = true;
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        string colliderTag = collider.tag.ToLower();

        if (slideJointer && colliderTag == "player" && !Player.IsSuper && collider.Equals(Player.FootCollider) && !slideJointer.IsSlideJointActive)
        {
            ExtensionMethods.SetActiveAllColliders(transform, false);
            slideJointer.SetActivePlayerMask(false);
            enterTrigger = false;
            Player.IsInEnemyBox = false;
            activeBox = false;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        string colliderTag = collision.collider.tag.ToLower();

        if (colliderTag == "pickupitem")
        {
            // Pickup items pass through the box.
            ExtensionMethods.IgnoreCollisions2D(gameObject, collision.collider, true);
        }
    }
}
