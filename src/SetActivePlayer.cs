/*
 * Shows or hides the player's sprite, per active, when the player enters this trigger while on a
 * log path.
 */
using UnityEngine;

public class SetActivePlayer : MonoBehaviourExtend
{
    public bool active;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag.ToLower() == "player")
        {
            if (Player.IsOnLogPath)
            {
                Player.SetActiveSprite(active);
            }
        }
    }
}
