// Stand-in for the Unity engine: SceneManager, Scene, LoadSceneMode (no scene files: sceneLoaded handlers build scenes).
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene : IEquatable<Scene>
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name => m_Name ?? "";
        public bool Equals(Scene other) => m_Name == other.m_Name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => (m_Name ?? "").GetHashCode();
        public override string ToString() => name;
    }

    /// <summary>
    /// LoadScene is done at the end of the frame: (Single) every root object not marked DontDestroyOnLoad is destroyed at
    /// once, the name becomes the active scene, then sceneLoaded is raised (its handlers build what the scene holds).
    /// </summary>
    public static class SceneManager
    {
        static Scene s_Active = new Scene("");
        static string s_Pending;
        static LoadSceneMode s_PendingMode;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_Pending = sceneName ?? throw new ArgumentNullException(nameof(sceneName));
            s_PendingMode = mode;
        }

        internal static void ProcessPendingLoad()
        {
            if (s_Pending == null) return;
            string name = s_Pending;
            var mode = s_PendingMode;
            s_Pending = null;
            if (mode == LoadSceneMode.Single)
                foreach (var go in Engine.Objects.Where(g => g.m_Transform.m_Parent == null && !g.m_DontDestroyOnLoad).ToList())
                    Engine.DestroyNow(go);
            var scene = new Scene(name);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            var handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(scene, mode); }
                catch (Exception ex) { Engine.LogException("SceneManager.sceneLoaded handler", ex); }
            }
        }

        internal static void Reset()
        {
            s_Active = new Scene("");
            s_Pending = null;
            sceneLoaded = null;
        }
    }
}
