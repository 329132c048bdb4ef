namespace Kanga
{
    /// <summary>
    /// One cross-promotion ad: image and/or video URLs (neither: an empty slot), the URL its press
    /// opens, how long an image or empty slot stays (timer, ms) and its extra plays (loopCount).
    /// </summary>
    [System.Serializable]
    public class CrossPromotionAd : ServerObjectBase
    {
        public string name;
        public string image;
        public string video;
        public string actionUrl;
        public long timer;
        public int loopCount;

        #region Mappings
        protected override void AddMappings()
        {
            AddMapping<string>("name", () => this.name, false);
            AddMapping<string>("image", () => this.image, false);
            AddMapping<string>("video", () => this.video, false);
            AddMapping<string>("actionUrl", () => this.actionUrl, false);
            AddMapping<long>("timer", () => this.timer, false);
            AddMapping<int>("loopCount", () => this.loopCount, false);
        }
        #endregion
    }
}
