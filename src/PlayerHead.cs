/*
 * Reacts to the player's head touching ground or platform colliders. A bump from below ends the
 * jump and may play a stone sound. A lasting contact checks whether the body sits inside solid
 * ground; if so, the body becomes a trigger and an active or recovering player dies.
 */
using UnityEngine;

public class PlayerHead : MonoBehaviourExtend
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        //충돌체 개수, 충동체 정보
        ContactPoint2D[] contactPoint2Ds = new ContactPoint2D[1];
        // The contact normal must point down (dot above 0.1), meaning the head struck the
        // underside; near-horizontal side contacts fail.
        if (collision.GetContacts(contactPoint2Ds) > 0 && 
            collision.collider.tag.ToLower().IsEquals(new string[] { "ground", "platform" }) && 
            Vector3.Dot(contactPoint2Ds[0].normal, Vector2.down) > 0.1f)
        {
            Player.EndJump();

            // 불렛블럭이냐? 안깨졌다.
            bool hitbulletBlock = collision.collider.transform.HasComponent<BlockController>();

            // 머리가 땅에 부딪혔다.!
            if (!hitbulletBlock)
            {
                // The stone sound is skipped for BlockController colliders and while on a log
                // path.
                if (!Player.IsOnLogPath)
                {
                    SoundMngr.PlaySingle(Sounds.stone_nonbroken);
                }
            }
        }
    }


    private void OnCollisionStay2D(Collision2D collision)
    {
        string collisionTag = collision.collider.tag.ToLower();
        if (collisionTag.IsEquals(new string[] { "ground", "platform" }))
        {
            // The box is tested against the stuck layer only, and a one-way platform
            // (PlatformEffector2D) does not count as being stuck.
            Collider2D colliderOfGroundStuckMark = Physics2D.OverlapBox(
                        Player.RedyBoundsCenter,
                        Player.GroundStuckBodySize,
                        0f,
                        GameMngr.PlayerStuckLayer);

            if (colliderOfGroundStuckMark && !colliderOfGroundStuckMark.transform.HasComponent<PlatformEffector2D>())
            {
                // The stuck flag and trigger switch are set once, but death is checked on every
                // stay frame.
                if (!Player.IsStuckInGround)
                {
                    Player.IsStuckInGround = true;
                    Player.BodyCollider.isTrigger = true;
                }

                if (Player.State == PlayerState.active ||
                    Player.State == PlayerState.recovering)
                {
                    Player.Dead();
                }
            }
        }
    }
}
