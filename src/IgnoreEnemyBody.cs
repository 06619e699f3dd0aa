/*
 * On first contact with an enemy-tagged collider, turns off physics between this object and that
 * enemy. For a normal enemy this happens only when the hit collider is its body collider and it
 * has a foot collider. For a boss, found on the collider or a parent, both the hit object and its
 * children are ignored through the two extension calls.
 */
using UnityEngine;

public class IgnoreEnemyBody : MonoBehaviourExtend {

	void OnCollisionEnter2D(Collision2D collision) {
		switch (collision.collider.tag.ToLower()) {
		case "enemy":
			if (collision.collider.transform.HasComponent<EnemyContoller>()) {
				EnemyContoller enemy =  collision.collider.GetComponent<EnemyContoller>();
				//ignore when sandwich enemy
				if (enemy.footCollider && collision.collider.Equals(enemy.BodyCollider)) {
					// Only the two colliders in this contact are paired, so other colliders on
					// this object still collide with the enemy.
					Physics2D.IgnoreCollision(collision.otherCollider, collision.collider);
				}
			} else if (collision.collider.transform.HasComponent<EnemyBossController>() || collision.collider.transform.HasComponentInParent<EnemyBossController>()) {
				EnemyBossController enemyBoss = null;
				if (collision.collider.transform.HasComponent<EnemyBossController>()) {
					enemyBoss = collision.collider.GetComponent<EnemyBossController>();
				} else if (collision.collider.transform.HasComponentInParent<EnemyBossController>()) {
					enemyBoss = collision.collider.GetComponentInParent<EnemyBossController>();
				}
				if (enemyBoss) {
					gameObject.IgnoreCollisions2DWithChildren(collision.collider.gameObject, true);
					gameObject.IgnoreCollisions2D(collision.collider.gameObject, true);
				}
			}
			break;
		default:
			break;
		}
	}
}
