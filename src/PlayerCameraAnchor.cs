using UnityEngine;

/// <summary>
/// The point the stage camera follows: it stays offset ahead of the player, and while the player
/// falls fast the offset is extended downward so the camera looks below.
/// </summary>
public class PlayerCameraAnchor : MonoBehaviourExtend {
    public Vector3 offset = new Vector3(1.5f, 1f, 0f);
    // How fast the camera's y smoothing eases toward its extended and normal values.
    public float speedY = 2f;
    public float extendFallSpeed = 12f;
    public float extendedOffsetY = -2.5f;

    bool extended;

    public bool IsOffestExtended { get { return extended; } }

    void LateUpdate() {
        if (!Player)
            return;
        extended = Player.Velocity.y < -extendFallSpeed;
        Vector3 target = Player.transform.position + new Vector3(offset.x, extended ? extendedOffsetY : offset.y, 0f);
        transform.position = new Vector3(target.x, target.y, transform.position.z);
    }

    public void Flip() {
        offset.x = -offset.x;
    }
}
