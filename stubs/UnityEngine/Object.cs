// Stand-in for the Unity engine: UnityEngine.Object (fake null, Destroy, Instantiate, DontDestroyOnLoad).
using System;

namespace UnityEngine
{
    public class Object
    {
        internal static int s_NextId;
        /// <summary>
        /// Every object here takes the next positive ID in creation order, whereas Unity gives
        /// objects created at runtime negative IDs.
        /// </summary>
        [NonSerialized] internal int m_InstanceId = ++s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";

        /// <summary>A Component shares its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public int GetInstanceID() => m_InstanceId;

        static bool Alive(Object o) => !(o is null) && !o.m_Destroyed;

        static bool Compare(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return !Alive(a);
            if (an) return !Alive(b);
            return a.m_InstanceId == b.m_InstanceId;
        }

        public static bool operator ==(Object a, Object b) => Compare(a, b);
        public static bool operator !=(Object a, Object b) => !Compare(a, b);
        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o is null && other != null) return false;
            return Compare(this, o);
        }

        public override int GetHashCode() => m_InstanceId;
        public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- cloning ----
        static T Check<T>(T original) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return original;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(Check(original), null, true, position, rotation, true);
    }
}
