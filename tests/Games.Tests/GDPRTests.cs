// GDPR consent from boot: the manager, its three popups and the reminder, on the stand-in server.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json;
using Core.GDPR;
using Core.Localisation;
using Core.Utils;
using Kanga;
using Kanga.StandIn;
using KangaObjects;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.StandIn;
using Xunit;

namespace Games.Tests
{
	/// <summary>
	/// Each test sets LANG to pick the device region and restores it on Dispose; m_sent and m_ads
	/// are filled from the log handler added by Boot.
	/// </summary>
	public class GDPRTests : IDisposable
	{
		private const string DE = "de_DE.UTF-8";
		private const string WIDGET = "GDPRReminderWidget(Clone)";
		private const string POPUP = "PopUpGDPR(Clone)/";
		private readonly string m_lang = Environment.GetEnvironmentVariable("LANG");
		/// <summary>
		/// Counts log messages containing "UpdateGDPRAgreed 1: True", the sends that Sends
		/// measures.
		/// </summary>
		private int m_sent;
		/// <summary>
		/// Last ads consent seen in the log: a message starting "Ads: consent" sets it true when it
		/// ends in "given" and false otherwise; any other message leaves it unchanged.
		/// </summary>
		private bool m_ads;

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("LANG", m_lang);
		}

		/// <summary>
		/// LANG is set before the new device is made; setup runs after the log handler is added and
		/// before boot, so it can change saved answers or server documents that boot reads.
		/// </summary>
		private void Boot(string lang, Action setup = null)
		{
			Environment.SetEnvironmentVariable("LANG", lang);
			GameRun.NewDevice();
			Application.logMessageReceived += (message, stack, type) =>
			{
				m_sent += message.Contains("UpdateGDPRAgreed 1: True") ? 1 : 0;
				m_ads = message.StartsWith("Ads: consent") ? message.EndsWith("given") : m_ads;
			};
			setup?.Invoke();
			GameRun.Boot();
		}

		/// <summary>
		/// Saves an earlier agreement to consent "1" with device time 5000, which
		/// RecordSyncSendsNewerOrMissingAnswersAdminRevokeClears expects as "consented@5000".
		/// </summary>
		private static void Answered()
		{
			SaveDataManager.SetBool("agreed_", "1", true);
			SaveDataManager.SetLong("time_agreed_", "1", 5000);
		}

		/// <summary>
		/// Returned as an Action so it can be passed as setup or called inside another setup, as in
		/// AReminderIntervalUnderOneShowsNoReminderAndBootGoesOn; it edits one gdpr key of the
		/// first GameSettings document and stores it again as JSON.
		/// </summary>
		private static Action Gdpr(string key, object value) => () =>
		{
			Hashtable settings = GameRun.Documents("GameSettings")[0];
			((Hashtable)settings["gdpr"])[key] = value;
			Backend.Add("GameSettings", JsonSerializer.Serialize(settings));
		};

		private static GDPRManager Manager => MonoSingleton<GDPRManager>.Instance;
		private static GameSettings.GDPR Settings => MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().gdpr;
		private static Transform Canvas => MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().transform;
		/// <summary>
		/// A path that is not found gives null, which compares unequal to true, so missing objects
		/// count as inactive.
		/// </summary>
		private static bool Active(string path) => Canvas.Find(path)?.gameObject.activeInHierarchy == true;
		private static bool Agreed => SaveDataManager.GetBool("agreed_", "1", false);

		private static void Click(string path)
		{
			Assert.True(Engine.Click("Canvas/" + path), path);
			Engine.Frame();
		}

		/// <summary>
		/// Pausing and unpausing imitates the app going to the background and back; the 0.5 second
		/// run lets the resume work finish.
		/// </summary>
		private static void Resume()
		{
			Engine.Pause(true);
			Engine.Pause(false);
			Engine.Run(0.5f);
		}

		/// <summary>
		/// Formats the only consent with that ID in the first GDPRConsentRecord document as
		/// "status@deviceTime"; Single throws when there are none or several.
		/// </summary>
		private static string Sent(string consentID)
		{
			Engine.Frame();
			return ((ArrayList)GameRun.Documents("GDPRConsentRecord")[0]["consents"]).Cast<Hashtable>()
				.Where(consent => (string)consent["consentID"] == consentID).Select(consent => consent["status"] + "@" + consent["deviceTime"]).Single();
		}

		[Fact]
		public void ConsentFollowsRegionTrackingAndAnswerOnResumeToo()
		{
			// Outside the region no popup is shown and ads consent is given at once.
			Boot("en_US.UTF-8");
			Assert.False(Active("PopUpGDPR(Clone)"));
			Assert.True(m_ads);

			Boot(DE, Answered);
			Assert.True(m_ads && Analytics.enabled && !AppsFlyer.TrackingDisabled);
			// Turning device tracking off and resuming is expected to withdraw ads consent, switch
			// analytics off and stop AppsFlyer tracking; the reminder checks count 2, one for boot
			// and one for the resume.
			Engine.TrackingEnabled = false;
			Resume();
			Assert.False(m_ads || Analytics.enabled || !AppsFlyer.TrackingStopped);
			Assert.Equal(2, SaveDataManager.GetInt("gdpr_reminder_checks", 0));
		}

		[Fact]
		public void BootShowsThePopupOnceAndItsCloseAppliesTheAnswer()
		{
			Boot(DE);
			Resume();
			// A resume must not open a second popup, and the reminder is refused while the popup
			// is open.
			Assert.Single(Canvas.Cast<Transform>(), child => child.name == "PopUpGDPR(Clone)");
			Assert.False(Manager.TryShowGDPRReminder(true));
			Click(POPUP + "Accept/Tick");
			Click(POPUP + "Accept/Ok");
			// Tick and Ok alone do not give ads consent yet; closing the Revoke page applies the
			// answer.
			Assert.False(m_ads);
			Click(POPUP + "Revoke/Close");
			Assert.True(m_ads && !AppsFlyer.TrackingDisabled);
		}

		[Fact]
		public void ConsentPopupTickOkRevokeLinksAndNoThanks()
		{
			Boot(DE);
			Engine.Platform = RuntimePlatform.IPhonePlayer;
			// Ok cannot be clicked before Tick is pressed.
			Assert.False(Engine.Click("Canvas/" + POPUP + "Accept/Ok"));
			Click(POPUP + "Texts/Link(Clone)");
			Assert.Equal("https://example.com/partners", Engine.OpenedUrls.Last());
			Click(POPUP + "Accept/Tick");
			Click(POPUP + "Accept/Ok");
			Assert.True(Agreed);
			// The sent record carries the same time that was saved for the agreement.
			Assert.Equal("consented@" + SaveDataManager.GetLong("time_agreed_", "1", 0), Sent("1"));
			Assert.Contains("Body: \"" + TextManager.Get("GDPR.RevokeIOS"), Engine.Show());
			Assert.True(Active(POPUP + "Revoke") && !Active(POPUP + "Texts/Link"));

			Boot(DE);
			// No Thanks saves the answer as 0, not as missing, and closes the popup.
			Click(POPUP + "NoThanks");
			Assert.Equal(0, SaveDataManager.GetInt("agreed_", "1", -1));
			Assert.False(Active("PopUpGDPR(Clone)"));
		}

		[Fact]
		public void OneTapPopupPagesSaveAndPrivacyButton()
		{
			const string P = "PopUpGDPROneTap(Clone)/";
			Boot(DE, Gdpr("useOneTapGDPRPopUp", true));
			Assert.Contains("Welcome to The Game", Engine.Show());
			// LearnMore cannot be clicked until Policy has been pressed; the clicks then walk the
			// Details, Sure1, Sure2 and Sharing pages before saving.
			Assert.False(Engine.Click("Canvas/" + P + "Opening/LearnMore"));
			Click(P + "Opening/Policy");
			Click(P + "Opening/LearnMore");
			Assert.Contains("The Game and your data", Engine.Show());
			Click(P + "Details/Support");
			Click(P + "Sure1/Understand");
			Click(P + "Sure2/Fix");
			Click(P + "Sharing/Toggle");
			Click(P + "PrivacyPolicy");
			Assert.Equal(Settings.privacyPolicyLink, Engine.OpenedUrls.Last());
			Click(P + "Sharing/Save");
			Assert.True(Agreed && m_ads);
			Assert.StartsWith("consented@", Sent("privacyPolicy_1"));

			GameRun.Load("Prefabs/GDPRPrivacyButton");
			Click("GDPRPrivacyButton(Clone)");
			Assert.True(Active("PopUpGDPRPrivacy(Clone)"));
		}

		[Fact]
		public void PrivacyPopupStartsFromTheAnswerAndRefusesAfterTwoPages()
		{
			const string P = "PopUpGDPRPrivacy(Clone)/";
			Boot(DE, Answered);
			GameRun.Load("Prefabs/GDPRPrivacyButton");
			// With an answer already saved the privacy button stays inactive.
			Assert.False(Active("GDPRPrivacyButton(Clone)"));
			GameRun.Load("Prefabs/Popups/PopUpGDPRPrivacy");
			Assert.True(Active(P + "Main/Toggle/On"));
			// Switching the toggle off takes the refusal through Sure1 and Sure2; Fix on Sure1
			// goes back to Main, so Confirm is pressed a second time.
			Click(P + "Main/Toggle");
			Click(P + "Main/Confirm");
			Click(P + "Sure1/Fix");
			Click(P + "Main/Confirm");
			Click(P + "Sure1/Understand");
			Click(P + "Sure2/Understand");
			Assert.False(Agreed || m_ads);
			Assert.StartsWith("refused@", Sent("1"));
			Resume();
			// The refusal stays in force after a resume.
			Assert.False(m_ads);

			GameRun.Load("Prefabs/Popups/PopUpGDPRPrivacy");
			Assert.True(Active(P + "Main/Toggle/Off"));
			Click(P + "PrivacyPolicy");
			Assert.Equal(Settings.privacyPolicyLink, Engine.OpenedUrls.Last());
			// Switching back on confirms straight away, with no Sure pages.
			Click(P + "Main/Toggle");
			Click(P + "Main/Confirm");
			Assert.True(Agreed && m_ads);
		}

		[Fact]
		public void ReminderWidgetAndPopupOpenPrivacyAndClose()
		{
			Boot(DE, Answered);
			Manager.TryShowGDPRReminder(true);
			// The widget sits at the top by default (anchorMin.y 1) and is gone after 5.5 seconds;
			// with the top setting off it sits at the bottom (anchorMin.y 0).
			Assert.Equal(1f, ((RectTransform)Canvas.Find(WIDGET)).anchorMin.y);
			Engine.Run(5.5f);
			Assert.False(Active(WIDGET));

			Settings.isReminderLocationTopOfScreen = false;
			Manager.TryShowGDPRReminder(true);
			Assert.Equal(0f, ((RectTransform)Canvas.Find(WIDGET)).anchorMin.y);
			Click(WIDGET + "/Privacy");
			Engine.Run(0.5f);
			Assert.True(Active("PopUpGDPRPrivacy(Clone)") && !Active(WIDGET));

			Manager.TryShowGDPRReminder(true);
			// With the middle setting the reminder opens as a popup instead of the widget, and its
			// Privacy button adds a second privacy popup beside the one already open.
			Settings.isReminderLocationMiddleOfScreen = true;
			Manager.TryShowGDPRReminder(true);
			Engine.Run(0.5f);
			Assert.False(Active(WIDGET));
			Click("PopUpGDPRReminder(Clone)/Privacy");
			Assert.Equal(2, Canvas.Cast<Transform>().Count(child => child.name == "PopUpGDPRPrivacy(Clone)"));
		}

		[Fact]
		public void AReminderIntervalUnderOneShowsNoReminderAndBootGoesOn()
		{
			// The last setup step caches the welcome postcard, so Main(Clone) being active shows
			// that boot went on past the reminder.
			Boot(DE, () => { Answered(); Gdpr("showGDPRReminderEveryX", 0)(); GameRun.CachePostcard("postcards/welcome"); });
			Assert.False(Active(WIDGET));
			// The postcard is the last boot step.
			Assert.True(Active("Main(Clone)"));
		}

		[Fact]
		public void UnknownRegionCountsAsInside()
		{
			// No LANG at all is treated as inside the region: the popup is shown and ads consent
			// is not given.
			Boot(null);
			Assert.True(Active("PopUpGDPR(Clone)"));
			Assert.False(m_ads);
		}

		[Fact]
		public void DeviceConsentStoredOnceRestampedOnChange()
		{
			// The device consent is stored once with a positive time; a resume with no change
			// keeps that time, while turning tracking on stores the agreement again with a later
			// time.
			Boot(DE, () => Engine.TrackingEnabled = false);
			long first = SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0);
			Assert.True(first > 0);
			Resume();
			Assert.Equal(first, SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0));
			Engine.TrackingEnabled = true;
			Resume();
			Assert.True(SaveDataManager.GetBool("agreed_", GDPRManager.DEVICE_CONSENT, false));
			Assert.True(SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0) > first);
		}

		[Fact]
		public void RecordSyncSendsNewerOrMissingAnswersAdminRevokeClears()
		{
			// A refusal older than the local answer (1000 against 5000) sends the local answer
			// once; a newer one (9000) sends nothing; a missing record sends once; admin_revoked
			// clears the agreement, the ads consent and the saved time.
			Boot(DE, Answered);
			Assert.Equal(1, Sends("refused", 1000));
			Assert.Equal("consented@5000", Sent("1"));
			Assert.Equal(0, Sends("refused", 9000));
			Assert.Equal(1, Sends(null, 0));
			Assert.Equal(0, Sends("admin_revoked", 9000));
			Assert.False(Agreed || m_ads);
			Assert.Equal(0, SaveDataManager.GetLong("time_agreed_", "1", -1));
		}

		/// <summary>
		/// A null status leaves the record's consents unset; the result is how many
		/// "UpdateGDPRAgreed 1: True" messages SetConsentRecord caused.
		/// </summary>
		private int Sends(string status, long deviceTime)
		{
			GDPRConsentRecord record = new GDPRConsentRecord();
			if (status != null)
			{
				record.consents = new[] { new GDPRConsent { consentID = "1", status = status, deviceTime = deviceTime } };
			}
			int before = m_sent;
			Manager.SetConsentRecord(record);
			return m_sent - before;
		}

		[Fact]
		public void ReminderOnEveryThirdCheckForcingUncounted()
		{
			// Boot is check 1 and the first resume check 2 with no widget; the second resume,
			// check 3, shows it. The forced call is not counted and the unforced one makes 4.
			Boot(DE, Answered);
			Resume();
			Assert.False(Active(WIDGET));
			Resume();
			Assert.True(Active(WIDGET));
			Assert.True(Manager.TryShowGDPRReminder(true));
			Assert.False(Manager.TryShowGDPRReminder());
			Assert.Equal(4, SaveDataManager.GetInt("gdpr_reminder_checks", 0));
		}
	}
}
