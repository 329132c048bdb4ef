using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A group of inventory items (InventoryItem.groupID), fetched beside the items.
    /// </summary>
    [System.Serializable]
    public class InventoryGroup : ServerObjectDocument
    {
    }
}
