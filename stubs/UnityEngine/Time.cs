// Stand-in for the Unity engine: Time (frame times, scaled and unscaled, and the time scale)
namespace UnityEngine
{
    /// <summary>
    /// The engine's clock; it moves only when the host runs a frame.
    /// </summary>
    public class Time
    {
        private const float FIXED_DELTA_TIME = 0.02f;
        private const float MAX_TIME_SCALE = 100.0f;

        private static float s_deltaTime;
        private static float s_unscaledDeltaTime;
        private static float s_timeScale = 1.0f;
        private static float s_time;

        /// <summary>
        /// Seconds of the last frame, times timeScale.
        /// </summary>
        public static float deltaTime
        {
            get { return s_deltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return FIXED_DELTA_TIME; }
        }

        public static float timeScale
        {
            get { return s_timeScale; }
            set
            {
                if (value < 0 || value > MAX_TIME_SCALE)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_timeScale = value;
            }
        }

        /// <summary>
        /// Scaled seconds since the start (the last Engine.Reset).
        /// </summary>
        public static float time
        {
            get { return s_time; }
        }

        internal static void Advance(float seconds)
        {
            s_unscaledDeltaTime = seconds;
            s_deltaTime = seconds * s_timeScale;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_deltaTime = 0;
            s_unscaledDeltaTime = 0;
            s_timeScale = 1.0f;
            s_time = 0;
        }
    }
}
