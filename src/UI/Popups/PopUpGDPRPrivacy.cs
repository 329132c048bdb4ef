/*
 * Lets the player change their data-sharing consent later, starting from the consent GDPRManager
 * currently reports. Confirming with the toggle on saves at once. Confirming with it off leads
 * through two confirmation pages, the last of which saves the refusal. Saving uses the GDPR data
 * held by Bootstrap: it stores the choice and time under that data's version, passes the data to
 * GDPRManager, updates the server, and closes the popup.
 */
using KangaServer;
using Core.Analytics;
using Core.GDPR;
using Core.Localisation;
using Core.Utils;
using KangaObjects;
using Kanga;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    /// <summary>
    /// Lets the player change their privacy consent.
    /// </summary>
    public class PopUpGDPRPrivacy : PopupBase
    {
        /// <summary>
        /// The values are used as indices into m_pages, so MAIN_PAGE must be the first page on the
        /// prefab.
        /// </summary>
        enum State
        {
            MAIN_PAGE,
            ARE_YOU_SURE_STAGE_1,
            ARE_YOU_SURE_STAGE_2
        }

        public const string PREFAB_NAME = "Prefabs/Popups/PopUpGDPRPrivacy";

        [SerializeField] private Button m_confirmButton = null;
        [SerializeField] private GDPRToggleBox m_toggle = null;
        [SerializeField] GameObject[] m_pages = null;

        /// <summary>
        /// Starts from the stored consent and then follows the toggle, so confirming with no toggle
        /// change keeps the existing choice.
        /// </summary>
        bool m_agreed = false;
        GDPRServer m_server = null;

        State m_currentState;
        /// <summary>
        /// Set by any toggle press, even one reverting to the original value, and used only to gate
        /// the change analytic.
        /// </summary>
        bool m_statusChanged = false;

        protected override void Awake()
        {
            base.Awake();

            Core.Analytics.Dispatcher.SendEvent(Events.GDPR_CONSENT_SETTINGS);

            m_server = new GDPRServer(this);
            m_agreed = MonoSingleton<GDPRManager>.Instance.HasGivenConsent();

            m_toggle.Config(m_agreed, TextManager.Get("GDPROneTap.InfoSettingsToggle"), OnTogglePressed);
            m_currentState = State.MAIN_PAGE;
        }

        private void OnTogglePressed(bool status)
        {
            m_agreed = status;
            m_statusChanged = true;
        }

        /// <summary>
        /// Called by the confirm button; the private overload of the same name does the saving.
        /// </summary>
        public void OnConfrimPressed()
        {
            if (m_agreed)
            {
                OnConfrimPressed(true);
            }
            else
            {
                m_currentState = State.ARE_YOU_SURE_STAGE_1;
                ConfigPages();
            }
        }

        /// <summary>
        /// Confirm privacy settings
        /// </summary>
        private void OnConfrimPressed(bool agreed)
        {
            // The current GDPR data comes from Bootstrap, so its version keys the saved agreement
            // and the server update.
            GDPRData data = MonoSingleton<Core.Bootstrap>.Instance.GetGDPRData();

            //Save agreement
            long epoch = Core.Utils.Date.GetEpochTimeMills();
            SaveDataManager.SetBool("agreed_", data.version, agreed);
            SaveDataManager.SetLong("time_agreed_", data.version, epoch);
            MonoSingleton<SaveDataManager>.Instance.Save(false);
            // Runs after the local save, handing GDPRManager the data whose agreement was just
            // written.
            MonoSingleton<GDPRManager>.Instance.SetGDPRData(data);

            //Update server database
            m_server.UpdateGDPRAgreed(data.version, agreed, epoch);

            // Analytics
            if (m_statusChanged)
            {
                Core.Analytics.Dispatcher.SendEvent(Events.GDPR_CONSENT_SETTINGS_CHANGED, "accepted_int", m_agreed ? 1 : 0);
            }

            Close();
        }

        /// <summary>
        /// Shows only the page whose index equals the state; for example, ARE_YOU_SURE_STAGE_2 (2)
        /// shows m_pages[2].
        /// </summary>
        void ConfigPages(bool hideOverride = false)
        {
            for (int i = 0; i < m_pages.Length; i++)
            {
                m_pages[i].SetActive(i == ((int)m_currentState));
            }
        }

        /// <summary>
        /// Leaves the confirmation pages without touching the toggle, so the player can switch
        /// consent back on.
        /// </summary>
        public void OnFixMySettingsPressed()
        {
            m_currentState = State.MAIN_PAGE;
            ConfigPages();
        }

        /// <summary>
        /// The first press advances to stage 2. The second saves a refusal and closes. Other states
        /// ignore the press.
        /// </summary>
        public void OnIUnderStandPressed()
        {
            switch (m_currentState)
            {
                case State.ARE_YOU_SURE_STAGE_1:
                    m_currentState = State.ARE_YOU_SURE_STAGE_2;
                    ConfigPages();
                    break;

                case State.ARE_YOU_SURE_STAGE_2:
                    OnConfrimPressed(false);
                    break;

                default:
                    break;
            }
        }



        public void OnPrivacyPolicyPressed()
        {
            GameSettingsManager gameSettingsManager = MonoSingleton<GameSettingsManager>.Instance;
            GameSettings settings = gameSettingsManager.GetGameSettings();
            string link = settings.gdpr.privacyPolicyLink;

            OnLinkPressed(link);
        }

        public void OnLinkPressed(string link)
        {
            Application.OpenURL(link);
        }
    }
}
