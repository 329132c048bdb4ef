namespace Kanga
{
    /// <summary>
    /// One level of an upgrade as the server lists it: which upgrade, the level and what it costs.
    /// </summary>
    [System.Serializable]
    public class KangaUpgrade : ServerObjectDocument
    {
        public string upgradeID;
        public int level;
        public int cost;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("upgradeID", () => this.upgradeID, false);
            AddMapping<int>("level", () => this.level, false);
            AddMapping<int>("cost", () => this.cost, false);
        }
        #endregion
    }
}
