using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A group of inventory items (InventoryItem.groupID), e.g. items kept off the customisation
    /// screen.
    /// </summary>
    [System.Serializable]
    public class InventoryGroup : ServerObjectDocument
    {
        public string groupID;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("groupID", () => this.groupID, false);
        }
        #endregion
    }
}
