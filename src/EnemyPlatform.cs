/*
 * Acts as a hazard surface. On contact it kills the player unless the player is super, not active
 * or stuck in the ground. It also damages a touching enemy, found on the collider or its parent,
 * unless that enemy is grabbed, thrown or a static body. The player check runs on both enter and
 * stay; the enemy check runs on first contact only.
 */
using UnityEngine;

public class EnemyPlatform : MonoBehaviourExtend {

	void OnCollisionEnter2D(Collision2D collision) {
		switch (collision.collider.tag.ToLower()) {
		case "player":	//when player is't super, player die
			if (!Player.IsSuper && Player.State == PlayerState.active && !Player.IsStuckInGround) {
				Player.Dead();
			}
			break;
		case "enemy":	//when enemy touch hit enemy box ,that enemy will die
			if (collision.collider.transform.HasComponent<EnemyContoller>() || collision.collider.transform.HasComponentInParent<EnemyContoller>()) {

				EnemyContoller enemy = null;

				if (collision.collider.transform.HasComponent<EnemyContoller>()) {
					enemy = collision.collider.GetComponent<EnemyContoller>();

				} else {
					enemy = collision.collider.GetComponentInParent<EnemyContoller>();

				}

				if (enemy && !enemy.Grabbed && enemy.State != EnemyState.thrown && !enemy.IsStaticBody) {
					// The flag is set just before TakeDamage, which gets this object's lowercased
					// tag as the source and the enemy's own enemyPower as the amount.
					enemy.CanKillNotDead = true;
					enemy.TakeDamage(transform.tag.ToLower(), enemy.enemyPower);
				}
			}
			break;
		}
	}
	void OnCollisionStay2D(Collision2D collision) {
		switch (collision.collider.tag.ToLower()) {
		case "player":	//when player is't super, player die
			if (!Player.IsSuper && Player.State == PlayerState.active && !Player.IsStuckInGround) {
				Player.Dead();
			}
			break;
		}
	}
}
