using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A postcard the server offers: its asset bundle (relative to the postcard host), where it may
    /// show (a PostcardManager.Location name) and the period it is valid in.
    /// </summary>
    [System.Serializable]
    public class PostcardData : ServerObjectDocument
    {
        public string unityAssetBundleURL;
        public string location;
        public long periodStart;
        public long periodEnd;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("unityAssetBundleURL", () => this.unityAssetBundleURL, false);
            AddMapping<string>("location", () => this.location, false);
            AddMapping<long>("periodStart", () => this.periodStart, false);
            AddMapping<long>("periodEnd", () => this.periodEnd, false);
        }
        #endregion
    }
}
