/*
 * Pans the camera sideways when the player drags across this object's collider. A touch press
 * records its world point. Dragging past scrollXmargin turns off camera tracing and sets a clamped
 * goal x opposite to the drag. Update moves the camera to an eased target each frame, and after
 * release LateUpdate keeps easing until the camera is within 0.1 of the goal.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollController : MonoBehaviourExtend {

	Vector3 startPosition;
	Vector3 newPosition;
	Vector3 targetPosition;
	bool scrolling;
	bool buttonUp;
	bool buttonDown;

	public float speed = 5f;
	public float scrollXmargin = 0.5f;

	public bool IsScrolling
	{
		get { return scrolling; }
	}

	void Update()
	{
		if (scrolling)
			WorldMngr.cameraFollow.MoveTo(targetPosition);
	}

	void LateUpdate()
	{
		if (buttonUp && scrolling)
		{
			if (Mathf.Abs(Camera.main.transform.position.x - newPosition.x) < 0.1f)
			{
				scrolling = false;
				buttonUp = false;
			}
			else
				targetPosition = Vector3.Lerp(Camera.main.transform.position, newPosition, Time.deltaTime * speed);
		}
	}

	void OnMouseDown()
	{
		// Only a touch in its Began phase starts a drag; with no touch the press is ignored.
		if (Input.touchCount > 0) { if (Input.GetTouch(0).phase != TouchPhase.Began) return; }
		else return;

		// Presses over UI are ignored.
		if (!EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId))
		{
			buttonDown = true;
			startPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		}
	}

	void OnMouseDrag()
	{
		if (!buttonDown || EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId)) return;
		SetScrollTargetPos(Input.mousePosition);
	}

	void OnMouseUp()
	{
		if (!EventSystem.current.IsPointerOverGameObject(GameMngr.pointerId))
		{
			buttonUp = true;
			buttonDown = false;
		}
	}

	void SetScrollTargetPos(Vector3 curPosInPixel)
	{
		Vector3 curPos = Camera.main.ScreenToWorldPoint(curPosInPixel);
		// Distance is measured from the press point, not from the previous frame.
		Vector3 distance = curPos - startPosition;

		if (Mathf.Abs(distance.x) > scrollXmargin)
		{
			WorldMngr.cameraFollow.TraceOn = false;
			scrolling = true;
			// Dragging 1.0 to the right puts the goal 1.0 left of the camera, clamped to
			// MinX..MaxX.
			float fixedPosX = Mathf.Clamp(Camera.main.transform.position.x + (distance.x * -1), WorldMngr.cameraFollow.MinX, WorldMngr.cameraFollow.MaxX);
			newPosition = new Vector3(fixedPosX, Camera.main.transform.position.y, Camera.main.transform.position.z);
			targetPosition = Vector3.Lerp(Camera.main.transform.position, newPosition, Time.deltaTime * speed);
		}
	}
}
