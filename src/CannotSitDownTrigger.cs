/*
 * Sets Player.IsOnLogPathEntree while the player's foot collider is inside this trigger and clears
 * it on exit.
 */
using UnityEngine;

public class CannotSitDownTrigger : MonoBehaviourExtend {

	void OnTriggerEnter2D(Collider2D collider) {
		if(collider.Equals(Player.FootCollider)) {
			Player.IsOnLogPathEntree = true;
		}
	}
	void OnTriggerExit2D(Collider2D collider) {
		if(collider.Equals(Player.FootCollider)) {
			Player.IsOnLogPathEntree = false;
		}
	}
}
