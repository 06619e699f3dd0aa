/*
 * When a climbing player enters this trigger, it spawns the vine ladder prefab at underBlock's
 * position as a child of this object and gives it the stage theme and ladderEndPos. A coroutine
 * then grows the ladder and pushes the player upward for autoGoUpTime seconds with the pad locked.
 * LadderTriggered and IsLadderTriggerEnd expose how far that sequence has got.
 */
using UnityEngine;
using System.Collections;

public class GrowLadderTrigger : MonoBehaviourExtend {
	public float autoGoUpTime = 1.0f;
	public Transform underBlock;

	public Transform ladderEndPos;

	float goUpTimer;

	BlockController ladderBlock;
	bool ladderTriggered;
	bool ladderTriggerEnd;

	public bool LadderTriggered {
		get { return ladderTriggered; }
	}

	public bool IsLadderTriggerEnd {
		get { return ladderTriggerEnd; }
	}

	void OnTriggerEnter2D(Collider2D collider) {
		switch (collider.tag.ToLower()) {
		case "player":
			if (Player.MoveState != PlayerMoveState.climb) {
				break;
			}
			//fork bush thin to make ladder
			if (!ladderBlock) {
				// Once a BlockController is found, ladderBlock is set and later entries skip
				// spawning. If none is found, the coroutine never starts.
				GameObject forkBush = Prefabs.stone_vineladder;
				if (forkBush) {
					GameObject go = InstantiateWithParent(forkBush, underBlock.position, transform, forkBush.name);
					if (go.HasComponentInChildren<BlockController>()) {
						ladderBlock = go.GetComponentInChildren<BlockController>();
					}

					if (ladderBlock) {
						ladderBlock.ladderTheme = StageMngr.Theme;
						ladderBlock.ladderEndPos = ladderEndPos;
						StartCoroutine(TriggerLadder());
					}
				}
			}
			break;
		}
	}

	IEnumerator TriggerLadder() {
		ladderTriggerEnd = false;

		//いばらを生やす　grow bush thin.
		yield return new WaitUntil(() => ladderBlock.Started);
		// The coroutine waits for the block's Started flag first, so TouchBlock reaches a block
		// that has run its Start.
		ladderBlock.TouchBlock("player", false, false);

		//wait until it's grow end.
		yield return new WaitUntil(() => ladderBlock.LadderGrowEnd);

		ladderTriggered = true;

		yield return new WaitUntil(() => Player.CanClimb);

		Player.LockControllPad = true;
		// GoUp runs once per frame until the timer runs out. For example, autoGoUpTime 1.0 at 60
		// frames per second gives about 60 calls.
		goUpTimer = autoGoUpTime;
		while (goUpTimer > 0.0f) {
			Player.GoUp();
			goUpTimer -= Time.deltaTime;
			yield return null;
		}

		Player.LockControllPad = false;

		ladderTriggerEnd = true;
		// The player goes idle only if neither an up nor a down touch is held.
		if (!GameMngr.IsTouchingUp && !GameMngr.IsTouchingDown) {
			Player.GoIdle();
		}


	}
}
