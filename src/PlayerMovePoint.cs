using UnityEngine;

/// <summary>
/// A point the title player walks to, at this speed, then waits delayTime there.
/// </summary>
public class PlayerMovePoint : MonoBehaviour {
    public float speed;
    public float delayTime;
}
