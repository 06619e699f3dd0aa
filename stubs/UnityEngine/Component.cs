// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        // Lifecycle state kept by Engine: Awake done, OnEnable called (and not yet OnDisable), Start done / queued.
        [NonSerialized] internal bool m_Awoken, m_OnEnabled, m_Started, m_StartQueued;

        public Component() { m_GameObject = Engine.s_Constructing; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName, null);

        // Hooks for the engine's own components (other parts of the stand-in): called for every component at the
        // moments a MonoBehaviour would get Awake, OnEnable, OnDisable and OnDestroy. Renderers count as enabled.
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }
        internal virtual bool EngineEnabled => true;
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_IsEnabled = true;

        public virtual bool enabled
        {
            get => m_IsEnabled;
            set { if (m_IsEnabled == value) return; m_IsEnabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => m_IsEnabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
        internal override bool EngineEnabled => m_IsEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>Runs the routine at once to its first yield; resumed by the engine each frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Console.Error.WriteLine($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var co in m_Coroutines.ToArray()) if (co.m_Root == routine) CoroutineRunner.Stop(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) CoroutineRunner.Stop(co);
        }
    }
}
