using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A special offer: the product it sells (productCode), the product it replaces
    /// (oldProductCode, may be empty) and the texts of its popup.
    /// </summary>
    [System.Serializable]
    public class ProductSpecialOffer : ServerObjectDocument
    {
        public string productCode;
        public string oldProductCode;
        public string title;
        public string subtitle;
        public string body;
        public string previousPricingDescriptor;
        public string currentPricingDescriptor;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("productCode", () => this.productCode, false);
            AddMapping<string>("oldProductCode", () => this.oldProductCode, false);
            AddMapping<string>("title", () => this.title, false);
            AddMapping<string>("subtitle", () => this.subtitle, false);
            AddMapping<string>("body", () => this.body, false);
            AddMapping<string>("previousPricingDescriptor", () => this.previousPricingDescriptor, false);
            AddMapping<string>("currentPricingDescriptor", () => this.currentPricingDescriptor, false);
        }
        #endregion
    }
}
