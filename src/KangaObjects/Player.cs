using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// The player as the server keeps it: device language and country, the advertising, vendor and
    /// notification ids, and where the install came from.
    /// </summary>
    [System.Serializable]
    public class Player : ServerObjectDocument
    {
        public string languageCode;
        public string countryCode;
        public string advertisingID;
        public string vendorID;
        public string notificationToken;
        public Acquisition acquisition;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("languageCode", () => this.languageCode, false);
            AddMapping<string>("countryCode", () => this.countryCode, false);
            AddMapping<string>("advertisingID", () => this.advertisingID, false);
            AddMapping<string>("vendorID", () => this.vendorID, false);
            AddMapping<string>("notificationToken", () => this.notificationToken, false);
            AddMapping<Acquisition>("acquisition", () => this.acquisition, false);
        }
        #endregion

        /// <summary>
        /// Where the install came from, as the attribution service reports it.
        /// </summary>
        [System.Serializable]
        public class Acquisition : ServerObjectBase
        {
            public string mediaSource;
            public string campaign;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<string>("mediaSource", () => this.mediaSource, false);
                AddMapping<string>("campaign", () => this.campaign, false);
            }
            #endregion
        }
    }
}
