// Stand-in for the Unity engine: GameObject (components, activation, tag/layer, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool register)
        {
            m_Name = name ?? "";
            m_Transform = (Transform)Engine.CreateComponent(this, typeof(Transform));
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// This stub stores any string as the tag and turns null into "Untagged", unlike Unity,
        /// which throws when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf || t.m_GameObject.m_Destroyed) return false;
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (!before && after) Engine.Activate(this);
            else if (before && !after) Engine.Deactivate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Tree(includeInactive))
                foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree(includeInactive).SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (var c in t.m_GameObject.m_Components) if (!c.m_Destroyed && c is T r) return r;
            }
            return default;
        }

        /// <summary>This object and its descendants, depth first (active ones only unless includeInactive).</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (m_Destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            var stack = new Stack<Transform>();
            stack.Push(m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.m_GameObject.m_Destroyed || (!includeInactive && !t.m_GameObject.m_ActiveSelf)) continue;
                yield return t.m_GameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        // ---- messages ----
        /// <summary>Calls the method of that name (0 or 1 parameter, any visibility) on every MonoBehaviour, enabled or not,
        /// if this object is active in the hierarchy.</summary>
        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Engine.Send(mb, methodName, value);
        }

        // ---- finding ----
        /// <summary>The first active GameObject with that name ("a/b" finds child b of root a).</summary>
        public static GameObject Find(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (var g in Engine.Objects)
                    if (g.m_Name == parts[0] && g.m_Transform.m_Parent == null && g.activeInHierarchy)
                    {
                        var t = g.m_Transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (var g in Engine.Objects) if (g.m_Name == name && g.activeInHierarchy) return g;
            return null;
        }
    }
}
