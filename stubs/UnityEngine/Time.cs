// Stand-in for the Unity engine (UnityEngine): Time, advanced only by Engine.RunFrame.
namespace UnityEngine
{
    /// <summary>
    /// The frame clock. Every value moves only when Engine.RunFrame runs a frame (real time too),
    /// so a test decides exactly how much time passes.
    /// </summary>
    public static class Time
    {
        internal const float k_defaultFixedDeltaTime = 0.02f;
        internal const float k_defaultMaximumDeltaTime = 1f / 3f;

        private static float s_timeScale = 1f;

        /// <summary>Scaled seconds since start-up, at the start of this frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Scaled seconds of the current frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Seconds since start-up, ignoring timeScale.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>Seconds of the current frame, ignoring timeScale.</summary>
        public static float unscaledDeltaTime { get; internal set; }

        /// <summary>Seconds since start-up; here the sum of the frame steps, like unscaledTime.</summary>
        public static float realtimeSinceStartup { get; internal set; }

        /// <summary>Number of frames run.</summary>
        public static int frameCount { get; internal set; }

        /// <summary>How fast scaled time passes; 0 pauses it.</summary>
        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        /// <summary>Length of a FixedUpdate step.</summary>
        public static float fixedDeltaTime
        {
            get { return k_defaultFixedDeltaTime; }
        }

        /// <summary>Most scaled time one frame's fixed steps may cover.</summary>
        public static float maximumDeltaTime
        {
            get { return k_defaultMaximumDeltaTime; }
        }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
            s_timeScale = 1f;
        }
    }
}
