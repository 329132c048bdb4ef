/*
 * Shows a cross-promotion banner as a prefab instance that AdsManager drives through static
 * delegates. ConfigureCrossPromotionBannerAds stores the location and registers the show, can-show
 * and destroy functions. ShowCrossPromotionBanner creates the prefab under the screen canvas and
 * keeps it in s_banner, so at most one banner exists at a time. In Start the instance hands the
 * location to its CrossPromotion component and plays a single ad, and on either outcome it relays
 * to the caller's callback and destroys itself.
 */
using Core.Analytics;
using static Core.Analytics.Dispatcher;
using Core.Ads;
using Core.Events;
using Core.Utils;
using Ads;

using Kanga.Market;

using UI;
using System.Collections.Generic;

public class CrossPromotionBanner : BaseBehaviour
{
    public const string PREFAB_NAME = "Prefabs/Widgets/CrossPromotionBanner";

    CrossPromotion m_crossPromotion;

    /// <summary>
    /// Shared by all instances; ConfigureCrossPromotionBannerAds must set it before a banner's
    /// Start runs.
    /// </summary>
    private static string s_bannerLocation;

    private System.Action m_playedCallback;
    private System.Action m_failCallback;

    private static UnityEngine.GameObject s_banner;

    #region Overrides
    protected override void Awake()
    {
        base.Awake();
        // The banner is removed as soon as ads are reported unavailable.
        AdEvents.AdsAvailability += HandleAdsAvailability;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AdEvents.AdsAvailability -= HandleAdsAvailability;
    }
    #endregion
    //--------------------------------------------------------------------------------------------//


    #region Init
    public void Init(System.Action callback, System.Action failCallback)
    {
        m_playedCallback = callback;
        m_failCallback = failCallback;
    }

    protected override void Start()
    {
        base.Start();

        if (Core.Utils.MonoSingleton<Kanga.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(s_bannerLocation))
        {
            m_crossPromotion = GetComponent<CrossPromotion>();

            m_crossPromotion.Initialize(s_bannerLocation);
            // With continuedPlay false the ad plays once, and the played callback then destroys
            // the banner.
            m_crossPromotion.PlayAd(PlayedCallback, FailCallback, false);
        }
        else
        {
            FailCallback();
        }
    }
    //--------------------------------------------------------------------------------------------//


    private void HandleAdsAvailability(bool available)
    {
        if (!available)
        {
            BannerDestroy();
        }
    }
    //--------------------------------------------------------------------------------------------//


    private void PlayedCallback()
    {
        // Neither callback is null-checked, so Init must supply both.
        m_playedCallback();
        Destroy(gameObject);
    }
    //--------------------------------------------------------------------------------------------//

    private void FailCallback()
    {
        m_failCallback();
        Destroy(gameObject);
    }
    #endregion
    //--------------------------------------------------------------------------------------------//


    #region Button Presses
    public void PressedButton()
    {
        m_crossPromotion.PressedAdd();
        string adName = m_crossPromotion.GetCurrentAdAnalyticName();
        List<Param> eventParams = new List<Param>();
        eventParams.Add(new Param("name", adName));
        Dispatcher.SendEvent("ellavio_banner_clicked", eventParams.ToArray());
    }
    #endregion
    //--------------------------------------------------------------------------------------------//


    #region Static Functions
    public static void ConfigureCrossPromotionBannerAds(string bannerLocation)
    {
        s_bannerLocation = bannerLocation;
        Core.Utils.MonoSingleton<AdsManager>.Instance.SetCrossPromotionBannerDelegates(ShowCrossPromotionBanner, CanShowCrossPromotionBanner, BannerDestroy);
    }
    //--------------------------------------------------------------------------------------------//

    public static void BannerDestroy()
    {
        // A banner that destroyed itself compares equal to null under Unity's overloaded equality,
        // so it is skipped here.
        if (s_banner != null)
        {
            UnityEngine.Object.Destroy(s_banner);
            s_banner = null;
        }
    }
    //--------------------------------------------------------------------------------------------//


    public static bool CanShowCrossPromotionBanner()
    {
        bool internetAvailable = UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;

        bool userPurchasedNoAds = Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() ||
                                  Core.Utils.MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime();

        if (!internetAvailable ||
            userPurchasedNoAds)
        {
            return false;
        }

        Kanga.CrossPromotionLocation location = Core.Utils.MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(s_bannerLocation);

        bool canShow = location != null && location.CanShow() && location.CanShow_AdsBetween();
        
        // When a location exists but cannot show, its between-ads counter advances on each refused
        // check.
        if (!canShow && location != null)
        {
            location.IncreaseAdsBetweenCounter();
        }

        return canShow;
    }
    //--------------------------------------------------------------------------------------------//


    public static void ShowCrossPromotionBanner(System.Action callback, System.Action failCallback)
    {
        // Any existing banner is destroyed first, keeping a single instance.
        BannerDestroy();

        UnityEngine.GameObject prefab = UnityEngine.Resources.Load(PREFAB_NAME) as UnityEngine.GameObject;
        s_banner = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab, Core.Utils.MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);
        s_banner.GetComponent<CrossPromotionBanner>().Init(callback, failCallback);
    }
    #endregion
}
