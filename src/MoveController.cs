/*
 * Moves a 2D body by a requested per-call displacement and stops it short of colliders on
 * collisionMask. Move rebuilds ray origins from the current player collider bounds, clears the
 * collision flags, and resolves x and then y by casting rows of rays along each moving axis. Each
 * hit shortens that axis before the single Translate.
 */
using UnityEngine;

public class MoveController : MonoBehaviourExtend
{
	public LayerMask collisionMask;

	/// <summary>
	/// Rays start this far inside the bounds, so a body already touching a wall still detects it;
	/// the same margin is subtracted from hit distances to keep that gap.
	/// </summary>
	const float skinWidth = .015f;
	public int horizontalRayCount = 4;
	public int verticalRayCount = 4;

	
	float horizontalRaySpacing;
	float verticalRaySpacing;
	
	RaycastOrigins raycastOrigins; 
	public CollisionInfo collisions;

	void Start() 
	{
		CalculateRaySpacing();
	}

	

	public void Move(Vector3 velocity) 
	{
		UpdateRaycastOrigins();
		// Flags are cleared every call, so they describe only this move.
		collisions.Reset();

		if (velocity.x != 0)
		{
			// Horizontal is resolved first because the vertical pass offsets its rays by the final
			// velocity.x.
			HorizontalCollisions(ref velocity);
		}
		if (velocity.y != 0)
		{
			VerticalCollisions(ref velocity);
		}

		transform.Translate(velocity);
	}


	void HorizontalCollisions(ref Vector3 velocity)
	{
		float directionX = Mathf.Sign(velocity.x);
		float rayLenght = Mathf.Abs(velocity.x) + skinWidth;

		for (int i = 0; i < horizontalRayCount; i++)
		{
			// Rays run bottom to top along the leading side, spaced horizontalRaySpacing apart.
			Vector2 rayOrigin = (directionX == -1) ? raycastOrigins.bottomLeft : raycastOrigins.bottomRight;
			rayOrigin += Vector2.up * (horizontalRaySpacing * i);

			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLenght, collisionMask);

			if (hit) 
			{
				// Example: moving 0.5 right, the ray length is 0.515; a hit at 0.2 trims
				// velocity.x to 0.185. Shortening rayLenght to the hit means later rays only count
				// nearer obstacles.
				velocity.x = (hit.distance - skinWidth) * directionX;
				rayLenght = hit.distance;

				collisions.left = directionX == -1;
				collisions.right = directionX == 1;
			}
		}
	}

	void VerticalCollisions(ref Vector3 velocity)
	{
		float directionY = Mathf.Sign(velocity.y);
		float rayLength = Mathf.Abs(velocity.y) + skinWidth;

		for (int i = 0; i < verticalRayCount; i ++) 
		{
			Vector2 rayOrigin = (directionY == -1)?raycastOrigins.bottomLeft : raycastOrigins.topLeft;
			// Shifting by velocity.x casts from where the body will be after the horizontal move.
			rayOrigin += Vector2.right * (verticalRaySpacing * i + velocity.x);

			RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, collisionMask);

			if (hit) 
			{
				velocity.y = (hit.distance - skinWidth) * directionY;
				rayLength = hit.distance;

				collisions.below = directionY == -1;
				collisions.above = directionY == 1;
			}
		}
	}

	void UpdateRaycastOrigins()
	{
		Bounds bounds = (TitlePlayer) ? TitlePlayer.PlayerCollider.bounds : MapPlayer.PlayerCollider.bounds;

		// Shrinks every side by skinWidth, matching the inset the ray lengths allow for.
		bounds.Expand(skinWidth * -2);


		raycastOrigins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
		raycastOrigins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
		raycastOrigins.topLeft = new Vector2(bounds.min.x, bounds.max.y);
		raycastOrigins.topRight = new Vector2(bounds.max.x, bounds.max.y);
	}

	/// <summary>
	/// Runs only from Start, so later changes to the collider size or the ray counts keep the old
	/// spacing.
	/// </summary>
	void CalculateRaySpacing()
	{
		Bounds bounds = (TitlePlayer) ? TitlePlayer.PlayerCollider.bounds : MapPlayer.PlayerCollider.bounds;
		bounds.Expand(skinWidth * -2);

		// At least two rays per side keeps the divisor below at one or more; with height 1.0 and 4
		// rays, spacing is 1/3.
		horizontalRayCount = Mathf.Clamp(horizontalRayCount, 2, int.MaxValue);
		verticalRayCount = Mathf.Clamp(verticalRayCount, 2, int.MaxValue);

		horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
		verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
	}

	public struct CollisionInfo
	{
		public bool above, below;
		public bool left, right;

        public void Reset() 
		{
			above = below = false;
			left = right = false;
		}
	}

	struct RaycastOrigins
	{
		public Vector2 topLeft, topRight;
		public Vector2 bottomLeft, bottomRight;
	}
}
