/*
 * Consent popup filled from GDPRData. Configure sets the title and clones body texts and link
 * buttons into the text group, then shows the decline option only when settings allow no consent.
 * The tick toggles whether OK can be pressed. Agreeing stores the choice and time locally under
 * the data version, reports them to the server and switches to the revoke view. Declining closes
 * the popup. The back button is ignored.
 */
using System.Collections.Generic;
using Core;
using Core.GDPR;
using Core.Localisation;
using Core.Utils;
using KangaServer;
using UnityEngine;
using UnityEngine.UI;



namespace UI.Popups
{
    public class PopUpGDPR : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/PopUpGDPR";

        [SerializeField] Text m_title;
        [SerializeField] Text m_body;
        [SerializeField] Text m_link;
        [SerializeField] Text m_footer;
        [SerializeField] RectTransform m_textGroup;
        [SerializeField] GameObject m_tick;
        [SerializeField] Button m_ok;
        [SerializeField] Text m_textOk;
        [SerializeField] GameObject m_acceptGroup;
        [SerializeField] GameObject m_revokeGroup;
        [SerializeField] GameObject m_noThanks;

        GDPRData m_data;
        GDPRServer m_server;

        Color m_textOkStartColor;
        /// <summary>
        /// Texts to remove when consent is given: every clone plus the first link; m_body stays for
        /// the revoke message.
        /// </summary>
        List<Text> m_text = new List<Text>();

        protected override void Awake()
        {
            base.Awake();
            m_server = new GDPRServer(this);
            m_textOkStartColor = m_textOk.color;
        }

        public void Configure(GDPRData data)
        {
            m_data = data;

            m_title.text = TextManager.Get(data.titleKey);            
            

            for (int i = 0; i < data.bodyLinks.Length; i++)
            {
                if (!string.IsNullOrEmpty(data.bodyLinks[i].bodyKey))
                {
                    // Entry 0 reuses the template texts and later entries clone them into
                    // m_textGroup.
                    Text newText = i == 0 ? m_body : Instantiate(m_body, m_textGroup, false);
                    newText.text = TextManager.Get(data.bodyLinks[i].bodyKey);
                    if(i != 0)
                    {
                        m_text.Add(newText);
                    }
                }

                if (!string.IsNullOrEmpty(data.bodyLinks[i].linkKey))
                {                    
                    Text newText = i == 0 ? m_link : Instantiate(m_link, m_textGroup, false);
                    newText.text = TextManager.Get(data.bodyLinks[i].linkKey);

                    Button button = newText.GetComponent<Button>();
                    // A per-iteration copy so each listener opens its own entry's link rather than
                    // the loop's final index.
                    int index = i;
                    button.onClick.AddListener(()=> { OnLinkPressed(data.bodyLinks[index].link); });

                    m_text.Add(newText);
                }
            }

            KangaObjects.GameSettings settings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
            m_noThanks.gameObject.SetActive(settings.gdpr.allowNoConsent);
            m_footer.gameObject.SetActive(settings.gdpr.allowNoConsent);
            Core.Analytics.Dispatcher.SendEvent("gdpr_popup_shown", "no_consent_allowed", settings.gdpr.allowNoConsent);
        }

        public void OnLinkPressed(string link)
        {
            KangaObjects.GameSettings settings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
            List<Core.Analytics.Dispatcher.Param> parms = new List<Core.Analytics.Dispatcher.Param>();
            parms.Add(new Core.Analytics.Dispatcher.Param("version", m_data.version));
            parms.Add(new Core.Analytics.Dispatcher.Param("no_consent_allowed", settings.gdpr.allowNoConsent));
            Core.Analytics.Dispatcher.SendEvent("gdpr_link_pressed", parms.ToArray());
            Application.OpenURL(link);
        }

        public void OnTickPressed()
        {
            // OK is enabled only while the tick is shown, and its text turns white then and
            // returns to its starting colour otherwise.
            m_tick.SetActive(!m_tick.activeInHierarchy);
            m_ok.interactable = m_tick.activeInHierarchy;
            m_textOk.color = m_ok.interactable ? Color.white : m_textOkStartColor;
        }

        public void OnAgreePressed(bool agreed)
        {
            long time = Date.GetEpochTimeMills();
            // Keys are combined with the data version, so consent for each version is stored
            // separately, in epoch milliseconds, and saved before the server call.
            SaveDataManager.SetBool("agreed_", m_data.version, agreed);
            SaveDataManager.SetLong("time_agreed_", m_data.version, time);
            MonoSingleton<SaveDataManager>.Instance.Save(false);

            m_server.UpdateGDPRAgreed(m_data.version, agreed, time);

            if (agreed)
            {
                // Removes the extra body and link texts so only m_body remains to hold the
                // platform-specific revoke message.
                for(int i = 0; i < m_text.Count; i++)
                {
                    Destroy(m_text[i].gameObject);
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    m_body.text = TextManager.Get(m_data.revokeConsentIosKey);
                }
                else
                {
                    m_body.text = TextManager.Get(m_data.revokeConsentAndroidKey);
                }
                m_footer.gameObject.SetActive(false);
                m_acceptGroup.SetActive(false);
                m_revokeGroup.SetActive(true);
                m_noThanks.SetActive(false);
                KangaObjects.GameSettings settings = MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
                Core.Analytics.Dispatcher.SendEvent("gdpr_I_agree_ok_pressed", "no_consent_allowed", settings.gdpr.allowNoConsent);
            }
            else
            {
                Core.Analytics.Dispatcher.SendEvent("gdpr_no_thanks_pressed");
                Close();
            }
        }

        public void ClosePopup()
        {
            UIEvents.SendGDPRPopupClosed();
            if(m_callback != null)
            {
                // Invokes the base popup callback with 0 when one was set.
                m_callback(0);
            }
            Close();
        }

        /// <summary>
        /// Left empty so the back button cannot dismiss the consent popup.
        /// </summary>
        protected override void OnBackPressed()
        {
            
        }
    }
}
