/*
 * Kills the player when their head collider enters or stays in this trigger, unless the parent
 * boss is holding the player. The stay check catches a head already inside once the hold ends.
 */
using UnityEngine;

public class PlayerKillTrigger : MonoBehaviourExtend
{
    private EnemyBossController bossEnemy;

    void Start()
    {
        bossEnemy = GetComponentInParent<EnemyBossController>();
    }

    void KillPlayer()
    {
        if (!bossEnemy.isHoldingPlayer)
        {
            Player.Dead();
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.Equals(Player.HeadCollider))
        {
            KillPlayer();
        }
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.Equals(Player.HeadCollider))
        {
            KillPlayer();
        }
    }
}
