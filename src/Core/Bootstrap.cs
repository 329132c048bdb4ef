using UnityEngine;
using Core.Utils;
using Core.GDPR;
using Kanga;
using Kanga.Utils;

namespace Core
{
    /// <summary>
    /// The game's start, held by the first scene: sets going the player and the game settings, and
    /// once the settings arrive, what runs at boot.
    /// </summary>
    public class Bootstrap : MonoSingleton<Bootstrap>
    {
        [SerializeField] private GDPRData m_gdprData;
        [SerializeField] private string m_interstitialLocation;
        [SerializeField] private string m_bootLocation;
        [SerializeField] private string m_bannerLocation;

        private bool m_booted = false;

        public GDPRData GetGDPRData()
        {
            return m_gdprData;
        }

        protected override void Start()
        {
            base.Start();
            MonoSingleton<GDPRManager>.Instance.SetGDPRData(m_gdprData);
            KangaEvents.GameSettingsUpdated += HandleGameSettingsUpdated;
            Notifications.NotificationWidget.StartRecording();

            // Each of these starts its own server request or bookkeeping when first created.
            _ = MonoSingleton<PlayerHandler>.Instance;
            _ = MonoSingleton<UseStatsManager>.Instance;
            _ = MonoSingleton<Kanga.Market.ProductManager>.Instance;
            _ = MonoSingleton<Kanga.Market.InventoryItemManager>.Instance;
            _ = MonoSingleton<CrossPromotionManager>.Instance;
            _ = MonoSingleton<UI.PostcardManager>.Instance;
            _ = MonoSingleton<Quests.QuestSystem>.Instance;
            _ = MonoSingleton<RateAppManager>.Instance;
            MonoSingleton<GameSettingsManager>.Instance.RequestGameSettings();
        }

        protected override void OnDestroy()
        {
            KangaEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
            base.OnDestroy();
        }

        /// <summary>
        /// Only the first settings answer of a run starts the boot steps.
        /// </summary>
        private void HandleGameSettingsUpdated()
        {
            if (m_booted)
            {
                return;
            }
            m_booted = true;

            MonoSingleton<GDPRManager>.Instance.CheckGDPR();

            CrossPromotionBanner.ConfigureCrossPromotionBannerAds(m_bannerLocation);
            CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds(m_interstitialLocation, m_bootLocation);
            CrossPromotionInterstitialPopup.TryShowBootPromotionInterstitial();

            PopUpSubscription.CheckShouldShow();

            MonoSingleton<UI.PostcardManager>.Instance.TryToShowMessage(UI.PostcardManager.Location.BOOT, MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().transform);
        }
    }
}
