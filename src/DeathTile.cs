/*
 * A hazard trigger that, unless the player is on a log path, kills the player when the matching
 * collider enters: the foot collider for a normal tile, the head collider for a pressing one.
 */
using UnityEngine;


public class DeathTile : MonoBehaviourExtend
{
    public bool pressPlayer;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (!Player.IsOnLogPath)
        {
            if (!pressPlayer)
            {
                if (collider.tag.ToLower() == "player" && collider.Equals(Player.FootCollider))
                {
                    Player.EnterDeadLine = true;
                    Player.Dead();
                }
                else if (collider.tag.ToLower() != "player")
                {
                    // Any object not tagged player that enters a normal tile is destroyed; the
                    // player's other colliders are ignored.
                    Destroy(collider.gameObject);
                }
            }
            else
            {
                // A pressing tile ignores everything but the head collider, and marks the player
                // as stuck in the ground before killing it.
                if (collider.tag.ToLower() == "player" && collider.Equals(Player.HeadCollider))
                {
                    Player.IsStuckInGround = true;
                    Player.Dead();
                }
            }
        }
    }
}
