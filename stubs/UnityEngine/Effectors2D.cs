// Stand-in for the Unity engine: 2D effectors (Effector2D, PlatformEffector2D one-way platforms).
namespace UnityEngine
{
    public abstract class Effector2D : Behaviour
    {
    }

    /// <summary>With useOneWay, the platform's collider (usedByEffector) blocks only what comes down onto its top;
    /// the arcs and side options are kept as settings.</summary>
    public class PlatformEffector2D : Effector2D
    {
        public bool useOneWay { get; set; } = true;
        public float surfaceArc { get; set; } = 180f;
    }
}
