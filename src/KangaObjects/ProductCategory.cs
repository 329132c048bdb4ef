using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A category of products, fetched beside the products.
    /// </summary>
    [System.Serializable]
    public class ProductCategory : ServerObjectDocument
    {
    }
}
