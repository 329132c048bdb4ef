using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// Every consent the server holds for the player, returned beside the player by GetUsers.
    /// </summary>
    [System.Serializable]
    public class GDPRConsentRecord : ServerObjectDocument
    {
        public GDPRConsent[] consents = new GDPRConsent[0];

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<GDPRConsent[]>("consents", () => this.consents, false);
        }
        #endregion
    }
}
