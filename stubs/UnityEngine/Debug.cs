// Stand-in for the Unity engine: Debug (logs one line to Console.Error; drawing does nothing).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string kind, object message) => Console.Error.WriteLine(kind + (message ?? "Null"));

        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
