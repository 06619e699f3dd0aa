using UnityEngine;

public class LogPathExit : MonoBehaviourExtend {
	public LogPathTrigger		exitTrigger;

	SpriteRenderer sprd;
	// Use this for initialization
	void Start() {
		// The sprite is on the exit trigger's parent, not on this object.
		sprd = exitTrigger.transform.parent.GetComponent<SpriteRenderer>();
	}
	
	// Update is called once per frame
	void Update() {
		// Raised above enemies only while the path is in use and the exit trigger is armed.
		if (Player.IsOnLogPath && exitTrigger.ActiveTrigger) {
			sprd.sortingLayerName ="BeyondEnemy";
		} else {
			sprd.sortingLayerName = "BlockAndPlatform";
		}
	}
}
