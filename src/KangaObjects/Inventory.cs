using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// An inventory: the clientIDs of the items it holds.
    /// </summary>
    [System.Serializable]
    public class Inventory : ServerObjectDocument
    {
        public string[] items = new string[0];

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string[]>("items", () => this.items, false);
        }
        #endregion
    }
}
