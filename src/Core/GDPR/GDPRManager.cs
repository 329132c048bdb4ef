/*
 * Decides whether the player in an EU region has agreed to data use, and applies the combined
 * result to ads, Unity Analytics, performance reporting and AppsFlyer tracking. Consent comes from
 * two sources: the OS advertising-tracking flag, saved on the device under DEVICE_CONSENT with a
 * timestamp, and the player's popup answer, saved under the GDPR data version. Init asks for the
 * advertising identifier, and its callback, settings updates and popup closes all end in
 * UpdateConsent. Once both game settings and a server consent record are present, in either order,
 * UpdateRecord matches the local choices against the record. CheckGDPR, which also runs on resume,
 * shows the consent popup to unanswered EU players, or else may show a reminder.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using Core.Utils;
using Core.Ads;
using Kanga;
using Kanga.Utils;
using KangaObjects;
using KangaServer;
using Core.GDPR;
using UI.Popups;

namespace Core.GDPR
{
    using Analytics = UnityEngine.Analytics.Analytics;
    public class GDPRManager : MonoSingleton<GDPRManager>
    {
        /// <summary>
        /// Save key for the device tracking choice and its timestamp, also sent to the server as a
        /// consent ID next to the data version.
        /// </summary>
        public const string DEVICE_CONSENT = "device_constent";
        /// <summary>
        /// Save key for the count of reminder checks, so the count persists across sessions.
        /// </summary>
        private const string REMINDER_CHECKS = "gdpr_reminder_checks";

        /// <summary>
        /// Status strings matched against server consent entries in UpdateConsentRecord; any other
        /// status leaves serverAgreed false.
        /// </summary>
        private const string CONSENTED = "consented";
        private const string REFUSED = "refused";
        private const string ADMIN_REVOKED = "admin_revoked";

        private GDPRData m_data;
        private GDPRServer m_server;
        private GDPRConsentRecord m_record;

        /// <summary>
        /// Set when the consent popup is shown, so IsItTimeForGDPR returns false for the rest of
        /// this instance's life even if the popup is dismissed unanswered.
        /// </summary>
        private bool m_popupShown = false;
        private bool m_trackingEnabled = false;
        private bool m_consentGiven = false;
        private bool m_euCountry = false;
        // we know this now as we've cached a copy of game settings
        private bool m_hasGameSettings = false;

        /// <summary>
        /// Hash of the advertising ID when tracking is on; otherwise a hash of the current epoch
        /// milliseconds, which gives a new value on each callback.
        /// </summary>
        private string m_anonymous_idfa;

        protected override void Init()
        {
            m_server = new GDPRServer(null);

            // Removed again in OnDestroy.
            KangaEvents.GameSettingsUpdated += HandleGameSettingsUpdated;

            // first we need to find out about EU
            CheckEUCountry();

            // Until this callback runs, m_trackingEnabled is false, so an EU player's consent
            // computes as false.
            Application.RequestAdvertisingIdentifierAsync(GotAdvertisingIdentifier);
        }

        private void GotAdvertisingIdentifier(string advertisingId, bool trackingEnabled, string error)
        {
            if (trackingEnabled)
                m_anonymous_idfa = advertisingId.CalculateMD5Hash();
            else
                m_anonymous_idfa = Date.GetEpochTimeMills().ToString().CalculateMD5Hash();

            m_trackingEnabled = trackingEnabled;

            // we need to store tracking requests on device abit like cookies
            bool tracking = SaveDataManager.GetBool("agreed_", DEVICE_CONSENT, false);
            // The -1 default tells a never-saved value apart from a saved false, which GetBool
            // alone cannot do.
            int tracking_exists = SaveDataManager.GetInt("agreed_", DEVICE_CONSENT, -1);
            // Rewriting only on a change or a first run keeps time_agreed_ at the time the OS flag
            // last changed.
            if (tracking != m_trackingEnabled || tracking_exists == -1)
            {
                long time_stamp = Date.GetEpochTimeMills();

                SaveDataManager.SetBool("agreed_", DEVICE_CONSENT, m_trackingEnabled);
                SaveDataManager.SetLong("time_agreed_", DEVICE_CONSENT, time_stamp);

                MonoSingleton<SaveDataManager>.Instance.Save(false);
            }

            UpdateConsent();
        }

        public string GetAnonIDFA()
        {
            return m_anonymous_idfa;
        }

        public void SetGDPRData(GDPRData data)
        {
            m_data = data;

            if (m_data != null)
            {
                // The answer is keyed by data version, so a new version reads as unanswered
                // because GetBool defaults to false.
                m_consentGiven = SaveDataManager.GetBool("agreed_", data.version, false);
            }

            UpdateConsent();
        }

        public void CheckGDPR()
        {
            if (IsItTimeForGDPR())
            {
                if (IsGDPROneTap())
                {
                    // Either popup saves the answer itself; PopupClosed reads it back from
                    // SaveDataManager.
                    PopupBase.ShowPopup<PopUpGDPROneTap>(PopUpGDPROneTap.PREFAB_NAME, PopupClosed).Configure();
                }
                else
                {
                    PopupBase.ShowPopup<PopUpGDPR>(PopUpGDPR.PREFAB_NAME, PopupClosed).Configure(m_data);
                }
                m_popupShown = true;
                return;
            }

            // The reminder is only tried when the consent popup was not shown on this call.
            if (TryShowGDPRReminder())
            {
                return;
            }
        }

        public bool IsItTimeForGDPR()
        {
            // m_data is required because the answer is stored under its version.
            if (!m_popupShown && m_data != null)
            {
                var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
                if (gameSettings.gdpr.enabled && m_euCountry && !HasAnsweredGDPR())
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasAnsweredGDPR()
        {
            // Non-EU players always count as answered; an EU player counts as answered once an int
            // exists under the current version, so bumping the version from one value to another
            // makes them unanswered again.
            return !m_euCountry ||
                   (m_data != null && SaveDataManager.GetInt("agreed_", m_data.version, -1) != -1);
        }

        #region Setup

        protected override void OnDestroy()
        {
            KangaEvents.GameSettingsUpdated -= HandleGameSettingsUpdated;
            base.OnDestroy();
        }

        private void PopupClosed(int button)
        {
            // Relies on m_data being set, since the answer is keyed by its version.
            m_consentGiven = SaveDataManager.GetBool("agreed_", m_data.version, false);
            UpdateConsent();
        }

        private void HandleGameSettingsUpdated()
        {
            m_data = Bootstrap.Instance.GetGDPRData();

            long ts = SaveDataManager.GetLong("time_agreed_", DEVICE_CONSENT, 0L);
            // Sends the device tracking choice on every settings update, with timestamp 0 if none
            // was ever saved.
            m_server.UpdateGDPRAgreed(DEVICE_CONSENT, m_trackingEnabled, ts);

            // Run again because the settings' euCountries list may have changed.
            CheckEUCountry();

            m_hasGameSettings = true;

            // This covers a record that arrived before settings; SetConsentRecord covers the other
            // order.
            if (m_record != null)
                UpdateRecord();
        }

        private void CheckEUCountry()
        {
            string country = MonoSingleton<DeviceSettingsManager>.Instance.Settings.GetRegion();

            // An empty region counts as EU; the region is upper-cased before lookup, so "de"
            // matches an entry "DE".
            var settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            // if we are in a new country, show them the GDPR message
            m_euCountry = string.IsNullOrEmpty(country) || Array.IndexOf(settings.gdpr.euCountries, country.ToUpper()) != -1;
        }

        public void SetConsentRecord(GDPRConsentRecord record)
        {
            m_record = record;

            // UpdateRecord needs m_data, which comes with game settings.
            if (m_hasGameSettings)
                UpdateRecord();
        }

        private void UpdateRecord()
        {
            // first - find out whether player has agreed to use all those boxes
            m_consentGiven = SaveDataManager.GetBool("agreed_", m_data.version, false);
            // Timestamps read as 0 when never saved.
            long timeStamp = SaveDataManager.GetLong("time_agreed_", m_data.version, 0L);
            long deviceTimeStamp = SaveDataManager.GetLong("time_agreed_", DEVICE_CONSENT, 0L);

            // The versioned popup consent and the device consent are each matched against the
            // record separately.
            UpdateConsentRecord(m_record, m_consentGiven, timeStamp, m_data.version);
            UpdateConsentRecord(m_record, m_trackingEnabled, deviceTimeStamp, DEVICE_CONSENT);

            // Read again because UpdateConsentRecord clears the saved answer on an admin
            // revocation.
            m_consentGiven = SaveDataManager.GetBool("agreed_", m_data.version, false);
            UpdateConsent();
        }

        private void UpdateConsentRecord(GDPRConsentRecord record, bool agreed, long timeStamp, string consentID)
        {
            // delta stays true when the record is null or has no entry with this ID, meaning the
            // server lacks this choice.
            var delta = true;
            var serverAgreed = false;

            // find correct index into consents arrar
            if (record != null)
            {
                for (int i = 0; i < record.consents.Length; ++i)
                {
                    if (record.consents[i].consentID == consentID)
                    {
                        delta = false;

                        switch (record.consents[i].status)
                        {
                            case CONSENTED:
                                serverAgreed = true;
                                break;
                            case REFUSED:
                                serverAgreed = false;
                                break;
                            // Forcing agreed to false here means the old local consent is not sent
                            // back to the server by the check below.
                            case ADMIN_REVOKED:
                                // Admin has forced a revocation, so clean-up local state
                                SaveDataManager.SetBool("agreed_", consentID, false);
                                SaveDataManager.SetLong("time_agreed_", consentID, 0L);
                                MonoSingleton<SaveDataManager>.Instance.Save(false);
                                agreed = false;
                                serverAgreed = false;
                                break;
                        }

                        // The local choice is pushed only if it differs and is newer: the server
                        // refused at deviceTime 100 and the local agree is at 200, so it is sent;
                        // a local time of 50 keeps the server's value.
                        if (agreed != serverAgreed && record.consents[i].deviceTime < timeStamp)
                            m_server.UpdateGDPRAgreed(consentID, agreed, timeStamp);
                    }
                }
            }
            if (delta)
            {
                // if we didn't have their choice on this version of the consent form
                // grab their choice and send the update
                m_server.UpdateGDPRAgreed(consentID, agreed, timeStamp);
            }
        }

        /// <summary>
        /// On resume, the tracking flag is fetched again because the player may have changed it in
        /// OS settings, and then the consent popup or reminder is checked.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                Application.RequestAdvertisingIdentifierAsync(GotAdvertisingIdentifier);

                CheckGDPR();
            }
        }

        private void UpdateConsent()
        {
            // Non-EU players are always allowed; EU players need both the OS tracking flag and a
            // saved popup agreement.
            bool consentOk = !m_euCountry || (m_trackingEnabled && m_consentGiven);

            MonoSingleton<AdsManager>.Instance.SetConsent(consentOk);

            // Any exception from these setters is discarded, and the ads consent set above still
            // stands.
            try
            {
                Analytics.enabled = consentOk;
                Analytics.deviceStatsEnabled = consentOk;
                Analytics.limitUserTracking = !consentOk;
                PerformanceReporting.enabled = consentOk;
            }
            catch
            {
            }

            // appsflyer doesn't seem to have an EU flag setting, you use their settings object for this
            // also note you must set this BEFORE you send this
            if (HasAnsweredGDPR())
            {
                try
                {
                    AppsFlyer.setDeviceTrackingDisabled(!consentOk);
                    AppsFlyer.stopTracking(!consentOk);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Null-safe; returns false when settings or their gdpr section are missing.
        /// </summary>
        public bool IsGDPROneTap()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null && gameSettings.gdpr.useOneTapGDPRPopUp)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region GDPR Reminder

        /// <summary>
        /// Falls back to 1, a reminder on every check, when settings are missing.
        /// </summary>
        private int ShowReminderEveryX()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null)
            {
                return gameSettings.gdpr.showGDPRReminderEveryX;
            }
            return 1;
        }

        private bool IsReminderLocationTop()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null && gameSettings.gdpr.isReminderLocationTopOfScreen)
            {
                return true;
            }

            return false;
        }

        private bool IsReminderLocationMiddleOfScreen()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null && gameSettings.gdpr.isReminderLocationMiddleOfScreen)
            {
                return true;
            }

            return false;
        }

        private bool IsAutoClose()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null && gameSettings.gdpr.isGDPRReminderAutoClose)
            {
                return true;
            }

            return false;
        }

        private float AutoCloseTime()
        {
            var gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

            if (gameSettings != null && gameSettings.gdpr != null)
            {
                // Converts milliseconds to seconds, for example 3000 becomes 3f; falls back to 0
                // without settings.
                return gameSettings.gdpr.gdprAutoCloseTimer/1000f;
            }

            return 0f;
        }

        public bool HasGivenConsent()
        {
            // Needs m_data to be set.
            return SaveDataManager.GetBool("agreed_", m_data.version, false);
        }


        /// <summary>
        /// Only a player who has answered is reminded, on every ShowReminderEveryX()-th check unless
        /// forced; returns whether a reminder was shown.
        /// </summary>
        public bool TryShowGDPRReminder(bool forceShow = false)
        {
            if (!HasAnsweredGDPR())
            {
                return false;
            }

            if (!forceShow)
            {
                // The counter is saved on every non-forced call, even when nothing is shown; with
                // an interval of 3 the reminder shows on checks 3, 6, 9.
                int checks = SaveDataManager.GetInt(REMINDER_CHECKS, 0) + 1;
                SaveDataManager.SetInt(REMINDER_CHECKS, checks);
                // An interval under 1 means no reminder.
                if (ShowReminderEveryX() < 1 || checks % ShowReminderEveryX() != 0)
                {
                    return false;
                }
            }

            // The middle-of-screen popup takes precedence over the top and bottom widget
            // placement.
            if (IsReminderLocationMiddleOfScreen())
            {
                PopupBase.ShowPopup<PopUpGDPRReminder>(PopUpGDPRReminder.PREFAB_NAME).Config(IsAutoClose(), AutoCloseTime());
                return true;
            }

            GDPRReminderWidget widget = GDPRReminderWidget.Show();
            RectTransform rect = widget.transform as RectTransform;
            // Anchors stretch the widget to full width and pin it to the top edge (y=1) or the
            // bottom edge (y=0), with the pivot on that same edge.
            float y = IsReminderLocationTop() ? 1f : 0f;
            rect.anchorMin = new Vector2(0f, y);
            rect.anchorMax = new Vector2(1f, y);
            rect.pivot = new Vector2(0.5f, y);
            widget.Config(IsAutoClose(), AutoCloseTime());
            return true;
        }

        #endregion
    }
}
