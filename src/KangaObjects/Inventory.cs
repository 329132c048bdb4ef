using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// An inventory: the clientIDs of the items it holds. The player owns the items of every
    /// inventory the server answers with (the player's own and the ones every player has).
    /// </summary>
    [System.Serializable]
    public class Inventory : ServerObjectDocument
    {
        public string[] items;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string[]>("items", () => this.items, false);
        }
        #endregion
    }
}
