/*
 * Moves this sprite to the BeyondEnemy sorting layer while the player is on a log path, and back
 * to its starting layer otherwise. It checks this every frame.
 */
using UnityEngine;

public class LogPathConnector : MonoBehaviourExtend {

	string sortingLayerName;
	SpriteRenderer sprd;

	void Start() {
		sprd = GetComponent<SpriteRenderer>();
		sortingLayerName = sprd.sortingLayerName;
	}

	void Update() {
		if (Player.IsOnLogPath) {
			sprd.sortingLayerName = "BeyondEnemy";
		} else {
			sprd.sortingLayerName = sortingLayerName;
		}
	}
}
