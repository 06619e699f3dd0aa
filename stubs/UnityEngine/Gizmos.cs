// Stand-in for the Unity engine: Gizmos and GUI drawing (state kept, nothing drawn).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
