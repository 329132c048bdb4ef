/*
 * Shows the subscription button only while subscriptions are enabled, none has been purchased, and
 * enough days have passed since install. Visibility is checked in Awake and again whenever
 * products are fetched or game settings update. Pressing the button logs an analytics event with
 * the configured location, plays a sound and opens the subscription popup.
 */
using Core;
using Core.Analytics;
using Core.Audio;
using Core.Events;
using Core.Utils;
using Kanga;
using Kanga.Market;
using Kanga.Utils;
using KangaObjects;
using UnityEngine;

public class SubscriptionButton : BaseBehaviour
{
    /// <summary>
    /// Sent as the location value of the press event.
    /// </summary>
    [SerializeField]
    private string m_location;
    private const string BUTTON_POSITIVE = "BUTTON_POSITIVE";

    protected override void Awake()
    {
        base.Awake();

        MarketEvents.ProductsFetched += HandleProductsFetched;
        KangaEvents.GameSettingsUpdated += HandleGameSettingsReceived;
        UpdateVisibility();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing the handlers stops the static events from calling into a destroyed object.
        MarketEvents.ProductsFetched -= HandleProductsFetched;
        KangaEvents.GameSettingsUpdated -= HandleGameSettingsReceived;
    }

    private void HandleProductsFetched()
    {
        UpdateVisibility();
    }

    private void HandleGameSettingsReceived()
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
        bool subscriptionEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasPurchasedSubscription = ProductManager.Instance.HasPurchasedSubscription();
        // With a threshold of 3, days 0 to 2 keep the button hidden and day 3 onward allows it.
        bool unlockableByStats = UseStatsManager.Instance.NumberOfDaysSinceInstallIgnoringTime() >= gameSettings.subscriptionSettings.showSubscriptionButtonAfterXDays;

        // The handlers stay subscribed while the object is inactive, so a later event can show the
        // button again.
        gameObject.SetActive(subscriptionEnabled && !hasPurchasedSubscription && unlockableByStats);
    }

    public void OnSubscriptionsPressed()
    {
        Dispatcher.SendEvent("vip_pressed", "location", m_location);
        AudioManager.Instance.PlayOneShot(BUTTON_POSITIVE, 2, 1f);

        PopupBase.ShowPopup<PopUpSubscription>(PopUpSubscription.PREFAB_NAME, null);
    }
}
