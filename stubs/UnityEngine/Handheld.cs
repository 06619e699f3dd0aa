// Stand-in for the Unity engine: Handheld device calls (vibration, full-screen video) that do nothing.
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    public class Handheld
    {
        public static void Vibrate() { }

        /// <summary>Plays nothing and returns at once, as if the movie had been shown to its end.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) => true;
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode,
            FullScreenMovieScalingMode scalingMode) => true;
    }
}
