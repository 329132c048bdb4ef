using System;

namespace Core.Utils
{
    /// <summary>
    /// Reads the device locale once, from the LANG environment variable: "de_DE.UTF-8" gives
    /// language "de" and region "DE"; unset, "C" or "POSIX" give "en" and no region.
    /// </summary>
    public class DeviceSettingsManager : MonoSingleton<DeviceSettingsManager>
    {
        private const string LOCALE_VARIABLE = "LANG";
        private const string DEFAULT_LANGUAGE = "en";

        public DeviceSettings Settings { get; private set; }

        protected override void Init()
        {
            Settings = ReadLocale(Environment.GetEnvironmentVariable(LOCALE_VARIABLE));
        }

        private static DeviceSettings ReadLocale(string locale)
        {
            // Drops the encoding and modifier: "de_DE.UTF-8@euro" -> "de_DE".
            string name = (locale ?? string.Empty).Split('.', '@')[0];
            if (name.Length == 0 || name == "C" || name == "POSIX")
            {
                return new DeviceSettings(DEFAULT_LANGUAGE, null);
            }

            string[] parts = name.Split('_', '-');
            return new DeviceSettings(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].ToUpperInvariant() : null);
        }
    }
}
