using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A product of the app store: productCode is its store id, clientID the game's name for it,
    /// with the price as the store shows it.
    /// </summary>
    [System.Serializable]
    public class Product : ServerObjectDocument
    {
        public string productCode;
        public string clientID;
        public string localizedPrice;
        public string currencyCode;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("productCode", () => this.productCode, false);
            AddMapping<string>("clientID", () => this.clientID, false);
            AddMapping<string>("localizedPrice", () => this.localizedPrice, false);
            AddMapping<string>("currencyCode", () => this.currencyCode, false);
        }
        #endregion
    }
}
