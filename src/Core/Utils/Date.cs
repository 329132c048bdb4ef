using System;

namespace Core.Utils
{
    /// <summary>
    /// The current time as Unix epoch values (UTC).
    /// </summary>
    public static class Date
    {
        public static long GetEpochTimeMills()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static long GetEpochTimeSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
