namespace Kanga
{
    /// <summary>
    /// One upgrade level as the server lists it.
    /// </summary>
    [System.Serializable]
    public class KangaUpgrade : ServerObjectDocument
    {
        public string upgradeID;

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("upgradeID", () => this.upgradeID, false);
        }
        #endregion
    }
}
