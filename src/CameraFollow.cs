/*
 * Keeps an orthographic camera trailing a follow anchor in 2D. Each axis is smoothed and then
 * clamped to bounds found by raycasting from the view's edges against the screen-outline layer.
 * Update runs zoom interpolation and, while the player's own anchor is followed, eases ySmooth
 * toward ySmoothMax or back to its start value. LateUpdate then recomputes the bounds with
 * UpdateMinMaxPos, moves the camera with TrackAnchor and invokes AfterCameraFollow; all of this is
 * skipped while frozen. freezeCamera is set when a zoom ends with freezeAfterZoom or when a fixed
 * anchor is reached, and ChangeFollowAnchor clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraFollow : MonoBehaviourExtend {
	public Transform followAnchor;
	/// <summary>
	/// Horizontal gap the anchor may open before the camera follows; TrackAnchor treats 0 as
	/// "follow every frame".
	/// </summary>
	public float xMargin;
	/// <summary>
	/// Vertical counterpart of xMargin; TrackAnchor also ignores it in several player states or
	/// when following an anchor other than the player's.
	/// </summary>
	public float yMargin = 3.0f;
	/// <summary>
	/// Lerp rate per second, scaled by Time.deltaTime; at 2 and 60 fps each frame closes about 3.3%
	/// of the remaining gap.
	/// </summary>
	public float xSmooth = 2f;
	public float ySmooth = 2f;
	public float ySmoothMax = 4f;
	/// <summary>
	/// Rewritten by UpdateMinMaxPos on every unfrozen LateUpdate, so inspector values only matter
	/// until then; Awake also overwrites them.
	/// </summary>
	public Vector2 minXandY;
	public Vector2 maxXandY;
	[HideInInspector]
	public bool traceOn = true;
	/// <summary>
	/// Captured in Awake as the base for ChangeFollowAnchor's multipliers and as the rest value
	/// ySmooth returns to.
	/// </summary>
	float xSmoothOrigin;
	float ySmoothOrigin;
	/// <summary>
	/// World-space view size from orthographicSize; size 5 on a 16:9 screen gives height 10 and
	/// width about 17.78.
	/// </summary>
	float screenWidth;
	float screenHeight;
	public delegate void AfterCameraFollowDel();
	/// <summary>
	/// Starts as an empty delegate so LateUpdate can call it without a null check.
	/// </summary>
	public AfterCameraFollowDel AfterCameraFollow = delegate() { };
	Camera stageCam;
	/// <summary>
	/// Viewport points with z at the near clip plane, turned into world points by UpdateMinMaxPos
	/// each frame.
	/// </summary>
	Vector3 upperLeft;
	Vector3 upperRight;
	Vector3 lowerLeft;
	Vector3 lowerRight;
	Vector3 middleLeft;
	Vector3 middleRight;
	Vector3 middleUpper;
	Vector3 middleLower;
	/// <summary>
	/// Length of the corner rays and also the largest step the camera can take per frame when no
	/// outline is hit.
	/// </summary>
	float rayLenght = 1f;
	/// <summary>
	/// Orthographic size at Start, the target of RevertCameraSize.
	/// </summary>
	float cameraSizeOrigin;
	[SerializeField]
	bool zooming = false;
	public bool IsZooming { get { return zooming; } }
	float targetCameraSize;
	float zoomSpeed;
	/// <summary>
	/// Copied into freezeCamera when a zoom finishes.
	/// </summary>
	bool freezeAfterZoom;
	bool freezeCamera;
	public bool FreezeCamera { get { return freezeCamera; } }
	/// <summary>
	/// Set by ChangeFollowAnchor; disables clamping and freezes the camera once it reaches the
	/// anchor.
	/// </summary>
	bool fixedAnchor;
	static AfterCameraFollowDel ex;

	void Awake() {
		stageCam = GetComponent<Camera>();
		upperLeft = new Vector3(0f, 1f, stageCam.nearClipPlane);
		upperRight = new Vector3(1f, 1f, stageCam.nearClipPlane);
		lowerLeft = new Vector3(0f, 0f, stageCam.nearClipPlane);
		lowerRight = new Vector3(1f, 0f, stageCam.nearClipPlane);
		middleLeft = new Vector3(0f, 0.5f, stageCam.nearClipPlane);
		middleRight = new Vector3(1f, 0.5f, stageCam.nearClipPlane);
		middleUpper = new Vector3(0.5f, 1f, stageCam.nearClipPlane);
		middleLower = new Vector3(0.5f, 0f, stageCam.nearClipPlane);
		// Bounds start collapsed onto the camera position, so any clamp before the first bounds
		// update holds the camera still.
		minXandY = transform.position;
		maxXandY = transform.position;
		xSmoothOrigin = xSmooth;
		ySmoothOrigin = ySmooth;
	}
	// Use this for initialization
	void Start() {
		// Reads Camera.main rather than stageCam, so these sizes match this camera only when it is
		// the main camera.
		screenWidth = Camera.main.orthographicSize * 2f * ((float)Screen.width / (float)Screen.height);
		screenHeight = Camera.main.orthographicSize * 2f;
		cameraSizeOrigin = Camera.main.orthographicSize;
		if(!followAnchor) {
			// Falls back to the player's camera anchor when none was assigned.
			followAnchor = Player.cameraFollowAnchor;
		}
	}
	// Update is called once per frame
	void Update() {
		if(zooming) {
			// Moving a fraction of the gap each frame gives an easing curve that never lands
			// exactly, hence the snap below; going from size 5 to 3 at speed 2 and 60 fps first
			// moves by about 0.067.
			stageCam.orthographicSize = Mathf.Lerp(stageCam.orthographicSize, targetCameraSize, Time.deltaTime * zoomSpeed);
			if(Mathf.Abs(stageCam.orthographicSize - targetCameraSize) < 0.01f) {
				zooming = false;
				freezeCamera = freezeAfterZoom;
				stageCam.orthographicSize = targetCameraSize;
			}
			// Recomputed during zooms so the edge raycasts use the current view size.
			screenWidth = Camera.main.orthographicSize * 2f * ((float)Screen.width / (float)Screen.height);
			screenHeight = Camera.main.orthographicSize * 2f;
		}
		if(followAnchor.Equals(Player.cameraFollowAnchor)) {
			if(Player.IsCamAnchorExtended) {
				// The 0.01 gap plus the snap below stop the endless approach of Lerp.
				if(ySmoothMax - ySmooth > 0.01f) {
					ySmooth = Mathf.Lerp(ySmooth, ySmoothMax, Player.CamAnchorSpeedY * Time.deltaTime);
					if(ySmoothMax - ySmooth < 0.01f) {
						ySmooth = ySmoothMax;
					}
				}
			}
			else {
				// This only lowers ySmooth; a value below ySmoothOrigin, such as one set by a
				// multiplier under 1 in ChangeFollowAnchor, is left as it is.
				if(ySmooth - ySmoothOrigin > 0.01f) {
					ySmooth = Mathf.Lerp(ySmooth, ySmoothOrigin, Player.CamAnchorSpeedY * Time.deltaTime);
					if(ySmooth - ySmoothOrigin < 0.01f) {
						ySmooth = ySmoothOrigin;
					}
				}
			}
		}
	}

	void UpdateMinMaxPos() {
		// フレームの四隅のワールド座標を取得する
		Vector3 upLeft = stageCam.ViewportToWorldPoint(upperLeft);
		Vector3 upRight = stageCam.ViewportToWorldPoint(upperRight);
		Vector3 lowLeft = stageCam.ViewportToWorldPoint(lowerLeft);
		Vector3 lowRight = stageCam.ViewportToWorldPoint(lowerRight);
		Vector3 midLeft = stageCam.ViewportToWorldPoint(middleLeft);
		Vector3 midRight = stageCam.ViewportToWorldPoint(middleRight);
		Vector3 midUp = stageCam.ViewportToWorldPoint(middleUpper);
		Vector3 midLow = stageCam.ViewportToWorldPoint(middleLower);

		// 隅からカメラまでのレイで障害物を調べる。
		// 少しオフセットを持たせておく（オフセットを持たせないと隅の場合を検出できない）

		upLeft.x += skinWidth;
		// Each corner moves inward on both axes: upper corners move down, left corners move right.
		// The mid-edge points are not inset.
		upLeft.y -= skinWidth;
		upRight.x -= skinWidth;
		upRight.y -= skinWidth;
		lowLeft.x += skinWidth;
		lowLeft.y += skinWidth;
		lowRight.x -= skinWidth;
		lowRight.y += skinWidth;



		// Short outward rays look for outlines just past the left edge. Hits tagged "outliney"
		// (case-insensitive) are dropped for x, so those outlines only limit vertical movement; an
		// empty RaycastHit2D tests false.
		RaycastHit2D upLeftHitX = Physics2D.Raycast(upLeft, Vector2.left, rayLenght, GameMngr.ScreenOutlineLayer);
		RaycastHit2D lowLeftHitX = Physics2D.Raycast(lowLeft, Vector2.left, rayLenght, GameMngr.ScreenOutlineLayer);
		if(upLeftHitX && upLeftHitX.collider.tag.ToLower() == "outliney") {
			upLeftHitX = new RaycastHit2D();
		}
		if(lowLeftHitX && lowLeftHitX.collider.tag.ToLower() == "outliney") {
			lowLeftHitX = new RaycastHit2D();
		}

		RaycastHit2D upRightHitX = Physics2D.Raycast(upRight, Vector2.right, rayLenght, GameMngr.ScreenOutlineLayer);
		RaycastHit2D lowRightHitX = Physics2D.Raycast(lowRight, Vector2.right, rayLenght, GameMngr.ScreenOutlineLayer);
		if(upRightHitX && upRightHitX.collider.tag.ToLower() == "outliney") {
			upRightHitX = new RaycastHit2D();
		}
		if(lowRightHitX && lowRightHitX.collider.tag.ToLower() == "outliney") {
			lowRightHitX = new RaycastHit2D();
		}

		// Vertical corner rays are not filtered by tag.
		RaycastHit2D lowLeftHitY = Physics2D.Raycast(lowLeft, Vector2.down, rayLenght, GameMngr.ScreenOutlineLayer);
		RaycastHit2D lowRightHitY = Physics2D.Raycast(lowRight, Vector2.down, rayLenght, GameMngr.ScreenOutlineLayer);
		RaycastHit2D upLeftHitY = Physics2D.Raycast(upLeft, Vector2.up, rayLenght, GameMngr.ScreenOutlineLayer);
		RaycastHit2D upRightHitY = Physics2D.Raycast(upRight, Vector2.up, rayLenght, GameMngr.ScreenOutlineLayer);

		// These rays cross the whole view inward, so a hit means an outline lies inside the view.
		// Hits tagged "outliney" or within 0.1 of either end are dropped.
		RaycastHit2D midLeftHit = Physics2D.Raycast(midLeft, Vector2.right, screenWidth, GameMngr.ScreenOutlineLayer);
		RaycastHit2D midRightHit = Physics2D.Raycast(midRight, Vector2.left, screenWidth, GameMngr.ScreenOutlineLayer);
		if(midLeftHit) {
			if(midLeftHit.collider.tag.ToLower() == "outliney" ||
				midLeftHit.distance < 0.1f || midLeftHit.distance > screenWidth - 0.1f) {
				midLeftHit = new RaycastHit2D();
			}
		}
		if(midRightHit) {
			if(midRightHit.collider.tag.ToLower() == "outliney" ||
				midRightHit.distance < 0.1f || midRightHit.distance > screenWidth - 0.1f) {
				midRightHit = new RaycastHit2D();
			}
		}

		// The vertical filter is the reverse of the horizontal one: only hits tagged "outliney"
		// are kept, again dropping those within 0.1 of either end.
		RaycastHit2D midUpHitY = Physics2D.Raycast(midUp, Vector2.down, screenHeight, GameMngr.ScreenOutlineLayer);
		RaycastHit2D midLowHitY = Physics2D.Raycast(midLow, Vector2.up, screenHeight, GameMngr.ScreenOutlineLayer);
		if(midUpHitY) {
			if(midUpHitY.collider.tag.ToLower() != "outliney" ||
				midUpHitY.distance < 0.1f || midUpHitY.distance > screenHeight - 0.1f) {
				midUpHitY = new RaycastHit2D();
			}
		}
		if(midLowHitY) {
			if(midLowHitY.collider.tag.ToLower() != "outliney" ||
				midLowHitY.distance < 0.1f || midLowHitY.distance > screenHeight - 0.1f) {
				midLowHitY = new RaycastHit2D();
			}
		}

		// X
		if(midLeftHit || midRightHit) {
			// An outline inside the view pins the camera x, because min and max are set to the
			// same value. The left hit is used only when there is one.
			if(midLeftHit && (!midRightHit || midLeftHit.point.x > followAnchor.position.x)) {
				// Shifting left by (screenWidth − distance) puts the view's right edge on the
				// outline hit from the left edge; with width 18 and a hit 4 in, the camera moves
				// 14 left.
				minXandY.x = transform.position.x - (screenWidth - midLeftHit.distance);
				maxXandY.x = transform.position.x - (screenWidth - midLeftHit.distance);
			}
			else {
				// Mirror case: the view's left edge lands on the outline hit from the right edge.
				minXandY.x = transform.position.x + (screenWidth - midRightHit.distance);
				maxXandY.x = transform.position.x + (screenWidth - midRightHit.distance);
			}


		}
		else {
			// Uses the nearer of the two left-corner hits. The rays start skinWidth inside the
			// edge, so skinWidth is taken back off: a hit at 0.6 with skin 0.1 allows 0.5 of
			// leftward travel. With no hit the camera may move rayLenght.
			RaycastHit2D currLeftHitX = (lowLeftHitX && upLeftHitX) ? lowLeftHitX.distance < upLeftHitX.distance ? lowLeftHitX : upLeftHitX :
				lowLeftHitX ? lowLeftHitX : upLeftHitX;
			minXandY.x = (lowLeftHitX || upLeftHitX) ? transform.position.x - (currLeftHitX.distance - skinWidth) : transform.position.x - rayLenght;

			RaycastHit2D currRightHitX = (lowRightHitX && upRightHitX) ? lowRightHitX.distance < upRightHitX.distance ? lowRightHitX : upRightHitX :
				lowRightHitX ? lowRightHitX : upRightHitX;
			maxXandY.x = (lowRightHitX || upRightHitX) ? transform.position.x + (currRightHitX.distance - skinWidth) : transform.position.x + rayLenght;
		}

		// Y
		if(midUpHitY || midLowHitY) {
			// Same rule vertically: the bottom ray's hit wins if there is no top hit, or if its
			// point is above the anchor, and the view's top edge then lands on it.
			if(midLowHitY && (!midUpHitY || midLowHitY.point.y > followAnchor.position.y)) {
				minXandY.y = transform.position.y - (screenHeight - midLowHitY.distance);
				maxXandY.y = transform.position.y - (screenHeight - midLowHitY.distance);
			}
			else {
				minXandY.y = transform.position.y + (screenHeight - midUpHitY.distance);
				maxXandY.y = transform.position.y + (screenHeight - midUpHitY.distance);
			}
		}
		else {
			// Nearest floor hit, with the same skinWidth correction and rayLenght fallback as for
			// x.
			RaycastHit2D currLowHitY = (lowLeftHitY && lowRightHitY) ? lowLeftHitY.distance < lowRightHitY.distance ? lowLeftHitY : lowRightHitY :
				lowLeftHitY ? lowLeftHitY : lowRightHitY;
			minXandY.y = (lowLeftHitY || lowRightHitY) ? transform.position.y - (currLowHitY.distance - skinWidth) : transform.position.y - rayLenght;

			RaycastHit2D currUpHitY = (upLeftHitY && upRightHitY) ? upLeftHitY.distance < upRightHitY.distance ? upLeftHitY : upRightHitY :
				upLeftHitY ? upLeftHitY : upRightHitY;
			maxXandY.y = (upLeftHitY || upRightHitY) ? transform.position.y + (currUpHitY.distance - skinWidth) : transform.position.y + rayLenght;
		}
	}

	/// <summary>
	/// Runs after every Update, so zoom size, ySmooth and the anchor's movement for this frame are
	/// already applied.
	/// </summary>
	void LateUpdate() {

		if(!freezeCamera) {
			UpdateMinMaxPos();

			// Tracking is skipped while the anchor sits exactly at the world origin or while
			// ShakeCamera has turned traceOn off.
			if(followAnchor.position != Vector3.zero && traceOn) {
				TrackAnchor(true, true);
			}

			// 別のキャラクターのアンカーに寄せる
			if(fixedAnchor) {
				// Freezes once within about 0.0045 units of the fixed anchor in x and y, then
				// snaps exactly onto it.
				freezeCamera = ((Vector2)transform.position - (Vector2)followAnchor.position).sqrMagnitude < 0.00002f;
				if(freezeCamera) {
					transform.position = new Vector3(followAnchor.position.x, followAnchor.position.y, transform.position.z);
				}
			}
			AfterCameraFollow();
		}
	}

	/// <summary>
	/// 現在とトレース位置のx座標がmarginで設定した以上離れていたらTrue
	/// x座標のmarginが0の場合は、trueにはならない。
	/// </summary>
	/// <returns><c>true</c>, if x margin was checked, <c>false</c> otherwise.</returns>
	bool CheckXMargin() {
		return Mathf.Abs(transform.position.x - followAnchor.position.x) > xMargin;
	}

	/// <summary>
	/// 現在とトレース位置のy座標がmarginで設定した以上離れていたらTrue
	/// </summary>
	/// <returns><c>true</c>, if y margin was checked, <c>false</c> otherwise.</returns>
	bool CheckYMargin() {
		return Mathf.Abs(transform.position.y - followAnchor.position.y) > yMargin;
	}

	/// <summary>
	/// LateUpdate always passes true for both axes.
	/// </summary>
	void TrackAnchor(bool x, bool y) {
		// By default the target x and y coordinates of the camera are it's current x and y coordinates.
		float targetX = transform.position.x;
		float targetY = transform.position.y;

		// If the player has moved beyond the x margin...
		if(x) {
			bool checkX = xMargin == 0 ? true : CheckXMargin();
			if(checkX) {
				// ... the target x coordinate should be a Lerp between the camera's current x position and the player's current x position.
				targetX = Mathf.Lerp(transform.position.x, followAnchor.position.x, xSmooth * Time.deltaTime);
			}
		}

		// If the player has moved beyond the y margin...
		if(y) {
			bool checkY = yMargin == 0 ? true : CheckYMargin();

			// Besides the margin check, y follows every frame in any of these player states or
			// whenever the anchor is not the player's.
			if(checkY || Player.IsOnLogPath || Player.IsOnMovingObject || Player.OnSlope ||
				Player.SlidingWall || Player.MoveState == PlayerMoveState.climb || !followAnchor.Equals(Player.cameraFollowAnchor)) {
				// ... the target y coordinate should be a Lerp between the camera's current y position and the player's current y position.
				targetY = Mathf.Lerp(transform.position.y, followAnchor.position.y, ySmooth * Time.deltaTime);
			}
		}

		// Fixed anchors skip clamping so the camera can reach an anchor outside the raycast
		// bounds, which the freeze check in LateUpdate depends on.
		if(!fixedAnchor) {
			// The target x and y coordinates should not be larger than the maximum or smaller than the minimum.
			targetX = Mathf.Clamp(targetX, minXandY.x, maxXandY.x);
			targetY = Mathf.Clamp(targetY, minXandY.y, maxXandY.y);
		}

		// Set the camera's position to the target position with the same z component.
		transform.position = new Vector3(targetX, targetY, transform.position.z);

	}

	/// <summary>
	/// Multipliers scale the Awake values rather than the current ones: 0.5 with xSmoothOrigin 2
	/// gives 1. The call also unfreezes the camera.
	/// </summary>
	public void ChangeFollowAnchor(Transform anchor, bool _fixedAnchor = false, float _xSmoothMtplr = 1f, float _ySmoothMtplr = 1f) {
		followAnchor = anchor;
		fixedAnchor = _fixedAnchor;
		freezeCamera = false;
		xSmooth = xSmoothOrigin * _xSmoothMtplr;
		ySmooth = ySmoothOrigin * _ySmoothMtplr;
	}


	/// <summary>
	/// Only sets the zoom state; Update does the interpolation and applies the freeze setting when
	/// the zoom ends.
	/// </summary>
	public void ZoomInOut(float size, bool _freezeAfterZoom = false, float speed = 2f) {
		zooming = true;
		freezeAfterZoom = _freezeAfterZoom;
		zoomSpeed = speed;
		targetCameraSize = size;
	}

	public void RevertCameraSize(float speed = 2f, bool _freezeAfterZoom = false) {
		// Does nothing when already at the original size, so zooming stays false.
		if(!Mathf.Approximately(stageCam.orthographicSize, cameraSizeOrigin)) {
			zooming = true;
			freezeAfterZoom = _freezeAfterZoom;
			zoomSpeed = speed;
			targetCameraSize = cameraSizeOrigin;
		}
	}

	/// <summary>
	/// The camera is placed first so UpdateMinMaxPos raycasts from the new view; the clamp then
	/// pulls it back within those bounds.
	/// </summary>
	public void MoveTo(Vector3 pos) {
		float targetX = pos.x;
		float targetY = pos.y;
		transform.position = new Vector3(targetX, targetY, transform.position.z);
		UpdateMinMaxPos();
		targetX = Mathf.Clamp(targetX, minXandY.x, maxXandY.x);
		targetY = Mathf.Clamp(targetY, minXandY.y, maxXandY.y);
		SoundMngr.ChangeStageBgm();
		transform.position = new Vector3(targetX, targetY, transform.position.z);
	}

	/// <summary>
	/// Coroutine that jitters the camera up to magnitude on each axis around its start position and
	/// then restores it. Tracking is paused through traceOn, but bounds are still recomputed.
	/// </summary>
	public IEnumerator ShakeCamera(float duration, float magnitude) {
		traceOn = false;
		Vector3 originalPos = transform.position;
		float elapsed = 0f;

		while(elapsed < duration) {

			float x = Random.Range(-1f, 1f) * magnitude;
			float y = Random.Range(-1f, 1f) * magnitude;

			transform.position = new Vector3(originalPos.x + x, originalPos.y + y, originalPos.z);

			elapsed += Time.deltaTime;
			// Each loop waits on the "player" sync and then one more frame, while elapsed grows by
			// a single deltaTime.
			yield return StageMngr._sync("player");
			yield return null;
		}
		transform.position = originalPos;
		traceOn = true;
	}

	public void SetControllPadButtons(bool active) {
		// Iterating a Transform visits only direct children.
		foreach(Transform child in transform) {
			if(child.HasComponent<ControllPad>()) {
				child.GetComponent<SpriteRenderer>().enabled = active;
			}
		}
	}
}
