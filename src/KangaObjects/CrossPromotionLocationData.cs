using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// A cross-promotion location as the server stores it: its name, its ads in play order, whether
    /// their sound is off, how many other ads (adsBetween) and boots (bootsBetween) pass between two
    /// shows, and named int parameters such as "coolDown" (ms).
    /// </summary>
    [System.Serializable]
    public class CrossPromotionLocationData : ServerObjectDocument
    {
        public string location;
        public CrossPromotionAd[] ads = new CrossPromotionAd[0];
        public bool muted;
        public int adsBetween;
        public int bootsBetween;
        public IntParam[] parameters = new IntParam[0];

        #region Mappings
        protected override void AddMappings()
        {
            base.AddMappings();
            AddMapping<string>("location", () => this.location, false);
            AddMapping<CrossPromotionAd[]>("ads", () => this.ads, false);
            AddMapping<bool>("muted", () => this.muted, false);
            AddMapping<int>("adsBetween", () => this.adsBetween, false);
            AddMapping<int>("bootsBetween", () => this.bootsBetween, false);
            // "params" is a C# keyword, hence the longer field name.
            AddMapping<IntParam[]>("params", () => this.parameters, false);
        }
        #endregion

        [System.Serializable]
        public class IntParam : ServerObjectBase
        {
            public string key;
            public int value;

            #region Mappings
            protected override void AddMappings()
            {
                AddMapping<string>("key", () => this.key, false);
                AddMapping<int>("value", () => this.value, false);
            }
            #endregion
        }
    }
}
