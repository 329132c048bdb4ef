using UnityEngine;

using Core.Utils;
using KangaObjects;

namespace Kanga.Market
{
    /// <summary>
    /// Says whether subscriptions are offered on this device, from the game settings.
    /// </summary>
    public class SubscriptionManager : MonoSingleton<SubscriptionManager>
    {
        /// <summary>
        /// subscriptionEnabled, and on Android also subscriptionEnabledAndroid, on iPhone also
        /// subscriptionEnabledIOS.
        /// </summary>
        public bool GetSubscriptionEnabled()
        {
            GameSettings.SubscriptionSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().subscriptionSettings;
            if (!settings.subscriptionEnabled)
            {
                return false;
            }

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return settings.subscriptionEnabledAndroid;
                case RuntimePlatform.IPhonePlayer:
                    return settings.subscriptionEnabledIOS;
                default:
                    return true;
            }
        }
    }
}
