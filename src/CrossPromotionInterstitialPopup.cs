/*
 * A full-screen cross-promotion interstitial popup, with the static hooks AdsManager uses to
 * decide when to show it. ConfigureCrossPromotionAds stores the interstitial and boot locations
 * and registers the show, can-show, other-shown and cooldown functions.
 * CanShowCrossPromotionInterstitial and TryShowBootPromotionInterstitial set s_currentLocation,
 * which ShowCrossPromotionInterstitial then uses to open the popup and to record the time for the
 * cooldown. Each popup is given Init before Start. Start turns off music, SFX and banners and
 * plays one ad, and Close restores them and runs the closed callback.
 */
using System;
using System.Collections.Generic;

using Core.Analytics;
using static Core.Analytics.Dispatcher;
using Core.Ads;
using Core.Audio;
using Core.Utils;

using KangaObjects;

using Kanga;
using Kanga.Market;



public class CrossPromotionInterstitialPopup : PopupBase
{
    private CrossPromotion m_crossPromotion;
    private System.Action m_closedInterstitialCallback;

    public const string PREFAB_NAME = "Prefabs/PopUps/CrossPromoInterstitial";
    private const string AUDIO_SFX_CONFIRM = "AUDIO_SFX_CONFIRM";

    /// <summary>
    /// Set on the first boot attempt, whether or not anything shows, and never cleared here, so
    /// boot is tried once per run.
    /// </summary>
    private static bool s_bootCrossPromoInterstitialRequested = false;

    private string m_analyticsLocation;

    private static string s_interstitialLocation;
    private static string s_bootLocation;
    /// <summary>
    /// Set by the can-show checks and read by ShowCrossPromotionInterstitial, so a check must come
    /// before each show.
    /// </summary>
    private static string s_currentLocation;

    /// <summary>
    /// Set by Init when the manager refuses the location; Start then closes at once.
    /// </summary>
    bool m_settingsNotFoundError;

    private bool m_prevStateOfBannerAds;
    private bool m_prevStateOfSFX;
    private bool m_prevStateOfMusic;

    #region Overrides
    protected override void Start()
    {
        base.Start();
        // The previous states are saved before anything is turned off or the popup closes, so
        // Close restores the user's own settings.
        m_prevStateOfBannerAds = MonoSingleton<AdsManager>.Instance.AreBannerAdsEnabled();
        m_prevStateOfSFX = MonoSingleton<AudioManager>.Instance.SFXEnabled;
        m_prevStateOfMusic = MonoSingleton<AudioManager>.Instance.MusicEnabled;
        if (m_settingsNotFoundError || !m_crossPromotion.HasVideosToShow())
        {
            Close();
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.SetMusicEnable(false, false);
            MonoSingleton<AudioManager>.Instance.SetSFXEnable(false, false);
            MonoSingleton<AdsManager>.Instance.EnableBannerAds(false);

            // Close is the error callback, so a failed ad or no ad closes the popup; one play and
            // no cycle.
            m_crossPromotion.PlayAd(null, Close, false);

            SendEllavioInterstitialEvent("ellavio_intersitial_displayed");
        }
    }


    /// <summary>
    /// Called right after ShowPopup, before Start, and returns itself for chaining.
    /// </summary>
    public CrossPromotionInterstitialPopup Init(System.Action closedCallback, string location, string analyticsLocation)
    {
        m_closedInterstitialCallback = closedCallback;

        m_analyticsLocation = analyticsLocation;

        m_crossPromotion = GetComponent<CrossPromotion>();

        if (Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(location))
        {
            m_crossPromotion.Initialize(location);
        }
        else
        {
            m_settingsNotFoundError = true;
        }

        return this;
    }


    public void PressedAdd()
    {
        GetComponent<CrossPromotion>().PressedAdd();
        Close();

        // The event is sent after Close, with the ad name still read from the CrossPromotion
        // component.
        SendEllavioInterstitialEvent("ellavio_intersitial_clicked");
    }


    private void SendEllavioInterstitialEvent(string eventName)
    {
        string adName = m_crossPromotion.GetCurrentAdAnalyticName();
        List<Param> eventParams = new List<Param>();
        eventParams.Add(new Param("name", adName));
        eventParams.Add(new Param("location", m_analyticsLocation));
        Dispatcher.SendEvent(eventName, eventParams.ToArray());
    }


    protected override void Close()
    {
        // Runs even on the early close from Start, which puts back the states Start read.
        MonoSingleton<AdsManager>.Instance.EnableBannerAds(m_prevStateOfBannerAds);
        MonoSingleton<AudioManager>.Instance.SetMusicEnable(m_prevStateOfMusic, false);
        MonoSingleton<AudioManager>.Instance.SetSFXEnable(m_prevStateOfSFX, false);

        // The closed callback runs after the base close.
        base.Close();
        if (m_closedInterstitialCallback != null)
            m_closedInterstitialCallback();
    }


    public void PressedX()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AUDIO_SFX_CONFIRM);
        Close();

        SendEllavioInterstitialEvent("ellavio_intersitial_closed");
    }
    #endregion
    //--------------------------------------------------------------------------------------------//


    #region static functions
    /// <summary>
    /// recommended to be called from an init function on game start
    /// </summary>
    public static void ConfigureCrossPromotionAds(string interstitialLocation, string bootLocation)
    {
        s_bootLocation = bootLocation;
        s_interstitialLocation = interstitialLocation;
        // The two locations must be set before AdsManager calls any of these functions.
        MonoSingleton<AdsManager>.Instance.SetCrossPromotionInterstitialDelegates(ShowCrossPromotionInterstitial, CanShowCrossPromotionInterstitial, OtherInterstitialShown, IsCrossPromotionCoolingDown);
    }
    //--------------------------------------------------------------------------------------------//


    public static bool TryShowBootPromotionInterstitial(System.Action onFinish = null)
    {
        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

        bool internetAvailable = UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;

        bool userPurchasedNoAds = Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() ||
                                  Core.Utils.MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime();

        bool noAdsGivesBootAds = gameSettings.crossPromotionSettings.noAdsGivesBootAds;

        // noAdsGivesBootAds lets boot ads reach users who have no-ads or free ad time.
        if (s_bootCrossPromoInterstitialRequested ||
            !internetAvailable ||
            (userPurchasedNoAds && !noAdsGivesBootAds))
        {
            return false;
        }

        Kanga.CrossPromotionLocation location = Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_bootLocation);

        // Only the boots-between rule is checked; CanShow is not.
        bool canShow = location != null && location.CanShow_BootsBetween();

        // Set before the result is known, so a refused boot is not tried again.
        s_bootCrossPromoInterstitialRequested = true;

        if (canShow)
        {
            s_currentLocation = s_bootLocation;
            ShowCrossPromotionInterstitial(onFinish, "boot");
            return true;
        }

        return false;
    }
    //--------------------------------------------------------------------------------------------//


    public static void OtherInterstitialShown()
    {
        // Other interstitials count toward this location's between-ads threshold.
        Kanga.CrossPromotionLocation location = Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);

        if (location != null)
        {
            location.IncreaseAdsBetweenCounter();
        }
    }
    //--------------------------------------------------------------------------------------------//


    public static bool IsCrossPromotionCoolingDown()
    {
        Kanga.CrossPromotionLocation location = Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);

        // A location without settings has no cooldown.
        long cpCooldownMS = location != null ? location.GetIntParam("coolDown") : 0;
        long lastShownTimestampSec = Core.Utils.SaveDataManager.GetLong(BucketCrossPromotion.INTERSTITIAL_SHOWN_TIMESTAMP, 0);

        // The cooldown is in milliseconds and the timestamp in seconds. The division truncates, so
        // 1500 ms becomes 1 s. With coolDown 60000, a show at 1000 s and now 1030 s, 30 < 60 means
        // it is still cooling down.
        long cpCooldownSec = cpCooldownMS / 1000;
        long timeElapsedSinceInterstitialSec = Core.Utils.Date.GetEpochTimeSeconds() - lastShownTimestampSec;

        return timeElapsedSinceInterstitialSec < cpCooldownSec;
    }

    public static bool CanShowCrossPromotionInterstitial()
    {
        bool internetAvailable = UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;

        bool userPurchasedNoAds = Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() ||
                                  Core.Utils.MonoSingleton<AdsManager>.Instance.DoesUserHaveFreeAdTime();

        // Unlike the banner check, this also requires ads to be enabled in AdsManager.
        if (!internetAvailable ||
            !Core.Utils.MonoSingleton<AdsManager>.Instance.GetAdsEnabled() ||
            userPurchasedNoAds)
        {
            return false;
        }

        Kanga.CrossPromotionLocation location = Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(s_interstitialLocation);

        bool canShow = location != null && location.CanShow() && location.CanShow_AdsBetween();

        if (canShow)
        {
            s_currentLocation = s_interstitialLocation;
        }

        return canShow;
    }
    //--------------------------------------------------------------------------------------------//


    public static void ShowCrossPromotionInterstitial(System.Action onFinish, string analyticsLocation)
    {
        ShowPopup<CrossPromotionInterstitialPopup>(PREFAB_NAME).Init(onFinish, s_currentLocation, analyticsLocation);
        // Records the show time in epoch seconds, which IsCrossPromotionCoolingDown reads.
        Core.Utils.SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITIAL_SHOWN_TIMESTAMP, Core.Utils.Date.GetEpochTimeSeconds());
    }


    /// <summary>
    /// Writes the same timestamp, letting callers mark a show themselves.
    /// </summary>
    public static void Set_LastShown()
    {
        Core.Utils.SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITIAL_SHOWN_TIMESTAMP, Core.Utils.Date.GetEpochTimeSeconds());
    }
    //--------------------------------------------------------------------------------------------//
    #endregion
}
