// Stand-in for the Unity engine: Time (frame times, scaled and unscaled, and the time scale)
namespace UnityEngine
{
    // The engine's clock; it moves only when the host runs a frame.
    public class Time
    {
        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; } = 0.02f;

        public static float timeScale { get; set; } = 1;

        // Scaled seconds since the last Engine.Reset.
        public static float time { get; private set; }

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = 0;
            timeScale = 1;
        }
    }
}
