// Stand-in for the Unity engine: Application (isPlaying, a settable persistentDataPath).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_PersistentDataPath;

        public static bool isPlaying => true;

        /// <summary>Settable; by default a folder for this process under the temp directory (created on first use).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", Environment.ProcessId.ToString());
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }
    }
}
