using UnityEngine;

/// <summary>
/// Slides the stage player down a wall while it is in the air and pressing against it: the slide
/// is slowed by the player's wallSlideDrag, and the wall's normal is kept for the wall jump.
/// </summary>
public class PlayerWallSlide : MonoBehaviourExtend {
    void Update() {
        if (StageMngr.FreezingPlayer)
            return;
        Bounds body = Player.BodyCollider.bounds;
        RaycastHit2D wall = Player.Horizontal == 0 ? new RaycastHit2D() :
            Physics2D.Raycast(body.center, Vector2.right * Player.Horizontal, body.extents.x + skinWidth * 2f, GameMngr.GroundLayer);
        bool sliding = wall && !Player.Grounded && !Player.OnGroundlike && Player.Velocity.y <= 0f && Player.MoveState != PlayerMoveState.climb;
        if (sliding)
            Player.WallHitNomal = wall.normal;
        if (sliding != Player.SlidingWall) {
            Player.SlidingWall = sliding;
            Player.Rb2dLinearDrag = sliding ? Player.wallSlideDrag : Player.LinearDragStart;
        }
    }
}
