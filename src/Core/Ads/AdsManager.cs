using System;
using UnityEngine;
using Core.Utils;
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
    public class AdsManager : MonoSingleton<AdsManager>
    {
        public enum VideoResult { Finished, Skipped, Failed, FailedNoInternet }

        private BannerAdsProvider m_bannerProvider;
        private InterstitialAdsProvider m_interstitialProvider;

        private bool m_bannerAdsEnabled = true;
        // A banner asked for or taken down while banners were off is shown when they are back on.
        private bool m_reloadBannerOnEnable = false;
        private bool m_adsAvailable = false;

        private Action<Action, Action> m_crossPromotionBannerShow;
        private Func<bool> m_crossPromotionBannerCanShow;
        private Action m_crossPromotionBannerDestroy;

        private Action<Action, string> m_crossPromotionInterstitialShow;
        private Func<bool> m_crossPromotionInterstitialCanShow;
        private Action m_otherInterstitialShown;
        private Func<bool> m_crossPromotionInterstitialCoolingDown;

        private bool m_crossPromotionInterstitialActive = false;

        #region Overrides
        protected override void Init()
        {
            m_bannerProvider = new BannerAdsProvider(this);
            m_interstitialProvider = new InterstitialAdsProvider(this);
            m_adsAvailable = AdNetwork.IsAdAvailable();
        }

        private void Update()
        {
            CheckAdsAvailability();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Banner
        /// <summary>
        /// Switching banners off takes down the banner on screen; switching them back on shows it
        /// again.
        /// </summary>
        public void EnableBannerAds(bool enable)
        {
            if (enable == m_bannerAdsEnabled)
            {
                return;
            }

            m_bannerAdsEnabled = enable;

            if (!enable)
            {
                bool bannerShown = m_bannerProvider.IsBannerShown();
                m_bannerProvider.DestroyBanner();
                m_reloadBannerOnEnable = bannerShown;
            }
            else if (m_reloadBannerOnEnable)
            {
                m_reloadBannerOnEnable = false;
                m_bannerProvider.LoadBanner();
            }
        }

        public bool AreBannerAdsEnabled()
        {
            return m_bannerAdsEnabled;
        }

        public IBannerAdsProvider GetBannerAdsProvider()
        {
            return m_bannerProvider;
        }

        public void SetCrossPromotionBannerDelegates(Action<Action, Action> show, Func<bool> canShow, Action destroy)
        {
            m_crossPromotionBannerShow = show;
            m_crossPromotionBannerCanShow = canShow;
            m_crossPromotionBannerDestroy = destroy;
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Interstitial and rewarded video
        public IInterstitialAdsProvider GetInterstitialAdsProvider()
        {
            return m_interstitialProvider;
        }

        /// <summary>
        /// (sic) Registers the cross-promotion interstitial: show(onFinish, location), canShow,
        /// otherInterstitialShown (told after a network interstitial) and isCoolingDown.
        /// </summary>
        public void SetCrossPromotionInterstialDelegates(Action<Action, string> show, Func<bool> canShow, Action otherInterstitialShown, Func<bool> isCoolingDown)
        {
            m_crossPromotionInterstitialShow = show;
            m_crossPromotionInterstitialCanShow = canShow;
            m_otherInterstitialShown = otherInterstitialShown;
            m_crossPromotionInterstitialCoolingDown = isCoolingDown;
        }

        /// <summary>
        /// True from the moment the cross-promotion interstitial is shown until it reports it has
        /// finished.
        /// </summary>
        public bool IsCrossPromotionInterstitialActive()
        {
            return m_crossPromotionInterstitialActive;
        }

        public void ShowUserRequestedAd(Action<VideoResult> callback, string location)
        {
            PlayRewardedVideo(location, callback);
        }

        public bool CanShowUserRequestedAd(string location)
        {
            return AdNetwork.IsAdAvailable();
        }

        /// <summary>
        /// Plays a network rewarded video and reports how it went. The network plays a video to
        /// its end or fails, so Skipped is never reported here.
        /// </summary>
        private void PlayRewardedVideo(string location, Action<VideoResult> callback)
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

        private void ReportVideoResult(string location, VideoResult result, Action<VideoResult> callback)
        {
            Debug.Log("AdsManager: rewarded video at " + location + ": " + result);

            if (callback != null)
            {
                callback(result);
            }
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
        /// Free ad time (a period in which a player sees no ads) has no rule in the game settings,
        /// so no player has any.
        /// </summary>
        public bool DoesUserHaveFreeAdTime()
        {
            return false;
        }

        /// <summary>
        /// Raises AdEvents.AdsAvailability whenever the ad network starts or stops having ads.
        /// </summary>
        private void CheckAdsAvailability()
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


        #region Providers
        /// <summary>
        /// One banner at a time: the cross-promotion banner when banners are on and it can show,
        /// otherwise (or when it fails) a network banner.
        /// </summary>
        private class BannerAdsProvider : IBannerAdsProvider
        {
            private AdsManager m_manager;
            private bool m_crossPromotionBannerShown = false;
            // Raised by every load and destroy, so callbacks of a banner that was removed or
            // replaced are ignored.
            private int m_bannerRequest = 0;

            public BannerAdsProvider(AdsManager manager)
            {
                m_manager = manager;
            }

            public bool IsBannerShown()
            {
                return m_crossPromotionBannerShown || AdNetwork.IsBannerShown();
            }

            public void LoadBanner()
            {
                if (!m_manager.m_bannerAdsEnabled)
                {
                    m_manager.m_reloadBannerOnEnable = true;
                    return;
                }

                if (!m_manager.GetAdsEnabled())
                {
                    return;
                }

                DestroyBanner();
                int request = m_bannerRequest;

                if (m_manager.m_crossPromotionBannerShow != null &&
                    m_manager.m_crossPromotionBannerCanShow != null &&
                    m_manager.m_crossPromotionBannerCanShow())
                {
                    m_crossPromotionBannerShown = true;
                    m_manager.m_crossPromotionBannerShow(() => CrossPromotionBannerEnded(request, false),
                                                         () => CrossPromotionBannerEnded(request, true));
                }
                else
                {
                    LoadNetworkBanner();
                }
            }

            public void DestroyBanner()
            {
                ++m_bannerRequest;
                m_manager.m_reloadBannerOnEnable = false;

                m_crossPromotionBannerShown = false;
                if (m_manager.m_crossPromotionBannerDestroy != null)
                {
                    m_manager.m_crossPromotionBannerDestroy();
                }

                if (AdNetwork.IsBannerShown())
                {
                    AdNetwork.DestroyBanner();
                }
            }

            /// <summary>
            /// The cross-promotion banner plays one ad and removes itself; when it fails, a network
            /// banner takes its place.
            /// </summary>
            private void CrossPromotionBannerEnded(int request, bool failed)
            {
                if (request != m_bannerRequest)
                {
                    return;
                }

                m_crossPromotionBannerShown = false;

                if (failed)
                {
                    LoadNetworkBanner();
                }
            }

            private void LoadNetworkBanner()
            {
                AdNetwork.LoadBanner((bool loaded) =>
                {
                    m_manager.CheckAdsAvailability();
                });
            }
        }

        /// <summary>
        /// Interstitials: the cross-promotion one when it can show and is not cooling down,
        /// otherwise a network interstitial. Rewarded videos always come from the network.
        /// </summary>
        private class InterstitialAdsProvider : IInterstitialAdsProvider
        {
            private AdsManager m_manager;

            public InterstitialAdsProvider(AdsManager manager)
            {
                m_manager = manager;
            }

            public void ShowInterstitial(string location)
            {
                if (CanShowCrossPromotionInterstitial())
                {
                    m_manager.m_crossPromotionInterstitialActive = true;
                    m_manager.m_crossPromotionInterstitialShow(CrossPromotionInterstitialFinished, location);
                    return;
                }

                if (!m_manager.GetAdsEnabled())
                {
                    return;
                }

                AdEvents.SendAdStartedShow();
                AdNetwork.ShowInterstitial(location, (bool shown) =>
                {
                    AdEvents.SendAdShown(location);

                    if (shown && m_manager.m_otherInterstitialShown != null)
                    {
                        m_manager.m_otherInterstitialShown();
                    }
                });
            }

            public void ShowRewardedVideo(string location)
            {
                m_manager.PlayRewardedVideo(location, null);
            }

            /// <summary>
            /// canShow is asked first: it picks the location that the show delegate opens, and the
            /// cooldown check needs that location to exist.
            /// </summary>
            private bool CanShowCrossPromotionInterstitial()
            {
                if (m_manager.m_crossPromotionInterstitialShow == null ||
                    m_manager.m_crossPromotionInterstitialCanShow == null ||
                    !m_manager.m_crossPromotionInterstitialCanShow())
                {
                    return false;
                }

                return m_manager.m_crossPromotionInterstitialCoolingDown == null ||
                       !m_manager.m_crossPromotionInterstitialCoolingDown();
            }

            private void CrossPromotionInterstitialFinished()
            {
                m_manager.m_crossPromotionInterstitialActive = false;
            }
        }
        #endregion
    }
}
