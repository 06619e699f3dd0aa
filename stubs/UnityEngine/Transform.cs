// Stand-in for the Unity engine: Transform (hierarchy, local/world position, rotation, scale), RectTransform, Space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        // ---- local values ----
        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        // ---- world values (through the parent chain) ----
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        /// <summary>Product of the local scales up the chain (rotation ignored).</summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : rotation * translation;

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent || m_Destroyed) return;
            if (p != null && (p.m_Destroyed || p.IsChildOf(this)))
            {
                Debug.LogError($"Cannot make '{p.name}' the parent of '{name}'.");
                return;
            }
            bool wasActive = m_GameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = m_GameObject.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(m_GameObject);
            else if (wasActive && !isActive) Engine.Deactivate(m_GameObject);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        /// <summary>A child (or "a/b" descendant) by name, active or not.</summary>
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.m_Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        List<Transform> Siblings() => m_Parent != null ? m_Parent.m_Children : null;

        public int GetSiblingIndex()
        {
            var s = Siblings();
            if (s != null) return s.IndexOf(this);
            int i = 0;
            foreach (var g in Engine.Objects) { if (g == m_GameObject) return i; if (g.m_Transform.m_Parent == null) i++; }
            return 0;
        }

        public void SetSiblingIndex(int index)
        {
            var s = Siblings();
            // A root passes Engine.MoveRoot only whether the index is 0 or less, so other indexes
            // are not kept as given; Unity places a root at the requested index among the scene's
            // roots.
            if (s == null) { Engine.MoveRoot(m_GameObject, index <= 0); return; }
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>Enumerates the direct children by index, as Unity does.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
        }
    }

    /// <summary>A Transform with a size and pivot; rect is sizeDelta around the pivot (anchors kept, not laid out).</summary>
    public sealed class RectTransform : Transform
    {
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f);

        RectTransform() { }

        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        /// <summary>
        /// The size here is sizeDelta alone; in Unity the rect's size is sizeDelta plus the
        /// anchors' spread across the parent, so the two agree only when the anchors coincide.
        /// </summary>
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }
}
