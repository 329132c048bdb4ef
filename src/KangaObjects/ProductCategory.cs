using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A category of products (Product.categoryID), fetched beside the products.
    /// </summary>
    [System.Serializable]
    public class ProductCategory : ServerObjectDocument
    {
        public string categoryID;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("categoryID", () => this.categoryID, false);
        }
        #endregion
    }
}
