using System;
using UnityEngine;
using Core.Utils;
using Core.Debugging;
using Core.Events;
using Kanga.Market;
using Ads;

namespace Core.Ads
{
    /// <summary>
    /// Runs the banner and interstitial slots: a cross-promotion ad (through the delegates that
    /// CrossPromotionBanner and CrossPromotionInterstitialPopup register) when it can show, an ad
    /// network ad otherwise. Also holds the banner switch, the ad consent and the ads availability.
    /// </summary>
    public class AdsManager : MonoSingleton<AdsManager>, IBannerAdsProvider, IInterstitialAdsProvider
    {
        public enum VideoResult { Finished, Skipped, Failed, FailedNoInternet }

        private bool m_bannerAdsEnabled = true;
        private bool m_adsAvailable = false;
        private bool m_crossPromotionInterstitialActive = false;

        private Action<Action, Action> m_crossPromotionBannerShow;
        private Func<bool> m_crossPromotionBannerCanShow;
        private Action m_crossPromotionBannerDestroy;

        private Action<Action, string> m_crossPromotionInterstitialShow;
        private Func<bool> m_crossPromotionInterstitialCanShow;
        private Action m_otherInterstitialShown;
        private Func<bool> m_crossPromotionInterstitialCoolingDown;

        #region Overrides
        protected override void Init()
        {
            m_adsAvailable = AdNetwork.IsAdAvailable();
        }

        // Raises AdEvents.AdsAvailability whenever the ad network starts or stops having ads.
        private void Update()
        {
            bool available = AdNetwork.IsAdAvailable();
            if (available != m_adsAvailable)
            {
                m_adsAvailable = available;
                AdEvents.SendAdsAvailability(available);
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Banner
        /// <summary>
        /// Switching banners off takes down the banner on screen.
        /// </summary>
        public void EnableBannerAds(bool enable)
        {
            m_bannerAdsEnabled = enable;
            if (!enable)
            {
                DestroyBanner();
            }
        }

        public bool AreBannerAdsEnabled()
        {
            return m_bannerAdsEnabled;
        }

        public IBannerAdsProvider GetBannerAdsProvider()
        {
            return this;
        }

        public void SetCrossPromotionBannerDelegates(Action<Action, Action> show, Func<bool> canShow, Action destroy)
        {
            m_crossPromotionBannerShow = show;
            m_crossPromotionBannerCanShow = canShow;
            m_crossPromotionBannerDestroy = destroy;
        }

        /// <summary>
        /// The cross-promotion banner when it can show (it plays one ad and removes itself; when it
        /// fails a network banner takes its place), otherwise a network banner.
        /// </summary>
        void IBannerAdsProvider.LoadBanner()
        {
            if (!m_bannerAdsEnabled || !GetAdsEnabled())
            {
                return;
            }

            DestroyBanner();
            if (m_crossPromotionBannerCanShow != null && m_crossPromotionBannerCanShow())
            {
                m_crossPromotionBannerShow(() => { }, () => AdNetwork.LoadBanner());
            }
            else
            {
                AdNetwork.LoadBanner();
            }
        }

        void IBannerAdsProvider.DestroyBanner()
        {
            DestroyBanner();
        }

        private void DestroyBanner()
        {
            if (m_crossPromotionBannerDestroy != null)
            {
                m_crossPromotionBannerDestroy();
            }
            AdNetwork.DestroyBanner();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Interstitial and rewarded video
        public IInterstitialAdsProvider GetInterstitialAdsProvider()
        {
            return this;
        }

        /// <summary>
        /// Registers the cross-promotion interstitial: show(onFinish, location), canShow,
        /// otherInterstitialShown (told after a network interstitial) and isCoolingDown.
        /// </summary>
        public void SetCrossPromotionInterstitialDelegates(Action<Action, string> show, Func<bool> canShow, Action otherInterstitialShown, Func<bool> isCoolingDown)
        {
            m_crossPromotionInterstitialShow = show;
            m_crossPromotionInterstitialCanShow = canShow;
            m_otherInterstitialShown = otherInterstitialShown;
            m_crossPromotionInterstitialCoolingDown = isCoolingDown;
        }

        /// <summary>
        /// True from the moment the cross-promotion interstitial is shown until its onFinish.
        /// </summary>
        public bool IsCrossPromotionInterstitialActive()
        {
            return m_crossPromotionInterstitialActive;
        }

        /// <summary>
        /// The cross-promotion interstitial when it can show and is not cooling down, otherwise a
        /// network interstitial.
        /// </summary>
        void IInterstitialAdsProvider.ShowInterstitial(string location)
        {
            // canShow is asked first: it picks the location whose cooldown is then checked.
            if (m_crossPromotionInterstitialCanShow != null && m_crossPromotionInterstitialCanShow() && !m_crossPromotionInterstitialCoolingDown())
            {
                m_crossPromotionInterstitialActive = true;
                m_crossPromotionInterstitialShow(() => m_crossPromotionInterstitialActive = false, location);
                return;
            }

            if (!GetAdsEnabled())
            {
                return;
            }

            AdEvents.SendAdStartedShow();
            AdNetwork.ShowInterstitial(location, (bool shown) =>
            {
                AdEvents.SendAdShown(location);
                if (shown && m_otherInterstitialShown != null)
                {
                    m_otherInterstitialShown();
                }
            });
        }

        void IInterstitialAdsProvider.ShowRewardedVideo(string location)
        {
            ShowUserRequestedAd(null, location);
        }

        /// <summary>
        /// Plays a network rewarded video; the network plays it to its end or fails, so Skipped is
        /// never reported here.
        /// </summary>
        public void ShowUserRequestedAd(Action<VideoResult> callback, string location)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                ReportVideoResult(location, VideoResult.FailedNoInternet, callback);
                return;
            }

            AdEvents.SendAdStartedShow();
            AdNetwork.ShowRewardedVideo(location, (bool finished) =>
            {
                AdEvents.SendAdShown(location);
                ReportVideoResult(location, finished ? VideoResult.Finished : VideoResult.Failed, callback);
            });
        }

        private static void ReportVideoResult(string location, VideoResult result, Action<VideoResult> callback)
        {
            Debugger.Log("AdsManager: rewarded video at " + location + ": " + result, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            if (callback != null)
            {
                callback(result);
            }
        }

        public bool CanShowUserRequestedAd(string location)
        {
            return AdNetwork.IsAdAvailable();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Settings
        /// <summary>
        /// Handed to the ad network, which serves personalised ads only with consent.
        /// </summary>
        public void SetConsent(bool consent)
        {
            AdNetwork.SetConsent(consent);
        }

        /// <summary>
        /// Ads are on unless the player bought the no-ads product.
        /// </summary>
        public bool GetAdsEnabled()
        {
            return !MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();
        }

        /// <summary>
        /// The game settings have no free ad time, so no player has any.
        /// </summary>
        public bool DoesUserHaveFreeAdTime()
        {
            return false;
        }
        #endregion
    }
}
