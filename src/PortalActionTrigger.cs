/*
 * Watches for the map player to touch this portal trigger and then runs one scripted move to the
 * portal's next stage. Each frame Update casts a short ray from one edge of the box collider
 * against the player layer. The first valid hit sets triggered and starts GoEnterPortal, which
 * picks a coroutine by portalType and waits for it and for the player to stop moving. It then sets
 * the new current stage and clears the shared static MapPlayer flags. The per-type coroutines work
 * on MapPlayer and WorldMngr state, and the log path one also drives the linked exit portal's mask
 * and trigger.
 */
using System.Collections;
using UnityEngine;

public class PortalActionTrigger : MonoBehaviourExtend
{
	#region Variable Declaration : Exposed

	/// <summary>
	/// Reads the open state from the StagePortal found on this object or a parent in Awake, so
	/// Awake must have run first.
	/// </summary>
	public bool IsPortalOpen { get { return myPortal.IsOpen; } }
	/// <summary>
	/// Picks which coroutine GoEnterPortal runs; a value with no case runs none, so only the final
	/// wait and the stage change happen.
	/// </summary>
	public StagePortalType portalType;
	public bool popupPortal;
	/// <summary>
	/// When true the detection ray starts at the bottom edge and points down; otherwise it starts
	/// at the top edge and points up.
	/// </summary>
	public bool rayDown = false;
	/// <summary>
	/// Zero accepts any hit; 1 or -1 must match the sign of the hit normal's y. GoEnterLogPath also
	/// branches on -1 and 1.
	/// </summary>
	public int validPlayerDirY;
	/// <summary>
	/// Log path only: fade out and back in around the jump to the exit portal instead of panning
	/// the camera.
	/// </summary>
	public bool warpToExit = false;
	/// <summary>
	/// Read on the exit portal; it keeps that portal's mask on until the player has passed a jump
	/// trigger.
	/// </summary>
	public bool hasExitJump;
	[Header("optional")]
	public Transform playerPos;
	public Transform playerPosAsExit;
	public Transform landingPos;
	public Transform playerMask;
	public float popupSpeed;
	public int popupDirectionY;

	#endregion

	#region Variable Declaration : Hidden

	public bool Triggered { get { return triggered; } }
	/// <summary>
	/// Gates detection in Update; GoEnterPortal clears it at the end, so something else must set it
	/// again before this trigger can fire a second time.
	/// </summary>
	public bool IsActive { get { return activeTrigger; } set { activeTrigger = value; } }

	private StagePortal myPortal;
	private SpriteRenderer sprd;
	private BoxCollider2D bc2d;
	private Animator anim;
	private float rayLenght = 0.5f;
	/// <summary>
	/// triggered is set on the first valid hit and cleared only at the end of GoEnterPortal, so a
	/// sequence cannot start twice; shot is the handshake between ShootPlayer and GoCanonAction.
	/// </summary>
	private bool triggered, shot, activeTrigger, validHit = false;
	private VineLadderPortal ladderPortal;

	#endregion

	#region Main Methods

	void Awake()
	{
		myPortal = GetComponentInParent<StagePortal>();
		// ladderPortal stays null without a VineLadderPortal, which makes GrowLadder do nothing.
		if (transform.HasComponent<VineLadderPortal>()) ladderPortal = GetComponent<VineLadderPortal>();
	}

	void Start ()
	{
		bc2d = GetComponent<BoxCollider2D>();
		sprd = GetComponent<SpriteRenderer>();

		// Starts with the mask disabled; this call also multiplies the mask's x scale by
		// LocalScaleXNomal.
		SetActivePlayerMask(false);
	}

	void Update () {
		if (IsActive)
		{
			// skinWidth moves the origin just inside the collider edge the ray leaves from.
			Vector2 rayOrigin = new Vector2(bc2d.bounds.center.x, rayDown ? bc2d.bounds.min.y + skinWidth : bc2d.bounds.max.y - skinWidth);
			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, rayDown ? Vector2.down : Vector2.up, rayLenght, GameMngr.PlayerLayer);
			// && binds before ?:, so with validPlayerDirY 0 any hit counts and with no hit the
			// result is false. Example: validPlayerDirY -1 and a normal.y of -0.8 gives Sign -1, a
			// valid hit; 0.8 gives 1 and is rejected. Mathf.Sign(0) is 1.
			validHit = hit && validPlayerDirY != 0 ? Mathf.Sign(hit.normal.y) == validPlayerDirY : hit;
			if (validHit && !triggered)
			{
				triggered = true;
				StartCoroutine(GoEnterPortal());
			}
		}
	}

	#endregion

	#region Interactive Methods

	public void SetActivePortal(bool active)
	{
		myPortal.SetActivePortal(active);
	}

	public void SetActive(bool active)
	{
		sprd.enabled = active;
	}

	public void HidePopupPortal()
	{
		if (popupPortal)
		{
			// Parks the portal one sprite height opposite popupDirectionY; with height 1 and
			// direction 1 the local y becomes -1, which PopupTrigger later raises back to 0.
			transform.localPosition = new Vector3(transform.localPosition.x, sprd.sprite.bounds.size.y * popupDirectionY * -1, transform.localPosition.z);
			sprd.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
		}
	}

	public IEnumerator PopupTrigger()
	{
		// The target is relative to the current position, so without a prior HidePopupPortal the
		// portal moves a further sprite height.
		Vector3 targetPos = new Vector3(transform.localPosition.x, transform.localPosition.y + sprd.sprite.bounds.size.y * popupDirectionY, transform.localPosition.z);
		while (Mathf.Abs(transform.localPosition.y - targetPos.y) > 0.01f)
		{
			// Lerp by popupSpeed*deltaTime closes a fraction of the remaining gap each frame, so
			// movement slows near the end and the 0.01 threshold ends the loop.
			transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, popupSpeed * Time.deltaTime);
			yield return null;
		}
	}

	public void GrowLadder(bool startGrown)
	{
		if (ladderPortal)
		{
			if (startGrown)
				StartCoroutine(ladderPortal.InitLadderGrown());
			else
				StartCoroutine(ladderPortal.GrowLadder());
		}
	}

	IEnumerator GoEnterPortal()
	{
		// Static flags that mark a running portal sequence; all are reset after the move.
		MapPlayer.isInPortal = true;
		MapPlayer.inPortal = myPortal;
		myPortal.prvStage.IsPortalDirty = true;

		// The exit trigger is turned off so arriving there does not start the reverse sequence; it
		// is turned back on once the player stops moving.
		if (myPortal.ExitPortal)
			myPortal.ExitPortal.IsActive = false;

		switch (portalType)
		{
			case StagePortalType.hole:
				yield return StartCoroutine( GoFallIntoHole() );
				break;

			case StagePortalType.canon:
				yield return StartCoroutine( GoCanonAction() );
				break;

			case StagePortalType.logpath:
				yield return StartCoroutine( GoEnterLogPath() );
				break;

			case StagePortalType.vineLadder:
				yield return StartCoroutine( GoUpLadder() );
				break;

			case StagePortalType.propellerCliff:
				yield return StartCoroutine( GoFallWithPropeller() );
				break;

		}

		// Most moves end with GoMoveTo, and the stage only changes after that walk ends.
		yield return new WaitWhile(() => { return MapPlayer.IsMoving; });

		if (myPortal.ExitPortal)
			myPortal.ExitPortal.IsActive = true;

		WorldMngr.SetCurStage(myPortal.nextStage, false);
		MapPlayer.isInPortal = false;
		MapPlayer.falling = false;
		MapPlayer.LockUserInputMove = false;
		MapPlayer.inPortal = null;
		triggered = false;
		// Leaves the trigger inactive until something sets IsActive again.
		IsActive = false;
	}

	IEnumerator GoFallIntoHole()
	{
		MapPlayer.StopMove();
		if (myPortal.fakeStage && myPortal.fakeStage.isActiveAndEnabled)
			myPortal.OpenPortal(true);

		// Adds a half-second pause before the fall when the next stage is still locked.
		if (!myPortal.nextStage.GetStageInfo.unlocked)
			yield return new WaitForSeconds(0.5f);

		MapPlayer.falling = true;
		MapPlayer.portalStartFloor = MapPlayer.PlayerFloor;
		// Each move pairs SetGroundIgnored with a later SetGroundActive.
		WorldMngr.SetGroundIgnored();
		WorldMngr.cameraFollow.MoveFloor(WorldMngr.GetMapFloor(myPortal.NextStagePos.y), false);
		// The first wait lets the player leave the ground; without it the landing wait below would
		// end at once on the starting floor.
		yield return new WaitWhile(() => { return MapPlayer.IsCollisionBelow; });
		yield return new WaitUntil(() => { return MapPlayer.IsCollisionBelow; });
		MapPlayer.falling = false;
		WorldMngr.SetGroundActive();
		MapPlayer.GoMoveTo(myPortal.NextStagePos, true);
	}

	IEnumerator GoCanonAction()
	{
		MapPlayer.StopMove();

		// The offset from playerPos is 0.1 for the mini form and 0.125 otherwise, times
		// LocalScaleXNomal; 0.125 times -1 places the player 0.125 to the left.
		float xMargin = MapPlayer.IsMini ? 0.1f : 0.125f;
		playerPos.localPosition = new Vector3(xMargin * MapPlayer.LocalScaleXNomal, 0, playerPos.localPosition.z);
		MapPlayer.SetPosition(playerPos.position);
		anim = GetComponent<Animator>();
		shot = false;

		MapPlayer.portalStartFloor = MapPlayer.PlayerFloor;
		WorldMngr.SetGroundIgnored();
		SetActivePlayerMask(true);
		MapPlayer.SetSpriteMask(MapPlayer.Body, true, SpriteMaskInteraction.VisibleOutsideMask);
		if (MapPlayer.IsMini) MapPlayer.SetSpriteMask(MapPlayer.Head, true, SpriteMaskInteraction.VisibleOutsideMask);

		yield return new WaitUntil(() => { return MapPlayer.IsCollisionBelow; });

		// The coroutine then waits until ShootPlayer sets shot.
		anim.SetTrigger("Shoot");

		yield return new WaitUntil(() => { return shot; });
		WorldMngr.cameraFollow.MoveFloor(WorldMngr.GetMapFloor(landingPos.position.y), false);
		// Jump height is the gap from the collider centre up to landingPos; landing at y 3 with
		// the centre at y 1 gives 2.
		MapPlayer.JumpHeightCustom = landingPos.position.y - bc2d.bounds.center.y;
		MapPlayer.goCustomJump = true;
		MapPlayer.SetSpriteMask(MapPlayer.Body, false, SpriteMaskInteraction.VisibleOutsideMask);
		if (MapPlayer.IsMini) MapPlayer.SetSpriteMask(MapPlayer.Head, false, SpriteMaskInteraction.VisibleOutsideMask);
		// Ground comes back only once the player's feet reach landingPos height.
		yield return new WaitWhile(() => { return MapPlayer.FootCollider.bounds.min.y < landingPos.position.y; });
		WorldMngr.SetGroundActive();
		MapPlayer.GoMoveTo(myPortal.NextStagePos, true);
	}

	/// <summary>
	/// Plays the cannon sound, hides the mask so the player shows again, and sets shot to release
	/// the wait in GoCanonAction.
	/// </summary>
	void ShootPlayer()
	{
		SoundMngr.PlaySingle(Sounds.cannon_out, 1f);
		SetActivePlayerMask(false);
		shot = true;
	}

	void SetActivePlayerMask(bool active)
	{
		// Does nothing without a playerMask holding a SpriteMask.
		if (playerMask && playerMask.HasComponent<SpriteMask>())
		{
			// The x scale is multiplied, not assigned, so it builds up over calls; with
			// LocalScaleXNomal -1 each call flips the mask.
			playerMask.localScale = new Vector3(MapPlayer.LocalScaleXNomal * playerMask.localScale.x, playerMask.localScale.y, playerMask.localScale.z);
			playerMask.GetComponent<SpriteMask>().enabled = active;
		}
	}

	IEnumerator GoEnterLogPath()
	{
		MapPlayer.GoMoveTo(playerPos.position, false);
		SetActivePlayerMask(true);
		MapPlayer.SetSpriteMask(MapPlayer.Head, true, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Body, true, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Arm, true, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Foot, true, SpriteMaskInteraction.VisibleOutsideMask);
		// Only the upward-ray variant marks the player as falling.
		if (!rayDown) MapPlayer.falling = true;

		MapPlayer.portalStartFloor = MapPlayer.PlayerFloor;
		WorldMngr.SetGroundIgnored();
		// This collider stays a trigger for the rest of the sequence.
		bc2d.isTrigger = true;

		// For -1, first wait until the short ray from the far edge touches the player, then until
		// a ray across the whole box height finds none, so the player is fully through the
		// entrance.
		if (validPlayerDirY == -1)
		{
			bool enterLogpath = false;
			while (!enterLogpath)
			{
				Vector2 rayOrigin = new Vector2(bc2d.bounds.center.x, rayDown ? bc2d.bounds.max.y : bc2d.bounds.min.y);
				RaycastHit2D hit = Physics2D.Raycast(rayOrigin, rayDown ? Vector2.down : Vector2.up, rayLenght, GameMngr.PlayerLayer);
				enterLogpath = hit;
				yield return null;
			}

			bool passLogpathEntree = false;
			while (!passLogpathEntree)
			{
				Vector2 rayOrigin = new Vector2(bc2d.bounds.center.x, bc2d.bounds.min.y);
				RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up, bc2d.bounds.size.y, GameMngr.PlayerLayer);
				passLogpathEntree = !hit;
				yield return null;
			}
		}

		// For 1, wait until the player's y passes playerPos by RedyHeightHalf.
		if (validPlayerDirY == 1)
			yield return new WaitWhile(() => { return MapPlayer.transform.position.y < playerPos.position.y + MapPlayer.RedyHeightHalf; });

		if (myPortal.ExitPortal)
		{
			// The player stays frozen until after the teleport and the camera or fade wait.
			MapPlayer.IsFreeze = true;
			// The exit position is read before any fade, fixing the teleport target.
			Vector3 exitPos = myPortal.ExitPortal.playerPosAsExit.position;
			if (warpToExit)
				yield return new WaitForSeconds(Fader.BeginFade(FadeInOut.fadeOut));
			else
				WorldMngr.cameraFollow.MoveFloor(WorldMngr.GetMapFloor(exitPos.y), false);

			MapPlayer.SetPosition(exitPos);
			WorldMngr.SetGroundActive();
			myPortal.ExitPortal.SetActivePlayerMask(true);
			myPortal.ExitPortal.IsActive = false;
			if (warpToExit)
				yield return new WaitForSeconds( Fader.BeginFade(FadeInOut.fadeIn) * 0.2f);
			else
				yield return new WaitWhile(() => { return Mathf.Abs(WorldMngr.cameraFollow.transform.position.y) < Mathf.Abs(MapPlayer.transform.position.y); });
			MapPlayer.IsFreeze = false;
		}
		else WorldMngr.SetGroundActive();

		if (validPlayerDirY == -1)
			yield return new WaitUntil(() => { return MapPlayer.IsCollisionBelow; });

		SetActivePlayerMask(false);
		MapPlayer.SetSpriteMask(MapPlayer.Head, false, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Body, false, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Arm, false, SpriteMaskInteraction.VisibleOutsideMask);
		MapPlayer.SetSpriteMask(MapPlayer.Foot, false, SpriteMaskInteraction.VisibleOutsideMask);

		if (myPortal.ExitPortal)
		{
			// With hasExitJump the exit mask stays on until the player has entered and then left a
			// jump trigger; otherwise it goes off at once.
			if (myPortal.ExitPortal.hasExitJump)
			{
				yield return new WaitUntil(() => { return MapPlayer.isOnJumpTrigger; });
				myPortal.ExitPortal.SetActivePlayerMask(false);
				yield return new WaitWhile(() => { return MapPlayer.isOnJumpTrigger; });
			}
			else
				myPortal.ExitPortal.SetActivePlayerMask(false);
		}

		// Only direction -1 starts the walk to NextStagePos here.
		if (validPlayerDirY == -1)
			MapPlayer.GoMoveTo(myPortal.NextStagePos, true);
	}


	IEnumerator GoUpLadder()
	{
		MapPlayer.StopMove();
		MapPlayer.SetPosition(playerPos.position);

		MapPlayer.portalStartFloor = MapPlayer.PlayerFloor;
		WorldMngr.SetGroundIgnored();
		MapPlayer.goClimbUp = true;
		MapPlayer.SetClimbAnim(true);
		int nextFloor = WorldMngr.GetMapFloor(myPortal.NextStagePos.y);
		// Climbs until the point 5.12 units above the player lies on the next stage's map floor,
		// then pans the camera there.
		yield return new WaitUntil(() => { return WorldMngr.GetMapFloor(MapPlayer.transform.position.y + 5.12f) == nextFloor; });
		WorldMngr.cameraFollow.MoveFloor(WorldMngr.GetMapFloor(myPortal.NextStagePos.y), true);
		// Climbing goes on until the feet reach landingPos; then ground, climb state and animation
		// are reset.
		yield return new WaitWhile(() => { return MapPlayer.FootCollider.bounds.min.y < landingPos.position.y; });
		WorldMngr.SetGroundActive();
		MapPlayer.goClimbUp = false;
		MapPlayer.SetClimbAnim(false);
		MapPlayer.GoMoveTo(myPortal.NextStagePos, true);
	}

	IEnumerator GoFallWithPropeller()
	{
		// Same leave-ground-then-land pattern as GoFallIntoHole, with the propeller shown during
		// the fall.
		MapPlayer.falling = true;
		MapPlayer.portalStartFloor = MapPlayer.PlayerFloor;
		WorldMngr.SetGroundIgnored();
		MapPlayer.SetPropellerActive(true);
		WorldMngr.cameraFollow.MoveFloor(WorldMngr.GetMapFloor(myPortal.NextStagePos.y), false);
		yield return new WaitWhile(() => { return MapPlayer.IsCollisionBelow; });
		yield return new WaitUntil(() => { return MapPlayer.IsCollisionBelow; });
		MapPlayer.falling = false;
		WorldMngr.SetGroundActive();
		MapPlayer.SetPropellerActive(false);
		MapPlayer.GoMoveTo(myPortal.NextStagePos, true);
	}
	#endregion
}
