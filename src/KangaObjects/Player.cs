using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// The player as the server keeps it: device language and country, and the advertising, vendor
    /// and notification ids.
    /// </summary>
    [System.Serializable]
    public class Player : ServerObjectDocument
    {
        public string languageCode;
        public string countryCode;
        public string advertisingID;
        public string vendorID;
        public string notificationToken;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("languageCode", () => this.languageCode, false);
            AddMapping<string>("countryCode", () => this.countryCode, false);
            AddMapping<string>("advertisingID", () => this.advertisingID, false);
            AddMapping<string>("vendorID", () => this.vendorID, false);
            AddMapping<string>("notificationToken", () => this.notificationToken, false);
        }
        #endregion

        /// <summary>
        /// Where the install came from, as the attribution service reports it.
        /// </summary>
        [System.Serializable]
        public class Acquisition : ServerObjectBase
        {
            public string campaign;
        }
    }
}
