// Stand-in for the Unity engine: Rigidbody2D and its enums (body types, force modes, constraints, detection, interpolation).
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7
    }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1 }

    /// <summary>Moved by Physics2D.Simulate each fixed step: Dynamic bodies integrate gravity, forces and drag and are
    /// pushed out of solid colliders; Kinematic bodies move by velocity; Static bodies stay.</summary>
    public sealed class Rigidbody2D : Component
    {
        RigidbodyType2D m_BodyType;
        /// <summary>
        /// The mass stays 1 in this stub, because nothing here sets it; Unity exposes it through
        /// the mass property.
        /// </summary>
        float m_Mass = 1f;
        const float AngularDrag = 0.05f;   // the engine's default
        [NonSerialized] Vector2 m_Velocity, m_Force;
        [NonSerialized] float m_AngularVelocity, m_Torque;
        [NonSerialized] bool m_Sleeping;
        [NonSerialized] Vector2? m_MovePosition;
        [NonSerialized] float? m_MoveRotation;
        // state of the current step (Physics2D)
        [NonSerialized] internal Vector2 m_StartPos, m_Disp, m_Push, m_PreVel;

        public bool simulated { get; set; } = true;
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value; m_Sleeping = false;
                if (value == RigidbodyType2D.Static) { m_Velocity = Vector2.zero; m_AngularVelocity = 0f; }
            }
        }
        public bool isKinematic
        {
            get => m_BodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        /// <summary>From the first collider's bounds, as the engine works it out when no script sets it.</summary>
        float Inertia
        {
            get
            {
                var c = GetComponentInChildren<Collider2D>();
                Vector3 s = c != null ? c.bounds.size : Vector3.one;
                // This treats the first collider's bounds as a solid box of this mass, floored at
                // 1e-4; Unity works out inertia from the shapes of all the body's colliders.
                return Math.Max(m_Mass * (s.x * s.x + s.y * s.y) / 12f, 1e-4f);
            }
        }

        public Vector2 velocity { get => m_Velocity; set { if (m_BodyType == RigidbodyType2D.Static) return; m_Velocity = value; m_Sleeping = false; } }
        public float angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; m_Sleeping = false; } }

        public Vector2 position
        {
            get => transform.position;
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }
        /// <summary>Degrees about z, read from and written to the transform.</summary>
        public float rotation
        {
            get { var q = transform.rotation; return (float)(2.0 * Math.Atan2(q.z, q.w) * 180.0 / Math.PI); }
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic || !simulated) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass; else m_Force += force;
            m_Sleeping = false;
        }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic || !simulated) return;
            if (mode == ForceMode2D.Impulse) m_AngularVelocity += torque / Inertia * Mathf.Rad2Deg; else m_Torque += torque;
            m_Sleeping = false;
        }
        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 position) { m_MovePosition = position; m_Sleeping = false; }
        public void MoveRotation(float angle) { m_MoveRotation = angle; m_Sleeping = false; }

        public void Sleep() { m_Sleeping = true; m_Velocity = Vector2.zero; m_AngularVelocity = 0f; m_Force = Vector2.zero; m_Torque = 0f; }
        public void WakeUp() => m_Sleeping = false;
        public bool IsSleeping() => m_Sleeping;

        internal bool Dynamic => m_BodyType == RigidbodyType2D.Dynamic;
        internal float InvMass =>
            Dynamic && (constraints & RigidbodyConstraints2D.FreezePosition) != RigidbodyConstraints2D.FreezePosition ? 1f / m_Mass : 0f;

        internal Vector2 Mask(Vector2 v)
        {
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            return v;
        }

        /// <summary>Velocity for contacts: its own when Dynamic, the motion of this step when Kinematic, zero when Static.</summary>
        internal Vector2 ContactVelocity => Dynamic ? m_Velocity : m_BodyType == RigidbodyType2D.Kinematic ? m_PreVel : Vector2.zero;

        internal void SetContactVelocity(Vector2 v) { if (Dynamic) m_Velocity = Mask(v); }

        internal void AddPush(Vector2 d) { m_Push += Mask(d); m_Sleeping = false; }

        /// <summary>One step of motion (before contacts are solved).</summary>
        internal void Integrate(float dt, Vector2 gravity)
        {
            Vector2 start = position;
            m_StartPos = start; m_Push = Vector2.zero;
            Vector2 force = m_Force; float torque = m_Torque;
            m_Force = Vector2.zero; m_Torque = 0f;
            bool moved = false;
            if (m_MovePosition.HasValue)
            {
                position = m_MovePosition.Value; m_MovePosition = null; moved = true;
            }
            switch (m_BodyType)
            {
                case RigidbodyType2D.Dynamic:
                    if (m_Sleeping) break;
                    m_Velocity += (gravity * gravityScale + force / m_Mass) * dt;
                    m_Velocity *= 1f / (1f + drag * dt);
                    m_AngularVelocity += torque / Inertia * Mathf.Rad2Deg * dt;
                    m_AngularVelocity *= 1f / (1f + AngularDrag * dt);
                    m_Velocity = Mask(m_Velocity);
                    if (freezeRotation) m_AngularVelocity = 0f;
                    if (!moved) position = start + m_Velocity * dt;
                    break;
                case RigidbodyType2D.Kinematic:
                    if (!moved) position = start + m_Velocity * dt;
                    break;
            }
            if (m_MoveRotation.HasValue) { rotation = m_MoveRotation.Value; m_MoveRotation = null; }
            else if (m_BodyType != RigidbodyType2D.Static && !m_Sleeping && m_AngularVelocity != 0f && !freezeRotation)
                rotation += m_AngularVelocity * dt;
            m_PreVel = m_BodyType == RigidbodyType2D.Kinematic && moved ? (position - start) / dt
                     : m_BodyType == RigidbodyType2D.Static ? Vector2.zero : m_Velocity;
        }
    }
}
