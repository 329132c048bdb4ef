/*
 * Shows the first-run consent popup, where the player sets a policy toggle and a data-sharing
 * toggle and then accepts or declines. The State value picks which entry of the page array is
 * visible. Pressing accept with both toggles on agrees straight away. Anything else leads through
 * two confirmation pages before the decline is recorded. Every outcome goes through
 * OnAgreePressed, which stores the choice locally, reports it to the server and then closes the
 * popup through ClosePopup. A separate information-sharing overlay can be opened over any page,
 * and its toggle decides between agreeing and going back to the confirmation pages.
 */
using System.Collections.Generic;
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
    /// A different GDPR popup.
    /// </summary>
    public class PopUpGDPROneTap : PopupBase
    {
        //Analytic vars
        private const string ANALYTIC_THANKS_FOR_DOWNLOADING = "thanks_downloading";
        private const string ANALYTIC_AWESOME = "awesome";
        private const string ANALYTIC_CONSENT = "consent";
        private const string ANALYTIC_NO_GDPR = "no_gdpr";

        //Static vars
        public const string PREFAB_NAME = "Prefabs/Popups/PopUpGDPROneTap";
        private const string ANIM_TOGGLEOFF = "ToggleOff";
        private const string ANIM_TOGGLEON = "ToggleOn";
        private const string ANIM_ON = "On";
        private const string ANIM_OFF = "Off";

        /// <summary>
        /// The integer values 0 to 3 are used directly as indices into m_pages by ConfigPages, so
        /// the enum order must match the page order set on the prefab.
        /// </summary>
        enum State
        {
            OPENING_PAGE,
            LEARN_MORE_PAGE,
            ARE_YOU_SURE_STAGE_1,
            ARE_YOU_SURE_STAGE_2
        }

        [SerializeField] private GDPRData m_dataLearnMore = null;
        [SerializeField] private Text m_title = null;
        /// <summary>
        /// Indexed by (int)State, so element 0 is the opening page and element 3 is the second
        /// confirmation page.
        /// </summary>
        [SerializeField] GameObject[] m_pages = null;

        [SerializeField, Header("Page One")] private GDPRToggleBox m_policyToggle = null;
        [SerializeField] private GDPRToggleBox m_gdprToggle = null;
        [SerializeField] private Button m_letsGoButton = null;
        [SerializeField] private Button m_learnMoreButton = null;

        [SerializeField, Header("Information Sharing Page")] private GameObject m_infoSharingPage = null;
        [SerializeField] GDPRToggleBox m_infoSettingsToggle = null;
        

        //Local Vars
        GDPRServer m_server;

        List<GameObject> m_text;
        State m_currentState;

        /// <summary>
        /// The two agreement flags mirror the two opening-page toggles and together decide whether
        /// accepting agrees directly or asks for confirmation.
        /// </summary>
        bool m_policyAgreed = false;
        bool m_gdprAgreed = false;
        /// <summary>
        /// Set once the information-sharing toggle is touched, and read by ClosePopup to decide
        /// whether to send the consent-changed analytic.
        /// </summary>
        bool m_statusChanged = false;

        protected override void Awake()
        {
            base.Awake();
            m_server = new GDPRServer(this);
            // Set before ConfigPages so that only m_pages[0] is shown when the popup opens.
            m_currentState = State.OPENING_PAGE;

            //Configure Toggles
            m_policyToggle.Config(false, TextManager.Get("GDPR.OneTapPolicyToggleDesc"), OnPolicyTogglePressed);
            m_gdprToggle.Config(false, TextManager.Get("GDPR.OneTapGDPRToggleDesc"), OnGDPRTogglePressed);

            //Config buttons
            m_learnMoreButton.interactable = false;
            // Both buttons start disabled to match the toggles, which are configured off; the
            // toggle callbacks are the only place that enables them.
            m_letsGoButton.interactable = false;

            ConfigPages();
        }

        void OnPolicyTogglePressed(bool status)
        {
            m_policyAgreed = status;
            // Learn More follows only the policy toggle, while Let's Go needs both toggles.
            m_learnMoreButton.interactable = status;
            ConfigLetsGoButton();
        }

        /// <summary>
        /// Called after either toggle changes so the button always reflects the latest pair; for
        /// example, policy on and data sharing off leaves it disabled.
        /// </summary>
        void ConfigLetsGoButton()
        {
            if(m_gdprAgreed == true && m_policyAgreed == true)
            {
                m_letsGoButton.interactable = true;
            }
            else
            {
                m_letsGoButton.interactable = false;
            }
        }

        void OnGDPRTogglePressed(bool status)
        {
            m_gdprAgreed = status;
            ConfigLetsGoButton();
        }

        public void Configure()
        {
            // The localised title is used as a format string, with the game name as its only
            // argument.
            m_title.text = string.Format(TextManager.Get(m_dataLearnMore.titleKey), TextManager.Get("Generic.GameName"));

            UIEvents.SendGDPRPopupDisplayed();
        }

        public void OnLinkPressed(string link)
        {
            Application.OpenURL(link);
        }

        public void OnPrivacyPolicyPressed()
        {
            GameSettingsManager gameSettingsManager = MonoSingleton<GameSettingsManager>.Instance;
            GameSettings settings = gameSettingsManager.GetGameSettings();
            string link = settings.gdpr.privacyPolicyLink;

            OnLinkPressed(link);
        }

        /// <summary>
        /// Used on fisrt page
        /// </summary>
        public void OnAgreeButtonPressed()
        {//User agreed
            SendGDPRCompleteAnalytic(ANALYTIC_THANKS_FOR_DOWNLOADING);
            OnAgreePressed(true);
        }

        public void OnAgreePressed(bool agreed)
        {
            // One timestamp in milliseconds is taken so the local save and the server update
            // record the same moment.
            long epoch = Core.Utils.Date.GetEpochTimeMills();

            //Save agreement
            SaveDataManager.SetBool("agreed_", m_dataLearnMore.version, agreed);
            SaveDataManager.SetLong("time_agreed_", m_dataLearnMore.version, epoch);
            // Written to storage before the server call, so the local record does not depend on
            // the request.
            MonoSingleton<SaveDataManager>.Instance.Save(false);

            //Update server database
            m_server.UpdateGDPRAgreed(m_dataLearnMore.version, agreed, epoch);

            // Both branches end in ClosePopup; accepting also hides the Let's Go button first.
            if(agreed == true)
            {//Agreed, display thanks
                if (m_text != null)
                {
                    for(int i = 0; i < m_text.Count; i++)
                    {
                        Destroy(m_text[i].gameObject);
                    }
                }

                string key;

                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    key = m_dataLearnMore.revokeConsentIosKey;
                }
                else
                {
                    key = m_dataLearnMore.revokeConsentAndroidKey;
                }

                //Deativate lets go button
                m_letsGoButton.gameObject.SetActive(false);

                //Close this popup
                ClosePopup();
            }
            else
            {
                //Close popup
                ClosePopup();
            }
        }

        public void ClosePopup()
        {
            UIEvents.SendGDPRPopupClosed();
            m_callback?.Invoke(0);//Inten value isn't used
            long epoch = Core.Utils.Date.GetEpochTimeMills();

            // The policy toggle state is sent on every close, under the privacy-policy version
            // rather than the data version.
            m_server.UpdatePrivacyPolicyAgreed(m_dataLearnMore.privacyPolicyVersion, m_policyToggle.GetStatus(), epoch);

            // Analytics
            if (m_statusChanged)
            {
                // Reports the information-sharing toggle's final state, and only when the player
                // touched it.
                Core.Analytics.Dispatcher.SendEvent(Events.GDPR_CONSENT_GENERIC_CHANGED, "accepted_int", m_infoSettingsToggle.GetStatus() ? 1 : 0);
            }

            Close();
        }
        #region Loop In
        /// <summary>
        /// Both toggles on agrees and logs a count of 2. Otherwise the first confirmation page is
        /// shown with the title hidden, and a count of 1 is logged.
        /// </summary>
        public void OnISupportThisPressed()
        {
            if (m_gdprAgreed && m_policyAgreed)
            {
                OnAgreePressed(true);
                Core.Analytics.Dispatcher.SendEvent(Events.GDPR_AWESOME, "count", 2);
                SendGDPRCompleteAnalytic(ANALYTIC_AWESOME);
            }
            else
            {
                m_currentState = State.ARE_YOU_SURE_STAGE_1;
                ConfigPages();
                m_title.gameObject.SetActive(false);
                Core.Analytics.Dispatcher.SendEvent(Events.GDPR_AWESOME, "count", 1);
            }
        }

        /// <summary>
        /// Two presses are needed to decline: the first moves from stage 1 to stage 2, and the
        /// second records disagreement and closes. In any other state the current page is simply
        /// shown again.
        /// </summary>
        public void OnIUnderstandPressed()
        {
            switch (m_currentState)
            {
                case State.ARE_YOU_SURE_STAGE_1:
                    m_currentState = State.ARE_YOU_SURE_STAGE_2;
                    break;

                case State.ARE_YOU_SURE_STAGE_2:
                    OnAgreePressed(false);
                    SendGDPRCompleteAnalytic(ANALYTIC_NO_GDPR);
                    break;
            }

            ConfigPages();
        }

        public void OnPrivacySettingsPressed()
        {
            ShowPrivacySettings();
        }

        /// <summary>
        /// Hides the title and every page, then shows the overlay. m_currentState is left
        /// unchanged, so going back can restore the page underneath. The overlay toggle starts from
        /// the data-sharing toggle's current value.
        /// </summary>
        void ShowPrivacySettings()
        {
            Core.Analytics.Dispatcher.SendEvent(Events.GDPR_CONSENT_GENERIC);
            m_title.gameObject.SetActive(false);
            ConfigPages(true);

            m_infoSharingPage.SetActive(true);
            m_infoSettingsToggle.Config(m_gdprToggle.GetStatus(), TextManager.Get("GDPROneTap.InfoSettingsToggle"), OnPrivacyTogglePressed);
        }

        /// <summary>
        /// Only marks that a change happened; the value itself is read later through GetStatus.
        /// </summary>
        private void OnPrivacyTogglePressed(bool status)
        {
            m_statusChanged = true;
        }

        public void OnFixMySettingsPressed()
        {
            ShowPrivacySettings();
        }

        /// <summary>
        /// Saving with sharing on agrees and closes. Saving with it off closes the overlay and
        /// enters the two-step decline confirmation.
        /// </summary>
        public void OnSavedPressed()
        {
            if(m_infoSettingsToggle.GetStatus())
            {
                OnAgreePressed(m_infoSettingsToggle.GetStatus());
                SendGDPRCompleteAnalytic(ANALYTIC_CONSENT);
            }
            else
            {
                m_infoSharingPage.SetActive(false);
                m_currentState = State.ARE_YOU_SURE_STAGE_1;
                ConfigPages();
                m_title.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The state was not changed while the overlay was open, so ConfigPages restores the page
        /// beneath it. The title is shown again only when that page is the learn-more page.
        /// </summary>
        public void OnSettingsInfoBackPressed()
        {
            if (m_currentState == State.LEARN_MORE_PAGE)
            {
                m_title.gameObject.SetActive(true);
            }

            ConfigPages();
            m_infoSharingPage.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Empty override, so the back action does not dismiss this popup.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        public void OnConfirmPressed()
        {
        }

        /// <summary>
        /// Will only configure game objects that are part of the pages.
        /// </summary>
        /// <param name="hideOverride">
        /// Overrides all game object configuration and hides all game objects in the pages list.
        /// </param>
        void ConfigPages(bool hideOverride = false)
        {
            // With hideOverride every page is hidden. Otherwise exactly the page whose index
            // equals the state is active; for example, ARE_YOU_SURE_STAGE_1 (2) shows only
            // m_pages[2].
            for (int i = 0; i < m_pages.Length; i++)
            {
                if (hideOverride)
                {
                    m_pages[i].SetActive(false);
                }
                else
                {
                    m_pages[i].SetActive(i == ((int)m_currentState));
                }
            }
        }

        public void OnLearnMorePressed()
        {
            // Only the opening page moves to learn-more mode, swapping the title and logging the
            // event. Other states just redraw their current page.
            switch (m_currentState)
            {
                case State.OPENING_PAGE:
                    //Learn more mode
                    m_currentState = State.LEARN_MORE_PAGE;
                    m_title.text = string.Format(TextManager.Get("GDPR.OneTapLearnMoreTitle"), TextManager.Get("Generic.GameName"));
                    Core.Analytics.Dispatcher.SendEvent(Events.GDPR_LEARN_MORE);
                    break;

                default:
                    break;
            }
            ConfigPages();
        }

        void SendGDPRCompleteAnalytic(string location)
        {
            Core.Analytics.Dispatcher.SendEvent(Events.GDPR_COMPLETE, "location", location);
        }
    }
}
