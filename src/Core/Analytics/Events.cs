/*
 * Each constant is the event name for one step of the GDPR consent flow. Dispatcher.SendEvent
 * prints a name unchanged, so changing a value changes the event name in the output, and two equal
 * values could not be told apart there.
 */
namespace Core.Analytics
{
    /// <summary>
    /// Names of the analytics events that several places send.
    /// </summary>
    public static class Events
    {
        public const string GDPR_INTERRUPTING_POPUP = "gdpr_interrupting_popup";
        public const string GDPR_CONSENT_GENERIC = "gdpr_consent_generic";
        public const string GDPR_CONSENT_GENERIC_CHANGED = "gdpr_consent_generic_changed";
        public const string GDPR_AWESOME = "gdpr_awesome";
        public const string GDPR_LEARN_MORE = "gdpr_learn_more";
        public const string GDPR_COMPLETE = "gdpr_complete";
        public const string GDPR_CONSENT_SETTINGS = "gdpr_consent_settings";
        public const string GDPR_CONSENT_SETTINGS_CHANGED = "gdpr_consent_settings_changed";
    }
}
