using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A customisation category of inventory items (InventoryItem.categoryID), fetched beside the items.
    /// </summary>
    [System.Serializable]
    public class InventoryCategory : ServerObjectDocument
    {
    }
}
