// Stand-in for the Unity engine: 2D joints (Joint2D, AnchoredJoint2D, SliderJoint2D, JointTranslationLimits2D).
using System;

namespace UnityEngine
{
    public struct JointTranslationLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public abstract class Joint2D : Behaviour
    {
        Rigidbody2D m_ConnectedBody;

        public Rigidbody2D connectedBody { get => m_ConnectedBody; set { m_ConnectedBody = value; AutoConfigure(); } }
        /// <summary>False (default): the colliders of the two joined bodies do not collide.</summary>
        public bool enableCollision { get; set; }

        internal virtual void AutoConfigure() { }
        internal abstract void Apply(float dt);
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        Vector2 m_Anchor, m_ConnectedAnchor;
        bool m_AutoConfigure = true;

        /// <summary>Local to this body.</summary>
        public Vector2 anchor { get => m_Anchor; set { m_Anchor = value; AutoConfigure(); } }
        /// <summary>While true, connectedAnchor is set (when anchor or connectedBody changes) so that both anchors meet
        /// where the bodies are at that moment.</summary>
        public bool autoConfigureConnectedAnchor { get => m_AutoConfigure; set { m_AutoConfigure = value; AutoConfigure(); } }

        internal Vector2 WorldAnchor => transform.TransformPoint(m_Anchor);
        internal Vector2 WorldConnectedAnchor =>
            connectedBody != null ? (Vector2)connectedBody.transform.TransformPoint(m_ConnectedAnchor) : m_ConnectedAnchor;

        internal override void AutoConfigure()
        {
            if (!m_AutoConfigure || transform == null) return;
            Vector2 w = WorldAnchor;
            m_ConnectedAnchor = connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(w) : w;
        }
    }

    /// <summary>Keeps the connected anchor on the line through this anchor along x, within `limits` along it
    /// when useLimits (0..0 holds the connected body fast).</summary>
    public sealed class SliderJoint2D : AnchoredJoint2D
    {
        public bool useLimits { get; set; }
        public JointTranslationLimits2D limits { get; set; }

        internal override void Apply(float dt)
        {
            var a = GetComponent<Rigidbody2D>();
            var b = connectedBody;
            if (a == null || !a.simulated || (b != null && !b.simulated)) return;
            Vector2 u = Vector2.right, rel = WorldConnectedAnchor - WorldAnchor;
            float along = Vector2.Dot(rel, u), target = along;
            int atLimit = 0;   // -1 at min, +1 at max, 2 held fast
            if (useLimits)
            {
                float lo = Math.Min(limits.min, limits.max), hi = Math.Max(limits.min, limits.max);
                if (hi - lo < 1e-4f) { target = lo; atLimit = 2; }
                else if (along <= lo) { target = lo; atLimit = -1; }
                else if (along >= hi) { target = hi; atLimit = 1; }
            }
            Vector2 corr = -(rel - u * along) + u * (target - along);   // move for the connected body
            bool bDyn = b != null && b.Dynamic;
            if (!bDyn && !a.Dynamic) return;
            Rigidbody2D moved = bDyn ? b : a, other = bDyn ? a : b;
            moved.position = moved.position + moved.Mask(bDyn ? corr : -corr);
            Vector2 vo = other != null ? other.ContactVelocity : Vector2.zero;
            float va = Vector2.Dot(moved.velocity - vo, u) * (bDyn ? 1f : -1f);
            if (atLimit == 2 || (atLimit == -1 && va < 0f) || (atLimit == 1 && va > 0f)) va = 0f;
            moved.SetContactVelocity(vo + u * (bDyn ? va : -va));
        }
    }
}
