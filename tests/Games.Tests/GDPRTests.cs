// GDPR consent from boot: the manager, its three popups and the reminder, on the stand-in server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Ads;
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
	public class GDPRTests : IDisposable
	{
		private const string DE = "de_DE.UTF-8";
		private const string WIDGET = "GDPRReminderWidget(Clone)";
		private readonly string m_lang = Environment.GetEnvironmentVariable("LANG");
		private readonly List<string> m_log = new List<string>();

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("LANG", m_lang);
		}

		private string Boot(string lang, Action setup = null)
		{
			Environment.SetEnvironmentVariable("LANG", lang);
			string folder = GameRun.NewDevice();
			Application.logMessageReceived += (message, stack, type) => m_log.Add(message);
			setup?.Invoke();
			GameRun.Boot();
			return folder;
		}

		private static void Answered()
		{
			SaveDataManager.SetBool("agreed_", "1", true);
			SaveDataManager.SetLong("time_agreed_", "1", 5000);
		}

		private static Action Gdpr(string key, object value)
		{
			return () =>
			{
				Hashtable settings = Backend.Documents("GameSettings")[0];
				((Hashtable)settings["gdpr"])[key] = value;
				Backend.Add("GameSettings", JsonSerializer.Serialize(settings));
			};
		}

		private static GDPRManager Manager => MonoSingleton<GDPRManager>.Instance;
		private static GameSettings.GDPR Settings => MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().gdpr;
		private static Transform Canvas => MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().transform;
		private static bool Active(string path) => Canvas.Find(path) != null && Canvas.Find(path).gameObject.activeInHierarchy;
		private static bool Agreed => SaveDataManager.GetBool("agreed_", "1", false);

		private static void Click(string path)
		{
			Assert.True(Engine.Click("Canvas/" + path), path);
			Engine.Frame();
		}

		private static void Resume()
		{
			Engine.Pause(true);
			Engine.Pause(false);
			Engine.Run(0.5f);
		}

		private static string ServerStatus(string consentID)
		{
			Engine.Frame();
			foreach (Hashtable consent in (ArrayList)Backend.Documents("GDPRConsentRecord")[0]["consents"])
			{
				if ((string)consent["consentID"] == consentID)
				{
					return consent["status"] + "@" + consent["deviceTime"];
				}
			}
			return null;
		}

		[Fact]
		public void ConsentFollowsRegionTrackingAndAnswerAndIsReadAgainOnResume()
		{
			Boot("en_US.UTF-8");
			Assert.False(Active("PopUpGDPR(Clone)"));
			Assert.True(AdNetwork.GetConsent());

			Boot(DE, Answered);
			Assert.True(AdNetwork.GetConsent() && Analytics.enabled && !AppsFlyer.TrackingDisabled);
			Engine.TrackingEnabled = false;
			Resume();
			Assert.False(AdNetwork.GetConsent() || Analytics.enabled || !AppsFlyer.TrackingStopped);
			Assert.Equal(2, SaveDataManager.GetInt("gdpr_reminder_checks", 0));
		}

		[Fact]
		public void BootShowsTheConsentPopupOnceAndItsCloseAppliesTheAnswer()
		{
			Boot(DE);
			Resume();
			Assert.Single(Engine.Show().Split('\n'), line => line.Trim() == "PopUpGDPR(Clone)");
			Assert.False(Manager.TryShowGDPRReminder(true));
			Click("PopUpGDPR(Clone)/Accept/Tick");
			Click("PopUpGDPR(Clone)/Accept/Ok");
			Assert.False(AdNetwork.GetConsent());
			Click("PopUpGDPR(Clone)/Revoke/Close");
			Assert.True(AdNetwork.GetConsent() && !AppsFlyer.TrackingDisabled);
			Assert.False(Active("PopUpGDPR(Clone)"));
		}

		[Fact]
		public void ConsentPopupTickOkRevokeTextLinksAndNoThanks()
		{
			Boot(DE);
			Engine.Platform = RuntimePlatform.IPhonePlayer;
			Assert.False(Engine.Click("Canvas/PopUpGDPR(Clone)/Accept/Ok"));
			Click("PopUpGDPR(Clone)/Texts/Link(Clone)");
			Assert.Equal("https://example.com/partners", Engine.OpenedUrls.Last());
			Click("PopUpGDPR(Clone)/Accept/Tick");
			Click("PopUpGDPR(Clone)/Accept/Ok");
			Assert.True(Agreed);
			Assert.Equal("consented@" + SaveDataManager.GetLong("time_agreed_", "1", 0), ServerStatus("1"));
			Assert.Equal(TextManager.Get("GDPR.RevokeIOS"), Canvas.Find("PopUpGDPR(Clone)/Texts/Body").GetComponent<UnityEngine.UI.Text>().text);
			Assert.True(Active("PopUpGDPR(Clone)/Revoke") && !Active("PopUpGDPR(Clone)/Texts/Link"));

			Boot(DE);
			Click("PopUpGDPR(Clone)/NoThanks");
			Assert.Equal(0, SaveDataManager.GetInt("agreed_", "1", -1));
			Assert.False(Active("PopUpGDPR(Clone)"));
		}

		[Fact]
		public void OneTapPopupTogglesPagesSharingSaveAndPrivacyButton()
		{
			const string P = "PopUpGDPROneTap(Clone)/";
			Boot(DE, Gdpr("useOneTapGDPRPopUp", true));
			Assert.Contains("Welcome to The Game", Engine.Show());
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
			Assert.True(Agreed && AdNetwork.GetConsent());
			Assert.StartsWith("consented@", ServerStatus("privacyPolicy_1"));
			Assert.False(Active("PopUpGDPROneTap(Clone)"));

			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GDPRPrivacyButton"), Canvas);
			Click("GDPRPrivacyButton(Clone)");
			Assert.True(Active("PopUpGDPRPrivacy(Clone)"));
		}

		[Fact]
		public void PrivacyPopupStartsFromTheStoredAnswerAndRefusesAfterTwoPages()
		{
			const string P = "PopUpGDPRPrivacy(Clone)/";
			Boot(DE, Answered);
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GDPRPrivacyButton"), Canvas);
			Engine.Frame();
			Assert.False(Active("GDPRPrivacyButton(Clone)"));
			PopupBase.ShowPopup<UI.Popups.PopUpGDPRPrivacy>(UI.Popups.PopUpGDPRPrivacy.PREFAB_NAME);
			Assert.True(Active(P + "Main/Toggle/On"));
			Click(P + "Main/Toggle");
			Click(P + "Main/Confirm");
			Click(P + "Sure1/Fix");
			Click(P + "Main/Confirm");
			Click(P + "Sure1/Understand");
			Click(P + "Sure2/Understand");
			Assert.False(Agreed);
			Assert.StartsWith("refused@", ServerStatus("1"));
			Assert.False(Active("PopUpGDPRPrivacy(Clone)"));

			PopupBase.ShowPopup<UI.Popups.PopUpGDPRPrivacy>(UI.Popups.PopUpGDPRPrivacy.PREFAB_NAME);
			Assert.True(Active(P + "Main/Toggle/Off"));
			Click(P + "PrivacyPolicy");
			Assert.Equal(Settings.privacyPolicyLink, Engine.OpenedUrls.Last());
			Click(P + "Main/Toggle");
			Click(P + "Main/Confirm");
			Assert.True(Agreed);
		}

		[Fact]
		public void ReminderWidgetAndPopupPlaceOpenPrivacyAndClose()
		{
			Boot(DE, Answered);
			Assert.True(Manager.TryShowGDPRReminder(true));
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
			Settings.isReminderLocationMiddleOfScreen = true;
			Manager.TryShowGDPRReminder(true);
			Engine.Run(0.5f);
			Assert.False(Active(WIDGET));
			Click("PopUpGDPRReminder(Clone)/Privacy");
			Assert.Equal(2, Canvas.Cast<Transform>().Count(child => child.name == "PopUpGDPRPrivacy(Clone)"));
			Assert.False(Active("PopUpGDPRReminder(Clone)"));
		}

		[Fact]
		public void UnknownRegionCountsAsInside()
		{
			Boot(null);
			Assert.True(Active("PopUpGDPR(Clone)"));
			Assert.False(AdNetwork.GetConsent());
		}

		[Fact]
		public void DeviceConsentIsStoredOnceAndRestampedOnChange()
		{
			Boot(DE, () => Engine.TrackingEnabled = false);
			long first = SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0);
			Assert.True(first > 0);
			Thread.Sleep(5);
			Resume();
			Assert.Equal(first, SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0));
			Engine.TrackingEnabled = true;
			Resume();
			Assert.True(SaveDataManager.GetBool("agreed_", GDPRManager.DEVICE_CONSENT, false));
			Assert.True(SaveDataManager.GetLong("time_agreed_", GDPRManager.DEVICE_CONSENT, 0) > first);
		}

		[Fact]
		public void ConsentRecordSendsNewerOrMissingAnswersAndAdminRevokeClearsTheAnswer()
		{
			string folder = Boot(DE, Answered);
			Assert.Equal(1, Sends("refused", 1000));
			Assert.Equal(0, Sends("refused", 9000));
			Assert.Equal(1, Sends(null, 0));

			// The answer sent above, revoked on the server and read back by the next boot's GetPlayer.
			Assert.Equal("consented@5000", ServerStatus("1"));
			Hashtable record = Backend.Documents("GDPRConsentRecord")[0];
			foreach (Hashtable consent in (ArrayList)record["consents"])
			{
				consent["status"] = "admin_revoked";
			}
			Backend.Add("GDPRConsentRecord", JsonSerializer.Serialize(record));
			GameRun.Restart(folder);
			GameRun.Boot();
			Assert.False(Agreed || AdNetwork.GetConsent());
			Assert.Equal(0, SaveDataManager.GetLong("time_agreed_", "1", -1));
		}

		private int Sends(string status, long deviceTime)
		{
			GDPRConsentRecord record = new GDPRConsentRecord();
			if (status != null)
			{
				record.consents = new[] { new GDPRConsent { consentID = "1", status = status, deviceTime = deviceTime } };
			}
			int start = m_log.Count;
			Manager.SetConsentRecord(record);
			return m_log.Skip(start).Count(line => line.Contains("UpdateGDPRAgreed 1: True"));
		}

		[Fact]
		public void ReminderComesOnEveryThirdCheckAndForcingDoesNotCount()
		{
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
