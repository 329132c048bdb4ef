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

        private DeviceSettings m_settings;

        /// <summary>
        /// Read on first use and kept.
        /// </summary>
        public DeviceSettings Settings
        {
            get
            {
                if (m_settings == null)
                {
                    m_settings = ReadLocale(Environment.GetEnvironmentVariable(LOCALE_VARIABLE));
                }
                return m_settings;
            }
        }

        private static DeviceSettings ReadLocale(string locale)
        {
            if (string.IsNullOrEmpty(locale))
            {
                return new DeviceSettings(DEFAULT_LANGUAGE, null);
            }

            // Drops the encoding and modifier: "de_DE.UTF-8@euro" -> "de_DE".
            string name = locale.Split('.', '@')[0];
            if (name.Length == 0 || name == "C" || name == "POSIX")
            {
                return new DeviceSettings(DEFAULT_LANGUAGE, null);
            }

            string[] parts = name.Split('_', '-');
            string language = parts[0].ToLowerInvariant();
            string region = parts.Length > 1 && parts[1].Length > 0 ? parts[1].ToUpperInvariant() : null;
            return new DeviceSettings(language.Length > 0 ? language : DEFAULT_LANGUAGE, region);
        }
    }
}
