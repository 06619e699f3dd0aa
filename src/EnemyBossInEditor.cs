/*
 * Works in the editor: when the boss is selected, it draws an icon where top hits start to count,
 * at the kill collider's centre raised by canKillEnemyOffsetY.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyBossController))]
[ExecuteInEditMode]
public class EnemyBossInEditor : MonoBehaviour {
    private EnemyBossController bossEnemy;

    private Bounds CanKillBounds{ get { return bossEnemy.canKillEnemyCollider.bounds; } }

    // Use this for initialization
    void Start () {
        bossEnemy = GetComponent<EnemyBossController>();
    }

    private void OnDrawGizmosSelected()
    {
        // No icon is drawn with a zero offset.
        if (bossEnemy.canKillEnemyOffsetY != 0)
        {
            Vector3 iconPos = new Vector3(CanKillBounds.center.x, CanKillBounds.center.y + bossEnemy.canKillEnemyOffsetY, transform.position.z);
            Gizmos.DrawIcon(iconPos, "icon_circle_y.png");
        }
    }
}
