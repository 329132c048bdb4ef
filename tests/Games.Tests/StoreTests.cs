// The store: products and purchases, the subscription button and popup, special offer, force upgrade.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Utils;
using Kanga;
using Kanga.Market;
using Kanga.StandIn;
using KangaObjects;
using UI.Popups;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Result = Kanga.Market.ProductManager.PurchaseResult;

namespace Games.Tests
{
	public class StoreTests : IDisposable
	{
		private const string POPUP = "Canvas/PopUpSubscription(Clone)";
		private const string OFFER = "Canvas/SpecialOfferPopup(Clone)";
		private readonly string m_device;
		private readonly TextWriter m_console = Console.Out;
		private readonly StringWriter m_out = new StringWriter();

		/// <summary>
		/// The popup shows once a session (a static flag): each test, and each Next, is a new session.
		/// </summary>
		private class Session : PopUpSubscription
		{
			public static void Begin()
			{
				s_shownThisSession = false;
			}

			public static bool Next()
			{
				Engine.Pause(true);
				Engine.Pause(false);
				Begin();
				return CheckShouldShow();
			}
		}

		public StoreTests()
		{
			m_device = GameRun.NewDevice();
			Session.Begin();
			Console.SetOut(m_out);
		}

		public void Dispose()
		{
			Console.SetOut(m_console);
			Store.AppStore.SetPays(false);
		}

		private static GameSettings.SubscriptionSettings Settings()
		{
			return GameSettingsManager.Instance.GetGameSettings().subscriptionSettings;
		}

		private static void ServerSetting(string key, object value)
		{
			Hashtable settings = Backend.Documents("GameSettings")[0];
			((Hashtable)settings["subscriptionSettings"])[key] = value;
			Backend.Add("GameSettings", JSON.JsonEncode(settings));
		}

		private static void InstalledAt(DateTime localTime)
		{
			SaveDataManager.SetLong("use_stats_install_time", new DateTimeOffset(localTime).ToUnixTimeMilliseconds());
		}

		private static void Click(string path)
		{
			Assert.True(Engine.Click(path), path);
			Engine.Run(0.2f);
		}

		private static bool Shows(string name)
		{
			return Engine.Show().Contains(name);
		}

		private static SpecialOfferPopup ShowOffer(string oldProductCode, Action<int> callback = null)
		{
			SpecialOfferPopup popup = PopupBase.ShowPopup<SpecialOfferPopup>(SpecialOfferPopup.PREFAB_NAME, callback);
			popup.Initialise(new ProductSpecialOffer { objectID = "offer1", productCode = "coins_pack_offer", oldProductCode = oldProductCode, title = "Sale", previousPricingDescriptor = "Was", currentPricingDescriptor = "Now" }, null);
			return popup;
		}

		[Fact]
		public void ProductsAreFetchedAtBoot()
		{
			int fetched = 0;
			MarketEvents.MarketEvent count = () => fetched++;
			MarketEvents.ProductsFetched += count;
			GameRun.Boot();
			MarketEvents.ProductsFetched -= count;
			ProductManager products = ProductManager.Instance;
			Assert.Equal(1, fetched);
			Assert.Equal("$2.99", products.GetProductFromProductCode("no_ads").localizedPrice);
			Assert.Equal("coins_pack", products.GetProductWithClientID("coins_pack").productCode);
			Assert.Equal("sub_weekly", products.GetSubscriptionProductID());
			Engine.Platform = RuntimePlatform.Android;
			Assert.Equal("sub_weekly_android", products.GetSubscriptionProductID());
		}

		[Fact]
		public void SubscriptionsFollowThePlatformFlagsAndUseStatsCount()
		{
			GameRun.Boot();
			Settings().subscriptionEnabledAndroid = false;
			Assert.True(SubscriptionManager.Instance.GetSubscriptionEnabled());
			Engine.Platform = RuntimePlatform.Android;
			Assert.False(SubscriptionManager.Instance.GetSubscriptionEnabled());

			Engine.Pause(true);
			Engine.Pause(false);
			GameRun.Restart(m_device);
			GameRun.Boot();
			UseStatsManager stats = UseStatsManager.Instance;
			Assert.Equal(new long[] { 2, 3, 0 }, new[] { stats.GetNumberOfBoots(), stats.GetNumberOfSessions(), stats.NumberOfDaysSinceInstallIgnoringTime() });
			InstalledAt(DateTime.Today.AddMinutes(-1));
			Assert.Equal(1, stats.NumberOfDaysSinceInstallIgnoringTime());
		}

		[Fact]
		public void SubscriptionButtonOpensThePopupThatBuysAndCloses()
		{
			GameRun.Boot();
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/SubscriptionButton"), UI.ScreenManager.Instance.GetCanvas().transform);
			Click("Canvas/SubscriptionButton(Clone)");
			Assert.Contains("Analytics: vip_pressed location=main_menu", m_out.ToString());
			string shown = Engine.Show();
			Assert.Contains("Price: \"3 days free, then $4.99\"", shown);
			Assert.Contains("SmallPrint: \"Payment is charged", shown);
			Assert.Contains("Terms: \"Privacy policy, Terms of use >\"", shown);
			Click(POPUP + "/Terms");
			Assert.Contains("https://legal.example.com/standin-game/terms", Engine.OpenedUrls);

			Click(POPUP + "/Subscribe");
			Assert.Contains("Purchase sub_weekly: CANCELLED", m_out.ToString());
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click(POPUP + "/Subscribe");
			Click("Canvas/PopUpNoConnection(Clone)/Close");
			Click(POPUP + "/Close");
			Assert.False(Shows("PopUpNoConnection") || Shows("PopUpSubscription"));

			Engine.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Store.AppStore.SetPays(true);
			Click("Canvas/SubscriptionButton(Clone)");
			Click(POPUP + "/Subscribe");
			Assert.False(Shows("PopUpSubscription"));
			Assert.True(ProductManager.Instance.HasPurchasedSubscription());
		}

		[Fact]
		public void BootShowsThePopupEverySessionWhenBootsUntilShowIsZero()
		{
			ServerSetting("bootsUntilShow", 0);
			GameRun.Boot();
			Assert.True(Shows("PopUpSubscription(Clone)"));
			Assert.False(PopUpSubscription.CheckShouldShow());
			Assert.True(Session.Next());
			Assert.Equal(2, SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0));
		}

		[Fact]
		public void CheckShouldShowCountsBootsUntilShowLoopsOnlyWhenOnAndWaitsForTheDays()
		{
			GameRun.Boot();
			bool[] shown = { PopUpSubscription.CheckShouldShow(), Session.Next(), Session.Next(), PopUpSubscription.CheckShouldShow(), Session.Next(), Session.Next(), Session.Next() };
			Assert.Equal(new[] { false, false, true, false, false, false, true }, shown);
			Settings().loopBootsUntilShow = false;
			Assert.Equal(new[] { false, false, false }, new[] { Session.Next(), Session.Next(), Session.Next() });

			Settings().loopBootsUntilShow = true;
			Settings().showSubscriptionButtonAfterXDays = 1;
			Assert.False(PopUpSubscription.CheckShouldShow());
			InstalledAt(DateTime.Today.AddDays(-1));
			Assert.True(PopUpSubscription.CheckShouldShow());
			Assert.Equal(3, SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0));
		}

		[Theory]
		[InlineData(17, "DailyCoins DoubleXP AllSkins NoAds")]
		[InlineData(24, "NoAds AllSkins DailyCoins DoubleXP")]
		public void ListOrderPicksAPermutationAndOneBeyondTheCountKeepsThePrefabOrder(int listOrder, string rows)
		{
			GameRun.Boot();
			Settings().listOrder = listOrder;
			PopUpSubscription popup = PopupBase.ShowPopup<PopUpSubscription>(PopUpSubscription.PREFAB_NAME);
			Engine.Frame();
			Assert.Equal(rows, string.Join(" ", popup.transform.Find("Benefits").Cast<Transform>().Select(row => row.name)));
		}

		[Fact]
		public void SubscriptionButtonShowsFromTheSetDaysSinceInstall()
		{
			ServerSetting("showSubscriptionButtonAfterXDays", 3);
			GameRun.Boot();
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/SubscriptionButton"), UI.ScreenManager.Instance.GetCanvas().transform);
			List<bool> shown = new List<bool> { Shows("SubscriptionButton") };
			foreach (int days in new[] { 2, 3 })
			{
				InstalledAt(DateTime.Today.AddDays(-days));
				GameSettingsManager.Instance.RequestGameSettings();
				Engine.Run(0.2f);
				shown.Add(Shows("SubscriptionButton"));
			}
			Assert.Equal(new[] { false, false, true }, shown);
		}

		[Fact]
		public void SpecialOfferKeepsItsBookkeepingShowsThePricesAndBuys()
		{
			GameRun.Boot();
			int closedWith = -1;
			List<Result> results = new List<Result>();
			SpecialOfferEvents.SpecialOfferPurchasedEvent note = (product, result) => results.Add(result);
			SpecialOfferEvents.SpecialOfferPurchased += note;
			ShowOffer("coins_pack", status => closedWith = status);
			Assert.Equal(1, SaveDataManager.GetInt("repeat_shown_count", "offer1", 0));
			Assert.Equal(1, SaveDataManager.GetInt("repeat_cooldown_boots_at_last_shown", "offer1", 0));
			string shown = Engine.Show();
			Assert.Contains("Title: \"Sale\"", shown);
			Assert.Contains("OldPrice: \"$9.99\"\n    OldPriceDescriptor: \"Was\"", shown);
			Assert.Contains("Label: \"Now $4.99\"", shown);

			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click(OFFER + "/Buy");
			Assert.True(Shows("PopUpNoConnection(Clone)"));
			Engine.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Click(OFFER + "/Buy");
			Store.AppStore.SetPays(true);
			Click(OFFER + "/Buy");
			SpecialOfferEvents.SpecialOfferPurchased -= note;
			Assert.Equal(new[] { Result.CANCELLED, Result.SUCCESS }, results);
			Assert.Equal(PopupBase.PopupCloseStatus.INVOKE_BUTTON, closedWith);
			Assert.False(Shows("SpecialOfferPopup"));

			ShowOffer("coins_pack");
			Click(OFFER + "/Close");
			Assert.False(Shows("SpecialOfferPopup"));
		}

		[Fact]
		public void SpecialOfferHidesTheOldPriceWithoutAnOldProduct()
		{
			GameRun.Boot();
			ShowOffer("");
			Assert.False(Shows("OldPrice"));
			Store.AppStore.SetPays(true);
			Click(OFFER + "/Buy");
			Assert.False(Shows("SpecialOfferPopup"));
		}

		[Fact]
		public void OnlyAPaidPurchaseGoesThroughPurchaseServerWhoseAnswerDecides()
		{
			GameRun.Boot();
			List<string> results = new List<string>();
			foreach (string code in new[] { "sub_weekly", "sub_weekly", "coins_pack", "no_ads" })
			{
				Store.AppStore.SetPays(results.Count > 0);
				Engine.InternetReachability = code == "no_ads" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				ProductManager.Instance.BuyProduct(code, (product, result) => results.Add(code + " " + result));
				Engine.Run(0.2f);
			}
			Assert.Equal(new[] { "sub_weekly CANCELLED", "sub_weekly SUCCESS", "coins_pack SUCCESS", "no_ads FAILED" }, results);
			Assert.Equal(new object[] { true, false }, Backend.Documents("Purchase").Select(purchase => purchase["subscription"]));
			Assert.True(ProductManager.Instance.HasPurchasedSubscription());
			Assert.False(ProductManager.Instance.HasPurchasedNoAds());
		}

		[Fact]
		public void ForceUpgradePopupSendsItsAnalyticsAndOpensTheStore()
		{
			GameRun.Boot();
			PopupBase.ShowPopup<PopupForceUpgrade>(PopupForceUpgrade.PREFAB_NAME);
			Assert.Contains("Analytics: forced_upgrade_popup", m_out.ToString());
			Click("Canvas/ForceUpgradePopup(Clone)/Upgrade");
			Assert.Equal(new[] { "http://store-link.example/upgrade" }, Engine.OpenedUrls);
		}
	}
}
