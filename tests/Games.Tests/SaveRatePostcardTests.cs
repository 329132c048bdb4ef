// Save data, the rate-app prompt, postcards and the notification badge.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.Notifications;
using Core.Utils;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using T = MenuObserver.Triggers;

namespace Games.Tests
{
	public class SaveRatePostcardTests
	{
		private class Recorder : MenuObserver.IDelegate
		{
			public List<object> notified = new List<object>();
			public void Notify(object data) { notified.Add(data); }
		}

		private static object Saved(string file, string key) => ((Hashtable)JSON.JsonDecode(File.ReadAllText(Path.Combine(Application.persistentDataPath, file))))[key];

		private static void Fire(params (T trigger, int value)[] fired)
		{
			foreach ((T trigger, int value) in fired)
			{
				MenuObserver.Instance.FireTrigger(trigger, value);
			}
		}

		private static int RatePrompts() => ScreenManager.Instance.GetCanvas().GetComponentsInChildren<UI.Popups.PopupRateApp>().Length;

		private static Postcard[] Postcards() => ScreenManager.Instance.GetCanvas().GetComponentsInChildren<Postcard>();

		private static Recorder Register(params MenuObserver.Interest[] interests)
		{
			Recorder recorder = new Recorder();
			MenuObserver.Instance.RegisterInterests(new MenuObserver.Observer { observerInterface = recorder, interests = interests });
			return recorder;
		}

		[Fact]
		public void SaveDataKeepsKeysInTheirBucketFilesAndReadsThemBack()
		{
			string folder = GameRun.NewDevice();
			// BucketSubscriptions.TIMES_SHOWN_AUTO is stored in BUCKET_SUBSCRIPTIONS.json, as the
			// first assertion below reads back from disk.
			SaveDataManager.SetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 3);
			// A key that no bucket claims is written to BUCKET_DEFAULT.json. 1L << 40 is
			// 1,099,511,627,776, which is larger than an int, so reading it back shows the full
			// long was kept.
			SaveDataManager.SetLong("no_bucket_names_this", 1L << 40);
			SaveDataManager.SetLong("agreed_", "2", 42);
			// Save(true) writes the files before Saved reads them from disk, so these assertions
			// check the files and not the values held in memory.
			SaveDataManager.Instance.Save(true);

			Assert.Equal(3, Saved("BUCKET_SUBSCRIPTIONS.json", BucketSubscriptions.TIMES_SHOWN_AUTO));
			Assert.Equal(1L << 40, Saved("BUCKET_DEFAULT.json", "no_bucket_names_this"));
			// After the restart, every value must come back from the files in the folder. The
			// two-part key "agreed_" with "2" reads 42, and "3", which was never set, returns its
			// default of -1.
			GameRun.Restart(folder);
			Assert.Equal(3, SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0));
			Assert.Equal(1L << 40, SaveDataManager.GetLong("no_bucket_names_this", 0));
			Assert.Equal(new long[] { 42, -1 }, new[] { SaveDataManager.GetLong("agreed_", "2", 0), SaveDataManager.GetLong("agreed_", "3", -1) });
		}

		[Fact]
		public void RatePromptOpensOnTheTriggersAndItsButtonsWaitOrOpenTheStore()
		{
			const string RATE = "Canvas/PopupRateApp(Clone)/";
			string folder = GameRun.NewDevice();
			GameRun.Boot();
			GameRun.Restart(folder);
			GameRun.Boot();
			// Two boots on one folder leave the saved count of sessions since "not now" at 2.
			Assert.Equal(2, Saved("rate_app_settings.txt", "SESSIONS_SINCE_RATING_NOT_NOW"));

			// The session triggers fired before registration were replayed.
			Fire((T.TIMES_HIGHSCORE_BEATEN, 2), (T.COMPLETED_CHALLENGE, 2));
			// Click returns whether the path was found. The frame after it lets the closed popup
			// leave the canvas before the prompts are counted.
			Assert.True(Engine.Click(RATE + "NotNow"));
			Engine.Frame();
			Assert.Equal(0, RatePrompts());
			// Pressing Not Now writes the count back to 0 in the saved file.
			Assert.Equal(0, Saved("rate_app_settings.txt", "SESSIONS_SINCE_RATING_NOT_NOW"));

			// All four groups fire again at new values, so a fresh prompt is open for the Rate
			// button.
			Fire((T.SESSIONS_SINCE_UPDATE, 2), (T.SESSIONS_SINCE_RATING_NOT_NOW, 2), (T.TIMES_HIGHSCORE_BEATEN, 3), (T.COMPLETED_CHALLENGE, 3));
			Engine.OpenedUrls.Clear();
			// The platform is set before the click, so the store link opened is the Android one.
			Engine.Platform = RuntimePlatform.Android;
			Assert.True(Engine.Click(RATE + "Rate"));
			Assert.Equal(new[] { "https://store.example.com/android/standin-game" }, Engine.OpenedUrls);

			GameRun.Restart(folder);
			// The reviewed and positive flags survive the restart, and the saved count now reads
			// 1.
			Assert.True(RateAppManager.Instance.IsAppReviewed() && RateAppManager.Instance.IsRatedPositive());
			Assert.Equal(1, Saved("rate_app_settings.txt", "SESSIONS_SINCE_RATING_NOT_NOW"));
		}

		[Fact]
		public void ThePromptIsDueOnlyWhenAllFourGroupsTriggered()
		{
			GameRun.NewDevice();
			GameRun.Boot();
			// Both session counts are 1, below the threshold of 2.
			Fire((T.TIMES_HIGHSCORE_BEATEN, 2), (T.COMPLETED_CHALLENGE, 2), (T.SESSIONS_SINCE_UPDATE, 2));
			// The prompt waits until the fourth group fires as well.
			Assert.Equal(0, RatePrompts());
			Fire((T.SESSIONS_SINCE_RATING_NOT_NOW, 2));
			Assert.Equal(1, RatePrompts());
			// Raising only three groups to 3 opens nothing more. The fourth at 3 then opens a
			// second prompt, while the first is still on the canvas.
			Fire((T.TIMES_HIGHSCORE_BEATEN, 3), (T.COMPLETED_CHALLENGE, 3), (T.SESSIONS_SINCE_UPDATE, 3));
			Assert.Equal(1, RatePrompts());
			Fire((T.SESSIONS_SINCE_RATING_NOT_NOW, 3));
			Assert.Equal(2, RatePrompts());
		}

		[Fact]
		public void OperatorsAndMinusOneMatchingAny()
		{
			GameRun.NewDevice();
			// ">=" maps to EQUAL, as the fourth element shows.
			Assert.Equal(new[] { Operator.EQUAL, Operator.LESSTHAN, Operator.GREATER, Operator.EQUAL },
				Array.ConvertAll(new[] { "==", "<", ">", ">=" }, MenuObserver.GetOperatorFromString));

			// Each interest is on the same trigger and ScreenID.NONE and differs only in operator,
			// value and data. A value of -1 matches any fired value.
			Func<Operator, int, string, MenuObserver.Interest> on = (op, value, data) => MenuObserver.GenerateInterest(ScreenID.NONE, T.TIMES_HIGHSCORE_BEATEN, op, value, data);
			Recorder recorder = Register(on(Operator.EQUAL, 3, "=3"), on(Operator.LESSTHAN, 3, "<3"), on(Operator.GREATER, 3, ">3"), on(Operator.LESSTHAN, -1, "any"));
			Fire((T.TIMES_HIGHSCORE_BEATEN, 2), (T.TIMES_HIGHSCORE_BEATEN, 3), (T.TIMES_HIGHSCORE_BEATEN, 4));
			// Each fired value notifies the one matching operator first and "any" second, in
			// registration order. For example, 2 gives "<3" then "any".
			Assert.Equal(new object[] { "<3", "any", "=3", "any", ">3", "any" }, recorder.notified);
		}

		[Fact]
		public void AnotherScreensInterestIsQueuedAndFiredOnce()
		{
			GameRun.NewDevice();
			// This value is fired before the observer registers.
			Fire((T.COMPLETED_CHALLENGE, 1));
			Recorder recorder = Register(MenuObserver.GenerateInterest(ScreenID.CustomiseScreen, T.COMPLETED_CHALLENGE, data: "challenge"));
			Fire((T.COMPLETED_CHALLENGE, 2));
			// The interest belongs to CustomiseScreen, so switching to NONE delivers nothing.
			MenuObserver.Instance.SetCurrentScreen(ScreenID.NONE);
			Assert.Empty(recorder.notified);
			MenuObserver.Instance.SetCurrentScreen(ScreenID.CustomiseScreen);
			MenuObserver.Instance.SetCurrentScreen(ScreenID.CustomiseScreen);
			// Only one notification arrives, although the trigger fired twice and the screen was
			// set to CustomiseScreen twice.
			Assert.Equal(new object[] { "challenge" }, recorder.notified);
		}

		[Fact]
		public void TheBootPostcardShowsOnceContinueDeletesItsBundleAndItStaysSeenAfterARestart()
		{
			string folder = GameRun.NewDevice();
			// The bundle is copied to where a download of that server path would be cached, before
			// Boot looks for it.
			string cached = GameRun.CachePostcard("postcards/welcome");
			GameRun.Boot();
			Assert.Single(Postcards());
			Assert.True(Engine.Click("Canvas/Main(Clone)/Continue"));
			Engine.Frame();
			Assert.Empty(Postcards());
			// Continue removes the postcard and deletes its cached bundle.
			Assert.False(File.Exists(cached));

			GameRun.Restart(folder);
			GameRun.CachePostcard("postcards/welcome");
			// The bundle is cached again, but the postcard is not shown a second time; its seen
			// state is read back from the folder.
			GameRun.Boot();
			Assert.Empty(Postcards());
		}

		[Fact]
		public void OnlyAPostcardInsideItsWindowAtItsLocationOrAnyShows()
		{
			GameRun.NewDevice();
			long now = Date.GetEpochTimeMills();
			// name, location, window from now (ms); a wrongly eligible one would show first.
			string[] cases = { "soon AFTER_PLAY 60000 120000", "over AFTER_PLAY -120000 -1", "boot BOOT -60000 60000", "any ANY -60000 60000" };
			Dictionary<string, string> cached = new Dictionary<string, string>();
			foreach (string line in cases)
			{
				string[] c = line.Split(' ');
				cached[c[0]] = GameRun.CachePostcard(c[0]);
				// The window is now plus the offsets in milliseconds. For example, "over" runs
				// from two minutes ago to 1 ms ago, and "soon" opens in one minute.
				Kanga.StandIn.Backend.Add("PostcardData", "{\"unityAssetBundleURL\":\"" + c[0] + "\",\"location\":\"" + c[1] + "\",\"periodStart\":" + (now + long.Parse(c[2])) + ",\"periodEnd\":" + (now + long.Parse(c[3])) + "}");
			}
			GameRun.Boot();
			// The postcard shown at boot is dismissed first, so the count below sees only what
			// AFTER_PLAY shows.
			Postcards()[0].OnContinuePressed();
			Engine.Frame();

			PostcardManager.Instance.TryToShowMessage(PostcardManager.Location.AFTER_PLAY, ScreenManager.Instance.GetCanvas().transform);
			// Assert.Single returns the one postcard so it can be continued. Only the "any" bundle
			// is then gone.
			Assert.Single(Postcards()).OnContinuePressed();
			Assert.False(File.Exists(cached["any"]));
			Assert.True(File.Exists(cached["soon"]) && File.Exists(cached["over"]) && File.Exists(cached["boot"]));
		}

		[Fact]
		public void TheCellsBadgeShowsWhileItsItemIsAnnouncedAndNotCleared()
		{
			GameRun.NewDevice();
			GameRun.Boot();
			// Announced before the screen first opens.
			NotificationEvents.SendAddLocalNotificationEvent("hat_cap", "inventory");
			UI.ScreenManager.Instance.PushScreen("CustomiseScreen", false);
			Engine.Frame();
			Transform cells = UI.ScreenManager.Instance.GetCanvas().transform.Find("CustomiseScreen(Clone)/Scroll/Grid/Category(Clone)/Cells");
			GameObject badge = cells.Find("hat_cap/Notification/Badge").gameObject;
			// An item announced before the cells were built still lights its badge when they are
			// built.
			Assert.True(badge.activeSelf);
			Assert.False(cells.Find("hat_none/Notification/Badge").gameObject.activeSelf);
			NotificationEvents.SendClearNotificationsLocationEvent("inventory");
			// Clearing the location hides the badge, and announcing a different item leaves it
			// off.
			Assert.False(badge.activeSelf);
			NotificationEvents.SendAddLocalNotificationEvent("hat_crown", "inventory");
			Assert.False(badge.activeSelf);
			// A cell configured with no item keeps its badge's notifications.
			cells.Find("hat_cap").GetComponent<InventoryItemCellBase>().Config(null);
			NotificationEvents.SendAddLocalNotificationEvent("hat_cap", "inventory");
			Assert.True(badge.activeSelf);
		}
	}
}
