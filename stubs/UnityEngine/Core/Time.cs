// Stand-in for Unity's UnityEngine.Time (engine stand-in): a clock that advances by a fixed step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static float s_UnscaledTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time => s_Time;

        public static float unscaledTime => s_UnscaledTime;

        /// <summary>
        /// This steps with the frame clock and stays still within a frame, while Unity's reads the
        /// real clock on every call.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;

        public static float deltaTime => FrameDriver.FrameStep * s_TimeScale;

        public static float unscaledDeltaTime => FrameDriver.FrameStep;

        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            s_Time += FrameDriver.FrameStep * s_TimeScale;
            s_UnscaledTime += FrameDriver.FrameStep;
        }

        internal static void Reset()
        {
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
