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
		private class CountingRateApp : RateAppManager
		{
			public int prompts;

			public override void SendShowRateAppEvent()
			{
				prompts++;
			}
		}

		private class Recorder : MenuObserver.IDelegate
		{
			public List<object> notified = new List<object>();

			public void Notify(object data)
			{
				notified.Add(data);
			}
		}

		private static void Restart(string folder)
		{
			Engine.Reset(folder);
			Kanga.StandIn.Backend.Reset();
		}

		private static Hashtable ReadJson(string folder, string file)
		{
			return (Hashtable)JSON.JsonDecode(File.ReadAllText(Path.Combine(folder, file)));
		}

		private static Postcard[] Postcards()
		{
			return MonoSingleton<ScreenManager>.Instance.GetCanvas().GetComponentsInChildren<Postcard>();
		}

		private static void Register(Recorder recorder, params MenuObserver.Interest[] interests)
		{
			MenuObserver.Observer observer = new MenuObserver.Observer();
			observer.observerInterface = recorder;
			observer.interests = interests;
			MenuObserver.Instance.RegisterInterests(observer);
		}

		[Fact]
		public void SaveDataKeepsEachKeyInItsBucketFileAndReadsItBackOnTheNextStart()
		{
			string folder = GameRun.NewDevice();
			SaveDataManager.SetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 3);
			SaveDataManager.SetLong("no_bucket_names_this", 1L << 40);
			MonoSingleton<SaveDataManager>.Instance.Save(true);

			Assert.Equal(3, ReadJson(folder, "BUCKET_SUBSCRIPTIONS.json")[BucketSubscriptions.TIMES_SHOWN_AUTO]);
			Assert.True(ReadJson(folder, "BUCKET_DEFAULT.json").ContainsKey("no_bucket_names_this"));
			Restart(folder);
			Assert.Equal(3, SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0));
			Assert.Equal(1L << 40, SaveDataManager.GetLong("no_bucket_names_this", 0));
		}

		[Fact]
		public void AKeyRegisteredByTwoBucketsThrows()
		{
			Dictionary<string, BucketBase> keys = new Dictionary<string, BucketBase>();
			new BucketPostcards().AddKeys(keys);
			Assert.Throws<ArgumentException>(() => new BucketPostcards().AddKeys(keys));
		}

		[Fact]
		public void SubKeysAreKeptApartUnderTheirKeyAndReloaded()
		{
			string folder = GameRun.NewDevice();
			SaveDataManager.SetBool("agreed_", "1", true);
			SaveDataManager.SetLong("agreed_", "2", 42);
			Restart(folder);
			Assert.True(SaveDataManager.GetBool("agreed_", "1", false));
			Assert.Equal(42, SaveDataManager.GetLong("agreed_", "2", 0));
			Assert.Equal(-1, SaveDataManager.GetInt("agreed_", "3", -1));
			Assert.Equal(-1, SaveDataManager.GetInt("agreed_", -1));
		}

		[Fact]
		public void RateAppCountsSessionsPromptsOnceAllGroupsTriggeredAndKeepsItsFlags()
		{
			string folder = GameRun.NewDevice();
			GameRun.Boot();
			Restart(folder);
			CountingRateApp rate = new GameObject("RateApp").AddComponent<CountingRateApp>();
			GameRun.Boot();
			Assert.Equal(2, ReadJson(folder, "rate_app_settings.txt")["SESSIONS_SINCE_RATING_NOT_NOW"]);

			// Both session triggers fired before registration and were replayed to it.
			MenuObserver.Instance.FireTrigger(T.TIMES_HIGHSCORE_BEATEN, 2);
			Assert.Equal(0, rate.prompts);
			MenuObserver.Instance.FireTrigger(T.COMPLETED_CHALLENGE, 2);
			Assert.Equal(1, rate.prompts);

			Engine.OpenedUrls.Clear();
			rate.GoToRateUsPage();
			Engine.Platform = RuntimePlatform.Android;
			rate.SetAppRatedPositiveNotNow();
			rate.OpenReview(null, null);
			Assert.Equal(new[] { "https://store.example.com/standin-game", "https://store.example.com/android/standin-game" }, Engine.OpenedUrls);

			Restart(folder);
			Assert.True(MonoSingleton<RateAppManager>.Instance.IsAppReviewed());
			Assert.True(MonoSingleton<RateAppManager>.Instance.IsRatedPositive());
			Assert.Equal(1, ReadJson(folder, "rate_app_settings.txt")["SESSIONS_SINCE_RATING_NOT_NOW"]);
		}

		[Fact]
		public void ThePromptIsDueOnlyWhenAllFourGroupsTriggeredAndThenNeedsAFullNewRound()
		{
			GameRun.NewDevice();
			CountingRateApp rate = new GameObject("RateApp").AddComponent<CountingRateApp>();
			GameRun.Boot();
			// First session: both session counts are 1, below the server's threshold of 2.
			MenuObserver.Instance.FireTrigger(T.TIMES_HIGHSCORE_BEATEN, 2);
			MenuObserver.Instance.FireTrigger(T.COMPLETED_CHALLENGE, 2);
			MenuObserver.Instance.FireTrigger(T.SESSIONS_SINCE_UPDATE, 2);
			Assert.Equal(0, rate.prompts);
			MenuObserver.Instance.FireTrigger(T.SESSIONS_SINCE_RATING_NOT_NOW, 2);
			Assert.Equal(1, rate.prompts);

			MenuObserver.Instance.FireTrigger(T.TIMES_HIGHSCORE_BEATEN, 3);
			MenuObserver.Instance.FireTrigger(T.COMPLETED_CHALLENGE, 3);
			MenuObserver.Instance.FireTrigger(T.SESSIONS_SINCE_UPDATE, 3);
			Assert.Equal(1, rate.prompts);
			MenuObserver.Instance.FireTrigger(T.SESSIONS_SINCE_RATING_NOT_NOW, 3);
			Assert.Equal(2, rate.prompts);
		}

		[Fact]
		public void MenuObserverOperatorsAndMinusOneMatchingAnyValue()
		{
			GameRun.NewDevice();
			Assert.Equal(Operator.EQUAL, MenuObserver.GetOperatorFromString("=="));
			Assert.Equal(Operator.LESSTHAN, MenuObserver.GetOperatorFromString("<"));
			Assert.Equal(Operator.GREATER, MenuObserver.GetOperatorFromString(">"));
			Assert.Equal(Operator.EQUAL, MenuObserver.GetOperatorFromString(">="));

			Recorder recorder = new Recorder();
			Register(recorder,
				MenuObserver.GenerateInterest(ScreenID.NONE, T.TIMES_HIGHSCORE_BEATEN, Operator.EQUAL, 3, "=3"),
				MenuObserver.GenerateInterest(ScreenID.NONE, T.TIMES_HIGHSCORE_BEATEN, Operator.LESSTHAN, 3, "<3"),
				MenuObserver.GenerateInterest(ScreenID.NONE, T.TIMES_HIGHSCORE_BEATEN, Operator.GREATER, 3, ">3"),
				MenuObserver.GenerateInterest(ScreenID.NONE, T.TIMES_HIGHSCORE_BEATEN, Operator.LESSTHAN, -1, "any"));
			for (int value = 2; value <= 4; value++)
			{
				MenuObserver.Instance.FireTrigger(T.TIMES_HIGHSCORE_BEATEN, value);
			}
			Assert.Equal(new object[] { "<3", "any", "=3", "any", ">3", "any" }, recorder.notified);
		}

		[Fact]
		public void AnInterestForAnotherScreenIsQueuedOnceAndFiresWhenThatScreenIsCurrent()
		{
			GameRun.NewDevice();
			Recorder recorder = new Recorder();
			MenuObserver.Instance.FireTrigger(T.COMPLETED_CHALLENGE, 1);
			Register(recorder, MenuObserver.GenerateInterest(ScreenID.CustomiseScreen, T.COMPLETED_CHALLENGE, data: "challenge"));
			MenuObserver.Instance.FireTrigger(T.COMPLETED_CHALLENGE, 2);
			MenuObserver.Instance.SetCurrentScreen(ScreenID.Game);
			Assert.Empty(recorder.notified);
			MenuObserver.Instance.SetCurrentScreen(ScreenID.CustomiseScreen);
			MenuObserver.Instance.SetCurrentScreen(ScreenID.CustomiseScreen);
			Assert.Equal(new object[] { "challenge" }, recorder.notified);
		}

		[Fact]
		public void TheBootPostcardInItsWindowShowsAndContinueDeletesItsCachedBundle()
		{
			string folder = GameRun.NewDevice();
			string cached = GameRun.CachePostcard("postcards/welcome");
			GameRun.Boot();
			Assert.Single(Postcards());

			Assert.True(Engine.Click("Canvas/Main(Clone)/Continue"));
			Engine.Frame();
			Assert.Empty(Postcards());
			Assert.False(File.Exists(cached));
		}

		[Fact]
		public void OnlyAPostcardInsideItsWindowAtItsLocationOrAnyShows()
		{
			GameRun.NewDevice();
			long now = Date.GetEpochTimeMills();
			string[] cases = { "soon AFTER_PLAY 60000 120000", "over AFTER_PLAY -120000 -1", "boot BOOT -60000 60000", "any ANY -60000 60000" };
			Dictionary<string, string> cached = new Dictionary<string, string>();
			foreach (string line in cases)
			{
				string[] c = line.Split(' ');
				cached[c[0]] = GameRun.CachePostcard(c[0]);
				Kanga.StandIn.Backend.Add("PostcardData", "{\"unityAssetBundleURL\":\"" + c[0] + "\",\"location\":\"" + c[1] + "\",\"periodStart\":" + (now + long.Parse(c[2])) + ",\"periodEnd\":" + (now + long.Parse(c[3])) + "}");
			}
			GameRun.Boot();
			foreach (Postcard shown in Postcards())
			{
				shown.OnContinuePressed();
			}
			Engine.Frame();

			PostcardManager.Instance.TryToShowMessage(PostcardManager.Location.AFTER_PLAY, MonoSingleton<ScreenManager>.Instance.GetCanvas().transform);
			Postcard postcard = Assert.Single(Postcards());
			postcard.OnContinuePressed();
			Assert.False(File.Exists(cached["any"]));
			Assert.True(File.Exists(cached["soon"]) && File.Exists(cached["over"]) && File.Exists(cached["boot"]));
		}

		[Fact]
		public void ASeenPostcardStaysSeenAfterARestart()
		{
			string folder = GameRun.NewDevice();
			GameRun.Boot();
			Assert.Single(Postcards());
			Restart(folder);
			GameRun.CachePostcard("postcards/welcome");
			GameRun.Boot();
			Assert.Empty(Postcards());
		}

		[Fact]
		public void TheBadgeShowsWhileItsItemIsAnnouncedAndItsLocationNotCleared()
		{
			GameRun.NewDevice();
			GameObject widgetObject = new GameObject("Badged");
			GameObject badge = new GameObject("Badge");
			badge.transform.SetParent(widgetObject.transform, false);
			NotificationWidget widget = widgetObject.AddComponent<NotificationWidget>();
			widget.Configure(new[] { new Notification("hat_cap", "inventory") });
			Assert.False(badge.activeSelf);

			NotificationEvents.SendAddLocalNotificationEvent("hat_crown", "inventory");
			Assert.False(badge.activeSelf);
			// Announced while the widget is hidden (no widget listening), shown once it is back.
			widgetObject.SetActive(false);
			NotificationEvents.SendAddLocalNotificationEvent("hat_cap", "inventory");
			widgetObject.SetActive(true);
			Assert.True(badge.activeSelf);
			NotificationEvents.SendClearNotificationsLocationEvent("inventory");
			Assert.False(badge.activeSelf);
		}
	}
}
