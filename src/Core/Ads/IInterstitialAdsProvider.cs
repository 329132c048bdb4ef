namespace Core.Ads
{
    /// <summary>
    /// Shows full-screen ads: interstitials (cross-promotion or ad network) and rewarded videos.
    /// </summary>
    public interface IInterstitialAdsProvider
    {
        void ShowInterstitial(string location);

        void ShowRewardedVideo(string location);
    }
}
