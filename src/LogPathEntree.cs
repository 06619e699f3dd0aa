/*
 * Handles a log path entrance. When the player, or the enemy the player holds, touches the
 * entrance at the right spot while pressing the required direction, it hides the player with
 * sprite masks, arms the start and exit triggers and sends the player kinematically to the start
 * trigger. From there the start trigger warps the player when no pathLineGroup is set; otherwise
 * Update starts MoveAlongPath over its waypoints. The exit trigger later calls CloseLogPath to
 * restore masks, layers and player flags.
 */
using UnityEngine;
using System.Collections;

[SelectionBaseAttribute]
public class LogPathEntree : MoveAlongPath {
	public bool			activeLogpath;
	public Directions			entreeDirection;

	public Transform			entreeCollider;

	public Transform				playerMask;

	public LogPathTrigger		entreeTrigger;
	public LogPathTrigger		startTrigger;
	public LogPathTrigger		exitTrigger;

	public Transform				pathLineGroup;

	int					requiredInput;
	bool		entered;

	EdgeCollider2D entreeEc2d;

	SpriteMask spriteMask;

	string sortingLayerName;


	public bool IsPlayerMaskOn {
		get { return spriteMask && spriteMask.enabled; }
	}

	void Start() {
		entreeEc2d = entreeCollider.GetComponent<EdgeCollider2D>();
		spriteMask = playerMask.GetComponent<SpriteMask>();
		sortingLayerName = sprd.sortingLayerName;

		SetWaypoints(pathLineGroup);

		// Top or right entrances need input -1 and bottom or left entrances need 1.
		// TryEnterLogPath compares this value with Player.Vertical or Player.Horizontal.
		switch (entreeDirection) {
		case Directions.top:
		case Directions.right:
			requiredInput = -1;
			break;
		case Directions.bottom:
		case Directions.left:
			requiredInput = 1;
			break;
		}


		// With no path line group, the start trigger is set to warp instead of connect.
		if (pathLineGroup) {
			startTrigger.triggerType = LogPathTriggerType.connect;
		} else {
			startTrigger.triggerType = LogPathTriggerType.warp;
		}

		// The warp target is taken from the exit trigger's warpPos only on an active path with an
		// exit. Otherwise warpTo stays unset and LogPathTrigger skips the warp.
		if (activeLogpath && exitTrigger && startTrigger.triggerType == LogPathTriggerType.warp) {
			startTrigger.warpTo = exitTrigger.warpPos;
		}

		SetActivePlayerMask(false, playerMask);
		if (exitTrigger) {
			SetActivePlayerMask(false, exitTrigger.playerMask);
		}
	}

	void Update() {
		if (entered) {
			// Path movement starts once the player is inside the start trigger of a connect path,
			// provided the exit has not been reached, no movement is running and waypoints exist.
			// The entered flag limits this to after OpenLogPath.
			if (startTrigger.PlayerEntered && !(exitTrigger && exitTrigger.PlayerEntered) && !Moving && startTrigger.triggerType == LogPathTriggerType.connect && wayPoints.Count > 0 && !Moving) {
				StartMove();
			}

			// Switches off the entrance mask once the player has left the start trigger of a
			// connect path.
			if (startTrigger.triggerType != LogPathTriggerType.warp && startTrigger.PlayerPassed && IsPlayerMaskOn) {
				SetActivePlayerMask(false, playerMask);
			}
		}
	}

	void StartMove() {
		Move<LogPathEntree>(Player.Rb2d);
	}

	public void CloseLogPath() {
		// The body runs only while entered, so repeated calls do nothing.
		if (entered) {
			Player.IsOnLogPath = false;
			entered = false;
			sprd.sortingLayerName = sortingLayerName;
			entreeEc2d.enabled = true;
			sprd.sortingLayerName = "BlockAndPlatform";
			SetActivePlayerMask(false, playerMask);
			if (exitTrigger) {
				SetActivePlayerMask(false, exitTrigger.playerMask);
			}

			//player show on log path
			Player.SetSpriteMask(Player.Head, false, SpriteMaskInteraction.VisibleOutsideMask);
			Player.SetSpriteMask(Player.Arm, false, SpriteMaskInteraction.VisibleOutsideMask);
			Player.SetSpriteMask(Player.Body, false, SpriteMaskInteraction.VisibleOutsideMask);
			Player.SetSpriteMask(Player.Foot, false, SpriteMaskInteraction.VisibleOutsideMask);
		}
	}

	void OpenLogPath() {
		Player.GoIdle();
		SoundMngr.PlaySingle(Sounds.logpath_in, 1f);
		SetActivePlayerMask(true, playerMask);
		if (exitTrigger) {
			SetActivePlayerMask(true, exitTrigger.playerMask);
		}

		//player hide on log path
		Player.SetSpriteMask(Player.Head, true, SpriteMaskInteraction.VisibleOutsideMask);
		Player.SetSpriteMask(Player.Arm, true, SpriteMaskInteraction.VisibleOutsideMask);
		Player.SetSpriteMask(Player.Body, true, SpriteMaskInteraction.VisibleOutsideMask);
		Player.SetSpriteMask(Player.Foot, true, SpriteMaskInteraction.VisibleOutsideMask);


		entreeEc2d.enabled = true;

		Player.IsOnLogPath = true;
		// Arms the start trigger and, if one exists, the exit trigger. The exit is linked back
		// here so its exit handling can call CloseLogPath, and its PlayerPassed is reset so an
		// earlier run is not counted.
		startTrigger.ActiveTrigger = true;
		if (exitTrigger) {
			exitTrigger.myEntree = this;
			exitTrigger.ActiveTrigger = true;
			exitTrigger.PlayerPassed = false;
		}
		sprd.sortingLayerName = "BeyondEnemy";
		entered = true;

		StartCoroutine(GoStartPosition());
	}

	/// <summary>
	/// Makes the player kinematic and sets its velocity once, pointing straight at the start
	/// trigger's center at the path speed; it then yields on the player sync until the trigger
	/// reports entry. For example, player at (0,0), center (3,4) and speed 2 gives velocity
	/// (1.2,1.6).
	/// </summary>
	IEnumerator GoStartPosition() {
		Vector3 point = startTrigger.GetBounds.center;
		float remainDistance = (Player.transform.position - point).sqrMagnitude;
		Player.Rb2dBodyType = RigidbodyType2D.Kinematic;
		Player.Velocity = (point - Player.transform.position).normalized * speed;
		while (!startTrigger.PlayerEntered) {
			remainDistance = (Player.transform.position - point).sqrMagnitude;

			yield return StageMngr._sync("player");
		}
	}

	/// <summary>
	/// LogPathEntreeCollider calls this every physics step while something touches the entrance
	/// edge. A grabbed enemy counts only if it is the player's GrabObject.
	/// </summary>
	public void TryEnterLogPath(Collider2D collider) {
		if (activeLogpath) {
			if (collider.tag.ToLower() == "player" || (Player.Grabbing && collider.tag.ToLower() == "enemy")) {
				if (collider.tag.ToLower() == "enemy" && !collider.gameObject.Equals(Player.GrabObject)) {
					return;
				}

				int playerDirectionInput = 0;
				bool inEntreePosition = false;
				// For top or bottom entrances, the center of the foot (top) or head (bottom)
				// collider must lie within the entree trigger's x span. For example, a span of 2
				// to 4 accepts 3 and rejects 4.5.
				if (entreeDirection == Directions.top || entreeDirection == Directions.bottom) {
					playerDirectionInput = Player.Vertical;
					Collider2D useCollider = entreeDirection == Directions.top ? Player.FootCollider : Player.HeadCollider;

					inEntreePosition = useCollider.bounds.center.x >= entreeTrigger.GetBounds.min.x 
						&& useCollider.bounds.center.x <= entreeTrigger.GetBounds.max.x;
				} else {
					playerDirectionInput = Player.Horizontal;
					// For side entrances, the body center must be on the entrance's side of the
					// trigger's center and the foot bottom must be lower than the trigger's
					// bottom. For example, at a right entrance with trigger center x 5, body
					// center 5.3 passes.
					bool footBelowTrigger = Player.FootCollider.bounds.min.y < entreeTrigger.GetBounds.min.y;

					if (entreeDirection == Directions.right) {
						inEntreePosition = Player.BodyCollider.bounds.center.x - entreeTrigger.GetBounds.center.x > 0.0f && footBelowTrigger;
					} else {
						inEntreePosition = Player.BodyCollider.bounds.center.x - entreeTrigger.GetBounds.center.x < 0.0f && footBelowTrigger;
					}
				}

				//grabbed object on Log path, player will be enter logpath.
				if (requiredInput == playerDirectionInput && inEntreePosition) {
					OpenLogPath();
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when the transform has no SpriteMask.
	/// </summary>
	public void SetActivePlayerMask(bool active, Transform playerMask) {
		if (playerMask.HasComponent<SpriteMask>()) {
			playerMask.GetComponent<SpriteMask>().enabled = active;
		}
	}
}
