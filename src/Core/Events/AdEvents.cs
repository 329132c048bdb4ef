namespace Core.Events
{
    /// <summary>
    /// Static events of the ad manager; each Send method raises its event when it has listeners.
    /// Listeners with a shorter life than the game must unsubscribe.
    /// </summary>
    public static class AdEvents
    {
        public delegate void AdEvent();
        public delegate void AdLocationEvent(string location);
        public delegate void AdsAvailabilityEvent(bool available);

        /// <summary>
        /// An ad is about to show.
        /// </summary>
        public static event AdEvent AdStartedShow;
        public static void SendAdStartedShow()
        {
            if (AdStartedShow != null)
            {
                AdStartedShow();
            }
        }

        /// <summary>
        /// An ad at this location finished showing.
        /// </summary>
        public static event AdLocationEvent AdShown;
        public static void SendAdShown(string location)
        {
            if (AdShown != null)
            {
                AdShown(location);
            }
        }

        /// <summary>
        /// Whether ads can be shown changed.
        /// </summary>
        public static event AdsAvailabilityEvent AdsAvailability;
        public static void SendAdsAvailability(bool available)
        {
            if (AdsAvailability != null)
            {
                AdsAvailability(available);
            }
        }
    }
}
