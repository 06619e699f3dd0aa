/*
 * Acts as a log path trigger zone that reacts to the player only while armed through
 * ActiveTrigger. A warp trigger fades out, moves the player and camera to warpTo, then fades in.
 * An exit trigger stops any path movement and launches the player with playerAddForce. Update
 * counts the player as gone once no player-layer collider overlaps a slightly enlarged box; it
 * then sets PlayerPassed, disarms the trigger and, for an exit, closes the owning entrance.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Collider2D))]
public class LogPathTrigger : MonoBehaviourExtend {
	public LogPathTriggerType			triggerType;
	public Vector2				playerAddForce;
	public Transform			warpPos;
	[HideInInspector]
	public Transform			warpTo;
	public Transform			playerMask;

	bool			playerEntered;
	bool			playerPassed;
	bool		activeTrigger;

	Collider2D		trigger;

	[HideInInspector]
	public LogPathEntree myEntree;

	public bool PlayerEntered {
		get { return playerEntered; }
	}

	public bool PlayerPassed {
		get { return playerPassed; }
		set { playerPassed = value; }
	}

	public bool ActiveTrigger {
		get { return activeTrigger; }
		set { activeTrigger = value; }
	}

	public Bounds GetBounds {
		// Returns an empty Bounds at the origin until Start has fetched the collider.
		get { return trigger ? trigger.bounds : new Bounds(); } 
	}


	void Start() {
		trigger = GetComponent<Collider2D>();

		if (playerMask) {
			playerMask.GetComponent<SpriteMask>().enabled = false;
		}
	}

	void Update() {
		if (playerEntered) {
			// The box is 12% larger than the trigger, so the player must clear a margin. For
			// example, a 2 by 1 trigger is tested as 2.24 by 1.12.
			Collider2D overlap = Physics2D.OverlapBox(GetBounds.center, GetBounds.size * 1.12f, 0.0f, GameMngr.PlayerLayer);
			if (!overlap) {
				// Clearing the id lets the same player object trigger again the next time this
				// trigger is armed.
				collisionColliderId = 0;
				playerPassed = true;
				playerEntered = false;
				activeTrigger = false;
				if (triggerType == LogPathTriggerType.exit) {
					// A player who is grabbing with run held calls GoShoot with ShootOption.shoot
					// on leaving the exit.
					if (Player.Grabbing && GameMngr.IsTouchingRun) {
						Player.GoShoot(ShootOption.shoot);
					}

					myEntree.CloseLogPath();
				}
			}
		}
	}
	
	int collisionColliderId;
	void OnTriggerEnter2D(Collider2D collider) {
		if (activeTrigger) {
			if (collider.tag.ToLower() == "player") {
				if (collider.gameObject.layer == LayerMask.NameToLayer("Grabbed")) {
					//Grabed enemy can't trigger
					return;
				}

				// The key is the parent's instance id, so colliders under one parent count once
				// until Update clears the id.
				int instaceId = collider.transform.parent.GetInstanceID();
				if (collisionColliderId.Equals(instaceId)) {
					return;
				}

				collisionColliderId = instaceId;
				playerEntered = true;

				switch (triggerType) {
				case LogPathTriggerType.warp:	//start trigger only
					// A missing or zero warp position counts as unset and no warp happens.
					if (warpTo && warpTo.position != Vector3.zero) {
						StartCoroutine(StartWarp());
					}
					break;
				case LogPathTriggerType.exit:		//exit trigger only
					SoundMngr.PlaySingle(Sounds.logpath_out, 1f);
					if (Player.Rb2dBodyType != RigidbodyType2D.Dynamic) {
						// Kinematic bodies ignore forces, so the body is made dynamic before the
						// impulse.
						Player.Rb2dBodyType = RigidbodyType2D.Dynamic;
					}

					// While path movement is running, the launch waits for StopMoving to finish.
					// Otherwise the player faces the force direction, loses its velocity and gets
					// the force as one impulse.
					if (myEntree.Moving) {
						StartCoroutine(WaitMoving());
					} else {
						Player.Flip(playerAddForce.normalized);
						Player.Velocity = Vector2.zero;
						Player.AddForce(playerAddForce, ForceMode2D.Impulse);
					}
					break;
				}
			}
		}
	}

	IEnumerator WaitMoving() {
		myEntree.StopMoving();
		yield return new WaitWhile(() => myEntree.Moving);

		// After the wait, the body type is set to dynamic again before the same flip, stop and
		// impulse.
		Player.Rb2dBodyType = RigidbodyType2D.Dynamic;
		Player.Flip(playerAddForce.normalized);
		Player.Velocity = Vector2.zero;
		Player.AddForce(playerAddForce, ForceMode2D.Impulse);
	}

	IEnumerator StartWarp() {
		yield return StageMngr._sync("player");
		// Physics simulation and camera tracing stay off for the whole warp. The player, its
		// camera anchor and the camera move while the screen is faded out.
		Player.Rb2dSimulated = false;
		Player.EndJump();
		StageMngr.StageCamera.traceOn = false;
		Player.Velocity = Vector2.zero;

		//fade out
		float fadeTime = Fader.BeginFade(FadeInOut.fadeOut);
		yield return new WaitForSeconds(fadeTime);


		Player.transform.position = warpTo.position;
		Player.cameraFollowAnchor.position = warpTo.position;
		StageMngr.StageCamera.MoveTo(warpTo.position);

		//fade in
		fadeTime = Fader.BeginFade(FadeInOut.fadeIn);
		yield return new WaitForSeconds(fadeTime);

		StageMngr.StageCamera.traceOn = true;
		Player.Rb2dSimulated = true;
	}
}
