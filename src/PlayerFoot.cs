/*
 * Handles the player's foot contacts. Each frame it lets the player ride an active slide joint,
 * breaks that joint when the player strays too far sideways, and restores the foot friction
 * material when grounded. Landing on top of a box's joint collider while not rising stops the
 * player and connects that box's slide joint, which then feeds the riding branch in Update.
 */
using UnityEngine;

public class PlayerFoot : MonoBehaviourExtend
{
    private void Update()
    {
        #region 레일 타고 움직이기
        if (Player.ConnectedSlideJoint)
        {
            if (Player.Horizontal != 0 && Player.ConnectedSlideJoint.IsSlideJointActive && 
                Player.FacingDir == Player.ConnectedSlideJoint.FacingDir)
            {
                // Walking along the joint's own facing adds three times the joint's x velocity per
                // second, scaled by frame time; with a joint velocity of 2, about 6 is added over
                // one second.
                Player.Velocity += new Vector2(
                    Player.ConnectedSlideJoint.Velocity.x * Time.deltaTime * 3f,
                    0
                );
            }

            if (Player.ConnectedSlideJoint.IsSlideJointActive)
            {
                // Only horizontal distance counts: with BreakDistance 1.5, a player 1.5 units to
                // either side disconnects the joint, whatever the height gap.
                if (Mathf.Abs(Player.ConnectedSlideJoint.transform.position.x - Player.Position.x) >=
                        Player.ConnectedSlideJoint.BreakDistance)
                {
                    Player.ConnectedSlideJoint.DisconnectSlideJoint();
                }
            }
        }
        #endregion


        if (!Player.IsOnMovingObject)
        {
            if (Player.Grounded)
            {
                // A missing material or the zero-friction one is replaced only while grounded and
                // not on a moving object.
                if (!Player.FootPhysicsMaterial ||
                    Player.FootPhysicsMaterial == Materials.zeroFriction)
                {
                    Player.FootCollider.sharedMaterial = Materials.playerFoot;
                    Debug.Log("============================================================================================================================ player foot material null checked.");
                }
            }
        }
    }

    #region 트램폴린
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // The one-slot buffer means only the first contact is examined. A landing from above
        // passes the normal test (normal (0,1) gives 1), and a side hit fails it (normal (1,0)
        // gives 0).
        ContactPoint2D[] contactPoint2Ds = new ContactPoint2D[1];
        if (collision.GetContacts(contactPoint2Ds) > 0 && 
            collision.collider.transform.HasComponent<PlayerInBox>() && 
            Vector3.Dot(contactPoint2Ds[0].normal, Vector2.up) > 0.1f)
        {
            // 트램폴린 스프링 타고 올라가기
            if (Player.Velocity.y <= 0)
            {
                SlideJointController slideJoint = null;
                if (collision.collider.transform.HasComponent<PlayerInBox>())
                {
                    // Only the box's own joint collider starts the ride; touching any other
                    // collider of that box returns.
                    if (!collision.collider.Equals(collision.collider.GetComponent<PlayerInBox>().jointCollider))
                    {
                        return;
                    }
                    slideJoint = collision.collider.GetComponent<PlayerInBox>().SlideJointer;
                }

                if (slideJoint == null)
                {
                    return;
                }

                // Velocity is zeroed before connecting so the fall does not carry into the joint;
                // an already active joint is left alone.
                if (!slideJoint.IsSlideJointActive)
                {
                    Player.Velocity = Vector2.zero;
                    slideJoint.ConnentSlideJoint();
                }
            }
        }
    }
    #endregion
}
