/*
 * Forwards every collision-stay contact to the parent LogPathEntree's TryEnterLogPath, which
 * decides whether the player enters.
 */
using UnityEngine;

public class LogPathEntreeCollider : MonoBehaviourExtend {
	LogPathEntree myEntree;


	void Start() {
		myEntree = GetComponentInParent<LogPathEntree>();
	}

	void OnCollisionStay2D(Collision2D collision) {
		myEntree.TryEnterLogPath(collision.collider);
	}
}
