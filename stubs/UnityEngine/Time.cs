// Stand-in for the Unity engine: Time (frame time advanced by Engine in steps of captureDeltaTime).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_FixedTime;
        internal static bool s_InFixed;
        static float s_DeltaTime;
        static int s_FrameCount;

        /// <summary>Seconds since the start (Time.fixedTime inside FixedUpdate and the physics step).</summary>
        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        /// <summary>The frame's delta (fixedDeltaTime inside FixedUpdate and the physics step).</summary>
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static int frameCount => s_FrameCount;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>The length of every frame the Engine runs (default 1/60 s).</summary>
        public static float captureDeltaTime { get; set; } = 1f / 60f;

        internal static void BeginFrame()
        {
            s_FrameCount++;
            s_DeltaTime = captureDeltaTime;
            s_Time += captureDeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_FixedTime = 0;
            s_InFixed = false;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
            captureDeltaTime = 1f / 60f;
        }
    }
}
