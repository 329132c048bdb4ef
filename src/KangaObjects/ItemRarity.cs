using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A rarity level of inventory items, fetched beside the items.
    /// </summary>
    [System.Serializable]
    public class ItemRarity : ServerObjectDocument
    {
    }
}
