using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A rarity level of inventory items (InventoryItem.rarityID).
    /// </summary>
    [System.Serializable]
    public class ItemRarity : ServerObjectDocument
    {
        public string rarityID;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("rarityID", () => this.rarityID, false);
        }
        #endregion
    }
}
