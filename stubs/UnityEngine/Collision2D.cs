// Stand-in for the Unity engine: 2D contact data (Collision2D, ContactPoint2D, RaycastHit2D).
using System;

namespace UnityEngine
{
    /// <summary>Sent with OnCollision*2D: collider is the other side, otherCollider the receiver's.</summary>
    public class Collision2D
    {
        internal ContactPoint2D[] m_Contacts = Array.Empty<ContactPoint2D>();

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        /// <summary>Velocity of the other body minus the receiver's (before the contact was solved).</summary>
        public Vector2 relativeVelocity { get; internal set; }

        /// <summary>Fills up to contacts.Length points and returns how many were written.</summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            if (contacts == null) return 0;
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points from the other collider toward the receiving one ((0,1) when landing on ground).</summary>
        public Vector2 normal { get; internal set; }
        /// <summary>Mass x approach speed along the normal.</summary>
        public float normalImpulse { get; internal set; }
        public float tangentImpulse { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }

        public Transform transform
        {
            get { var rb = collider != null ? collider.attachedRigidbody : null; return rb != null ? rb.transform : collider != null ? collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}
