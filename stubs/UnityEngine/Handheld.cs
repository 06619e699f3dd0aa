// Stand-in for the Unity engine: Handheld device calls (vibration, full-screen video) that do nothing.
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { CancelOnInput = 2 }

    public class Handheld
    {
        public static void Vibrate() { }

        /// <summary>Plays nothing and returns at once, as if the movie had been shown to its end.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) => true;
    }
}
