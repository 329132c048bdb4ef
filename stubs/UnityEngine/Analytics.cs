// Stand-in for the Unity engine: the Unity Analytics and Performance Reporting switches (plain flags; nothing is sent)
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool enabled { get; set; } = true;

        public static bool deviceStatsEnabled { get; set; } = true;

        public static bool limitUserTracking { get; set; }

        internal static void ResetDefaults()
        {
            enabled = deviceStatsEnabled = PerformanceReporting.enabled = true;
            limitUserTracking = false;
        }
    }

    public static class PerformanceReporting
    {
        public static bool enabled { get; set; } = true;
    }
}
