// Stand-in for the ad network SDK: ads load when the internet is reachable and play to their end at once.
using System;
using UnityEngine;

namespace Ads
{
    /// <summary>
    /// Nothing is shown; each call prints what the network did.
    /// </summary>
    public static class AdNetwork
    {
        private static bool s_consent;
        private static bool s_bannerShown;

        public static void SetConsent(bool consent)
        {
            s_consent = consent;
            Debug.Log("Ads: consent " + (consent ? "given" : "refused"));
        }

        public static bool GetConsent()
        {
            return s_consent;
        }

        public static bool IsAdAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public static void LoadBanner(Action<bool> loaded)
        {
            bool available = IsAdAvailable();
            s_bannerShown = available;
            Debug.Log("Ads: banner " + (available ? "loaded" : "failed to load"));
            if (loaded != null)
            {
                loaded(available);
            }
        }

        public static void DestroyBanner()
        {
            if (s_bannerShown)
            {
                Debug.Log("Ads: banner destroyed");
            }
            s_bannerShown = false;
        }

        public static bool IsBannerShown()
        {
            return s_bannerShown;
        }

        public static void ShowInterstitial(string location, Action<bool> finished)
        {
            Show("interstitial", location, finished);
        }

        public static void ShowRewardedVideo(string location, Action<bool> finished)
        {
            Show("rewarded video", location, finished);
        }

        private static void Show(string kind, string location, Action<bool> finished)
        {
            bool shown = IsAdAvailable();
            Debug.Log("Ads: " + kind + " " + location + (shown ? " shown" : " failed"));
            if (finished != null)
            {
                finished(shown);
            }
        }
    }
}
