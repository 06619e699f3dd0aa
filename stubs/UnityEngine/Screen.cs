// Stand-in for the Unity engine: Screen (a settable size, default 1920x1080).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;

        internal static void Reset() { width = 1920; height = 1080; }
    }
}
