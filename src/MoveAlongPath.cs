/*
 * Moves an object along a chain of WayPoint components collected from a path Transform hierarchy.
 * A subclass calls SetWaypoints to gather and number the points, then Move to sort them and start
 * the MoveWayPoints coroutine. The coroutine picks each target and sets newVelocity and
 * smoothMove; FixedUpdate applies that velocity to the rigidbody and clears smoothMove once the
 * target is reached or overshot, which lets the coroutine continue. Paths with an end point stop
 * there, and those without loop, either circularly or back and forth. FixedUpdate also holds
 * motion while StageMngr.FreezingOthers is set and carries a player standing on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class MoveAlongPath : MonoBehaviourExtend {
	public float speed = 2.0f;
	[HideInInspector] public float gravity = -15;
	bool moving;
	public bool Moving { get { return moving; } }
	bool moveStarted;
	public bool fallAtEndpoint;
	bool loopMove;
	public bool flipByDirection;
	public bool hideWaypoints;
	public bool circularLoop;

	bool pauseMove;
	public bool PauseMove { get { return pauseMove; } set { pauseMove = value; } }

	protected List<WayPoint> wayPoints;

	bool tryStop;
	bool endPointAction;
	protected bool playerOnTop;

	int pointIdx;				// 다음에 이동할 웨이포인터의 인덱스
	int pointIdxloop;
	int prePointIdx;

	float remainDistance;		//다음 위치까지 남은 거리
	float arriveTime;			//다음 위치에 도착한 시간

	int endPointIdx;
	IEnumerator c_moveWayPoints;
	RigidbodyType2D preBodyType;
	RigidbodyConstraints2D preConst;
	Rigidbody2D moving_rb2d;
	protected SpriteRenderer sprd;
	bool smoothMove;
	protected Vector2 newVelocity;
	Vector2 newPosition;

	public Vector2 Velocity
	{
		get { return newVelocity; }
	}

	public Vector2 Rb2dVelocity
	{
		get { return moving_rb2d.velocity; }
	}

	protected virtual void Awake()
	{
		sprd = GetComponent<SpriteRenderer>();

		// Creating the enumerator here gives StopMoving something to stop even if Move was never
		// called.
		c_moveWayPoints = MoveWayPoints();
		wayPoints = new List<WayPoint>();
	}

	public void StopMoving()
	{
		StartCoroutine(StopMove());
	}

	/// <summary>
	/// tryStop is raised first so FixedUpdate and the coroutine loop stop acting at once; the flags
	/// are reset a frame later.
	/// </summary>
	IEnumerator StopMove()
    {
		tryStop = true;
		SetBackRigidBody();
		StopCoroutine(c_moveWayPoints);
		yield return null;
		moving = false;
		smoothMove = false;
		pointIdx = 0;
	}

	void SetBackRigidBody()
	{
		if (moving_rb2d)
		{
			moving_rb2d.bodyType = preBodyType;
			moving_rb2d.velocity = Vector2.zero;
			moving_rb2d.constraints = preConst;
		}
	}

	/// <summary>
	/// The body's type and constraints are saved before it is made kinematic so SetBackRigidBody
	/// can restore them on stop or at the end point.
	/// </summary>
	protected void Move<T>(Rigidbody2D _rb2d) where T : Component
	{
		if (wayPoints.Count > 0)
		{
			moving_rb2d = _rb2d;
			moving_rb2d.velocity = Vector2.zero;
			preBodyType = moving_rb2d.bodyType;
			moving_rb2d.bodyType = RigidbodyType2D.Kinematic;
			preConst = moving_rb2d.constraints;
			moving_rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;

			wayPoints.Sort();

			// With no point marked endPoint the index is -1, which makes the path loop.
			endPointIdx = wayPoints.FindIndex(w => w.endPoint);
			loopMove = endPointIdx == -1;
			tryStop = false;

			// A fresh enumerator is stored before starting so StopMove stops the instance that is
			// actually running.
			c_moveWayPoints = MoveWayPoints();
			StartCoroutine(c_moveWayPoints);
		}
	}

	protected void Move<T>() where T : Component
	{
		if (wayPoints.Count > 0)
		{
			wayPoints.Sort();
			endPointIdx = wayPoints.FindIndex(w => w.endPoint);
			loopMove = endPointIdx == -1;
			tryStop = false;

			c_moveWayPoints = MoveWayPoints();
			StartCoroutine(c_moveWayPoints);
		}
	}

	void FixedUpdate()
	{
		
		if (moving_rb2d && !tryStop)
		{
			//일시정지 기능 추가
			if (StageMngr.FreezingOthers)
            {
				// The velocity is stored once on entering the freeze and restored once on leaving
				// it, with rotation frozen again.
				if (!freezed)
				{
					freezed = true;
					if (moving_rb2d)
					{
						storedVelocity = moving_rb2d.velocity;
						moving_rb2d.velocity = Vector2.zero;
					}
				}
				return;
            }
			else
            {
				if (freezed)
				{
					if (moving_rb2d)
					{
						moving_rb2d.constraints = RigidbodyConstraints2D.FreezeRotation;
						moving_rb2d.velocity = storedVelocity;
					}
					freezed = false;
				}
			}

			storedVelocity = moving_rb2d.velocity;
			if (moving)
			{
				if (smoothMove)
				{
					moving_rb2d.velocity = newVelocity;
					Vector3 curPosition = moving_rb2d ? (Vector3)moving_rb2d.position : transform.position;
					// remainDistance is a squared distance, so the 0.02 threshold means within
					// about 0.14 units of the target.
					remainDistance = (curPosition - (Vector3)newPosition).sqrMagnitude;
					smoothMove = !(CheckPassingPoint(curPosition) || remainDistance < 0.02f);
				}
			}

			//마지막 움직임이 끝나는 시점
			else if (!moving && moveStarted && pointIdx == endPointIdx && !endPointAction)
			{
				SetBackRigidBody();
				if (fallAtEndpoint)
				{
					moving_rb2d.velocity = Vector2.zero;
					moving_rb2d.bodyType = RigidbodyType2D.Dynamic;
					moving_rb2d.gravityScale *= 0.6f;
				}
				endPointAction = true;
			}
		}
		if (moving)
			if (playerOnTop)
				AddPlayerVelocity();
	}
    
	/// <summary>
	/// Index 0 after sorting is the start point, where SetWaypoints already placed the object, so
	/// it is skipped; a path of only a start point ends here.
	/// </summary>
	protected IEnumerator MoveWayPoints()
	{
		// 초기화 
		pointIdx = 0;
		prePointIdx = 0;

		//시작점 웨이포인트를 기준점으로 잡기 때문에 인덱스 0이 시작점 웨이포인터가 됨
		if (wayPoints[pointIdx].startPoint)
		{
			pointIdx++;
			pointIdxloop++;
			if (wayPoints.Count - 1 < pointIdx)
			{
				yield break;
			}
		}

		moveStarted = true;
		WaitWhile waitSmoothMove = new WaitWhile(() => smoothMove);
		// The lambda reads pointIdx when it is polled, so it always uses the stay time of the
		// point just reached.
		WaitUntil waitStayTime = new WaitUntil(() => Time.time - arriveTime >= wayPoints[pointIdx].stayTime);

		while (wayPoints.Count > 0 && !tryStop)
		{
			moving = true;
			Vector3 heading = wayPoints[pointIdx].Position - transform.position;
			float distance = heading.magnitude;
			Vector3 direction = heading / distance;

			// The sprite is flipped while heading right and unflipped while heading left or
			// straight up or down.
			sprd.flipX = flipByDirection && direction.x > Mathf.Epsilon;

			newPosition = wayPoints[pointIdx].Position;
			arriveTime = 0;
			Vector3 curPosition = moving_rb2d ? (Vector3)moving_rb2d.position : transform.position;
			newVelocity = ((Vector3)newPosition - curPosition).normalized * speed;

			smoothMove = true;
			yield return waitSmoothMove;

			arriveTime = Time.time;
			if (wayPoints[pointIdx].stayTime > 0)
			{
				yield return waitStayTime;
			}

			if (tryStop)
				break;

			if (pointIdx == endPointIdx && !loopMove)
			{
				moving = false;
				break;
			}

			prePointIdx = pointIdx;
			if (loopMove)
			{
				if (circularLoop)
				{
					pointIdx++;
					if (pointIdx > wayPoints.Count - 1)
					{
						pointIdx = 0;
					}
				}
				else
				{
					// Back-and-forth loop: pointIdxloop runs from 1 to 2×(count−1) and PingPong
					// folds it into an index; with 4 points the visited indices are 1, 2, 3, 2, 1,
					// 0, 1 and so on, and the sprite flips on turning at either end.
					if (pointIdxloop == (wayPoints.Count - 1) * 2)
					{
						pointIdxloop = 1;
						if (flipByDirection)
						{
							sprd.flipX = !sprd.flipX;
						}
					}
					else
					{
						if (pointIdxloop == (wayPoints.Count - 1) && flipByDirection)
						{
							sprd.flipX = !sprd.flipX;
						}
						pointIdxloop = Mathf.FloorToInt(Mathf.Clamp(pointIdxloop + 1, 0, (wayPoints.Count - 1) * 2));
					}
					pointIdx = Mathf.FloorToInt(Mathf.PingPong(pointIdxloop, wayPoints.Count - 1));
				}
			}
			else
			{
				pointIdx++;
			}
		}
	}

	//오브젝트가 현재의 위치 웨이포인트를 지나치는지 체크
	bool CheckPassingPoint(Vector3 curPosition)
	{
		bool mightBePassedPoint = false;
		if (prePointIdx != pointIdx)
		{
			mightBePassedPoint = ((Vector2)wayPoints[prePointIdx].Position - newPosition).sqrMagnitude < (wayPoints[prePointIdx].Position - curPosition).sqrMagnitude;
		}
		return mightBePassedPoint;
	}

	/// <summary>
	/// An idle player takes the platform's velocity outright; a walking or running player gets a
	/// push of half the platform's x speed when facing the same way, else a fifth, e.g. 2 × 0.5 ×
	/// 0.02 × speed 2 = 0.04 per step.
	/// </summary>
	void AddPlayerVelocity()
	{
		if (Player.MoveState == PlayerMoveState.idle)
        {
			Player.Velocity = newVelocity;
		}

		if (moving_rb2d && (Player.MoveState == PlayerMoveState.walk || Player.MoveState == PlayerMoveState.run))
		{
			if (Player.CanAddWalkForce)
			{
				float xVelocity = Player.FacingDir == Mathf.Sign(newVelocity.normalized.x) ?
					newVelocity.x * 0.5f : newVelocity.x * 0.2f;

				Player.Velocity += new Vector2(xVelocity, 0) * Time.fixedDeltaTime * speed;
			}
			Player.SetVelocityY = newVelocity.y;
		}
	}

	/// <summary>
	/// Direct children get their sibling index as seq, and grandchildren get parent index plus a
	/// tenth of their own, e.g. child 2, grandchild 3 gives 2.3; start points get 0.
	/// </summary>
	protected void SetWaypoints(Transform pathLineGroup)
	{
		if (pathLineGroup)
		{
			//웨이포인트의 위치는 z=0 설정해줄것(2D 설정 특성상)
			if (pathLineGroup.childCount > 0)
			{
				foreach (Transform child in pathLineGroup)
				{
					// Only direct children have their sprites cleared.
					if (hideWaypoints && child.HasComponent<SpriteRenderer>())
					{
						child.GetComponent<SpriteRenderer>().sprite = null;
					}

					if (child.gameObject.activeSelf && child.HasComponent<WayPoint>())
					{
						WayPoint wayPoint = child.GetComponent<WayPoint>();
						if (wayPoint.startPoint)
						{
							wayPoint.seq = 0;
						}
						else
						{
							wayPoint.seq = child.GetSiblingIndex();
						}
						wayPoints.Add(wayPoint);
					}
					else if (child.childCount > 0 && child.HasComponentInChildren<WayPoint>())
					{
						foreach (Transform childOfChild in child)
						{
							if (childOfChild.gameObject.activeSelf && childOfChild.HasComponent<WayPoint>())
							{
								WayPoint childOfChildwayPoint = childOfChild.GetComponent<WayPoint>();
								if (childOfChildwayPoint.startPoint)
								{
									childOfChildwayPoint.seq = 0;
								}
								else
								{
									float ceilSeq = childOfChild.GetSiblingIndex() * 0.1f;
									childOfChildwayPoint.seq = child.GetSiblingIndex() + ceilSeq;
								}
								wayPoints.Add(childOfChildwayPoint);
							}
						}
					}
				}
			}
			else if (pathLineGroup.HasComponent<WayPoint>())
			{
				WayPoint wayPoint = pathLineGroup.GetComponent<WayPoint>();
				wayPoint.seq = 0;
				wayPoints.Add(wayPoint);
			}
			else if (pathLineGroup.HasComponentInChildren<WayPoint>())
			{
				foreach (Transform child in pathLineGroup)
				{
					if (child.gameObject.activeSelf && child.HasComponent<WayPoint>())
					{
						WayPoint childwayPoint = child.GetComponent<WayPoint>();
						if (childwayPoint.startPoint)
						{
							childwayPoint.seq = 0;
						}
						else
						{
							float ceilSeq = child.GetSiblingIndex() * 0.1f;
							childwayPoint.seq = child.GetSiblingIndex() + ceilSeq;
						}
						wayPoints.Add(childwayPoint);
					}
				}
			}

			// If the first point collected is a start point, the object snaps onto it and
			// newPosition matches.
			if (wayPoints.Count > 0 && wayPoints[0].startPoint)
			{
				transform.position = wayPoints[0].Position;
				newPosition = transform.position;
			}
		}
	}


}
