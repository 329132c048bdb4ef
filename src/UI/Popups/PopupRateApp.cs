using Core.Utils;

namespace UI.Popups
{
    /// <summary>
    /// The rate-app prompt: Rate opens the store's review page, Not now waits for more sessions;
    /// either closes the popup through its callback.
    /// </summary>
    public class PopupRateApp : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/PopupRateApp";

        public void OnRatePressed()
        {
            MonoSingleton<RateAppManager>.Instance.OpenReview(null, null);
            CloseWith(PopupCloseStatus.INVOKE_BUTTON);
        }

        public void OnNotNowPressed()
        {
            MonoSingleton<RateAppManager>.Instance.SetAppRatedPositiveNotNow();
            CloseWith(PopupCloseStatus.CLOSE);
        }

        private void CloseWith(int status)
        {
            m_callback(status);
            Close();
        }
    }
}
