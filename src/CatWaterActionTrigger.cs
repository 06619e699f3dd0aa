/*
 * Starts the cat water action once a cat-form player inside this trigger holds input toward it for
 * actionTriggerTime. Entry records which horizontal input counts, Update counts down while it is
 * held and restarts on other input, and leaving cat form resets everything. After the action
 * starts, the trigger resets once Player.IsCatWater turns false.
 */
using UnityEngine;

public class CatWaterActionTrigger : MonoBehaviourExtend {
	public Transform afterActionPos;
	public float actionTriggerTime;
	float actionTriggerTimer;
	bool actionTriggered;
	bool triggerEntered;
	int validDirection;
	// Use this for initialization
	void Start() {
		actionTriggerTimer = actionTriggerTime;
		GetComponent<SpriteRenderer>().sprite = null;

	}

	// Update is called once per frame
	void Update() {
		if(StageMngr.FreezingPlayer) {
			return;
		}

		if(triggerEntered) {
			if(Player.CharacterState == PlayerCharacterState.cat) {
				if(Player.Horizontal == validDirection) {
					actionTriggerTimer -= Time.deltaTime;
				}
				else {
					actionTriggerTimer = actionTriggerTime;
				}
			}
			else {
				ResetTrigger();
			}
		}
		// The 0.1 threshold fires slightly early: with actionTriggerTime 1 the action starts after
		// about 0.9 seconds of holding.
		if(actionTriggerTimer < 0.1f && !actionTriggered) {
			// The local offset is mirrored by facing, so afterActionPos is placed on the side the
			// player faces.
			Player.WaterEndPosition = transform.TransformPoint(afterActionPos.localPosition * Player.FacingDir);
			Player.GoCatWaterAction();
			actionTriggered = true;
		}

		if(actionTriggered && !Player.IsCatWater) {
			ResetTrigger();
		}
	}

	void ResetTrigger() {
		actionTriggered = false;
		triggerEntered = false;
		actionTriggerTimer = actionTriggerTime;
		validDirection = -99;
	}

	void OnTriggerEnter2D(Collider2D collider) {
		if(collider.tag.ToLower() == "player" && Player.CharacterState == PlayerCharacterState.cat) {
			triggerEntered = true;
			// The valid direction points from the player toward the trigger's x.
			validDirection = transform.position.x > Player.transform.position.x ? 1 : -1;
			actionTriggerTimer = actionTriggerTime;
		}
	}
	void OnTriggerExit2D(Collider2D collider) {
		if(collider.tag.ToLower() == "player" && triggerEntered && !actionTriggered) {
			ResetTrigger();
		}
	}
}
