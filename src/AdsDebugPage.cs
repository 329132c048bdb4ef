/*
 * Adds a debug page of four buttons that drive the ads manager singleton: loading or destroying a
 * banner, and showing an interstitial or a rewarded video tagged "Debug". The base page turns the
 * configs listed here into buttons when the page is configured.
 */
using Core.Ads;
using Core.Utils;
using Kanga;

/// <summary>
/// Ads debug page.
/// </summary>
public class AdsDebugPage : EllavioDebugPage
{
    /// <summary>
    /// Adds the debug button config to a list, this is called when the page is built.
    /// </summary>
    protected override void AddFunctionButtonsToList()
    {
        m_debugButtons.Add(new EllavioDebugMenu.DebugButtonConfig("LoadBanner", LoadBanner, UnityEngine.Color.red, UnityEngine.Color.black));
        m_debugButtons.Add(new EllavioDebugMenu.DebugButtonConfig("DestroyBanner", DestroyBanner, UnityEngine.Color.green, UnityEngine.Color.black));
        m_debugButtons.Add(new EllavioDebugMenu.DebugButtonConfig("ShowInterstitial", ShowInterstitial, UnityEngine.Color.blue, UnityEngine.Color.black));
        m_debugButtons.Add(new EllavioDebugMenu.DebugButtonConfig("ShowReward", ShowReward, UnityEngine.Color.yellow, UnityEngine.Color.black));
    }

    /// <summary>
    /// This page adds no text strings.
    /// </summary>
    protected override void AddTextStringsToList()
    {

    }

    /// <summary>
    /// Turns banner ads on in the manager before the banner provider loads, the reverse of the
    /// order DestroyBanner uses.
    /// </summary>
    public void LoadBanner () {
        MonoSingleton<AdsManager>.Instance.EnableBannerAds(true);
        MonoSingleton<AdsManager>.Instance.GetBannerAdsProvider().LoadBanner();
    }

    public void DestroyBanner () {
        MonoSingleton<AdsManager>.Instance.GetBannerAdsProvider().DestroyBanner();
        MonoSingleton<AdsManager>.Instance.EnableBannerAds(false);
    }

    public void ShowInterstitial () {
        MonoSingleton<AdsManager>.Instance.GetInterstitialAdsProvider().ShowInterstitial("Debug");
    }

    public void ShowReward () {
        // The rewarded video is shown through the same interstitial provider that ShowInterstitial
        // uses.
        MonoSingleton<AdsManager>.Instance.GetInterstitialAdsProvider().ShowRewardedVideo("Debug");
    }
}
