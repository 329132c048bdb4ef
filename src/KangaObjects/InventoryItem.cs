using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// An item the player can own and equip; clientID names it in the game, categoryID is the
    /// customisation category it belongs to (e.g. "hats") and groupID a group that screens may
    /// leave out (e.g. "hidden").
    /// </summary>
    [System.Serializable]
    public class InventoryItem : ServerObjectDocument
    {
        public string clientID;
        public string groupID;
        public string categoryID;
        /// <summary>
        /// The item a category starts with; every player owns it.
        /// </summary>
        public bool isDefault;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("clientID", () => this.clientID, false);
            AddMapping<string>("groupID", () => this.groupID, false);
            AddMapping<string>("categoryID", () => this.categoryID, false);
            AddMapping<bool>("isDefault", () => this.isDefault, false);
        }
        #endregion
    }
}
