using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// One consent the server holds for the player: its id (a GDPR form version, the device
    /// consent or "privacyPolicy_" + version), its status ("consented", "refused" or
    /// "admin_revoked") and the device time of the answer in milliseconds.
    /// </summary>
    [System.Serializable]
    public class GDPRConsent : ServerObjectBase
    {
        public string consentID;
        public string status;
        public long deviceTime;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<string>("consentID", () => this.consentID, false);
            AddMapping<string>("status", () => this.status, false);
            AddMapping<long>("deviceTime", () => this.deviceTime, false);
        }
        #endregion
    }
}
