using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A customisation category of inventory items (InventoryItem.categoryID), e.g. "hats".
    /// </summary>
    [System.Serializable]
    public class InventoryCategory : ServerObjectDocument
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
