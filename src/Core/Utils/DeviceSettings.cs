namespace Core.Utils
{
    /// <summary>
    /// The device's locale: a language code (such as "de") and a region code (such as "DE"),
    /// null when the device does not say.
    /// </summary>
    public class DeviceSettings
    {
        private readonly string m_languageCode;
        private readonly string m_region;

        internal DeviceSettings(string languageCode, string region)
        {
            m_languageCode = languageCode;
            m_region = region;
        }

        public string GetRegion()
        {
            return m_region;
        }

        public string GetLanguageCode()
        {
            return m_languageCode;
        }
    }
}
