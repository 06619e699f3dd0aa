/*
 * Turns off collisions between this object with its children and the player's object. It does this
 * at Start and again after every character change until destroyed.
 */
using UnityEngine;

public class IgnorePlayerCollider : MonoBehaviourExtend {


	void Start() {
		SetIgnorePlayer();
		Player.AfterSetCharacter += SetIgnorePlayer;
	}

	void SetIgnorePlayer() {
		gameObject.IgnoreCollisions2DWithChildren(Player.gameObject, true);
	}


	void OnDestroy() {
		Player.AfterSetCharacter -= SetIgnorePlayer;
	}
}
