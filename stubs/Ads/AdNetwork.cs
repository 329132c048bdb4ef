// Stand-in for the ad network SDK: with internet, ads load and play to their end at once.
using System;
using UnityEngine;

namespace Ads
{
    public static class AdNetwork
    {
        private static bool s_bannerShown;

        public static void SetConsent(bool consent)
        {
            Debug.Log("Ads: consent " + (consent ? "given" : "refused"));
        }

        public static bool IsAdAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public static void LoadBanner()
        {
            s_bannerShown = IsAdAvailable();
            Debug.Log("Ads: banner " + (s_bannerShown ? "loaded" : "failed to load"));
        }

        public static void DestroyBanner()
        {
            if (s_bannerShown)
            {
                Debug.Log("Ads: banner destroyed");
            }
            s_bannerShown = false;
        }

        public static void ShowInterstitial(string location, Action<bool> finished)
        {
            Show("interstitial " + location, finished);
        }

        public static void ShowRewardedVideo(string location, Action<bool> finished)
        {
            Show("rewarded video " + location, finished);
        }

        private static void Show(string what, Action<bool> finished)
        {
            Debug.Log("Ads: " + what + (IsAdAvailable() ? " shown" : " failed"));
            finished(IsAdAvailable());
        }
    }
}
