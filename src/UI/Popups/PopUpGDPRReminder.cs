/*
 * Shows a reminder popup that can close itself after a delay or open the privacy settings popup.
 * Config logs the display and may start a timer coroutine. Every way of closing goes through
 * ClosePopup, which stops that timer first so it cannot close the popup a second time.
 */
using System.Collections;
using Core.Analytics;
using Core.Utils;
using KangaObjects;
using Kanga;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// GDPR Interrupting popup. Informs player that they can change privacy settings and gives link to settings.
    /// </summary>
    public class PopUpGDPRReminder : PopupBase
    {
        private const string ANALYTIC_POP_UP = "popup";

        public const string PREFAB_NAME = "Prefabs/Popups/PopUpGDPRReminder";

        Coroutine m_autoCloseCoroutine;

        /// <summary>
        /// Seconds to wait before closing; used only when Config enables auto-close.
        /// </summary>
        float m_closeTime;

        public void Config(bool autoClose, float autoCloseTime)
        {
            Core.Analytics.Dispatcher.SendEvent(Events.GDPR_INTERRUPTING_POPUP, "name", ANALYTIC_POP_UP);
            m_closeTime = autoCloseTime;

            if(autoClose == true)
            {
                m_autoCloseCoroutine = StartCoroutine(AutoCloseAfterDelay());
            }
        }

        IEnumerator AutoCloseAfterDelay()
        {
            // WaitForSeconds runs on scaled time, so pausing Time.timeScale delays the auto-close.
            yield return new WaitForSeconds(m_closeTime);
            ClosePopup();
        }

        public void ClosePopup()
        {
            // Stops a pending timer when the popup is closed by a button. When the timer itself
            // calls this, its own coroutine is stopped, which is harmless.
            if (m_autoCloseCoroutine != null)
            {
                StopCoroutine(m_autoCloseCoroutine);
                m_autoCloseCoroutine = null;
            }

            m_callback?.Invoke(0);// value is unused so I'm just passing 0.
            Close();
        }

        public void OnPrivacyButtonPressed()
        {
            // The settings popup is opened before this one closes, so it replaces the reminder.
            ShowPopup<PopUpGDPRPrivacy>(PopUpGDPRPrivacy.PREFAB_NAME, null);
            ClosePopup();
        }

        protected override void OnBackPressed()
        {
            //Do nothing
        }
    }
}
