namespace Core.Ads
{
    /// <summary>
    /// Shows and removes the banner ad: a cross-promotion banner or an ad network banner.
    /// </summary>
    public interface IBannerAdsProvider
    {
        void LoadBanner();

        void DestroyBanner();
    }
}
