// The store: products, subscription, special offer, force upgrade.
using System;
using System.Collections;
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

namespace Games.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test. The constructor gives each test a fresh device, a
	/// new session and captured console output, where the analytics lines appear. Dispose restores
	/// the console and stops the store from paying.
	/// </summary>
	public class StoreTests : IDisposable
	{
		private const string POPUP = "Canvas/PopUpSubscription(Clone)";
		private const string OFFER = "Canvas/SpecialOfferPopup(Clone)";
		private readonly TextWriter m_console = Console.Out;
		private readonly StringWriter m_out = new StringWriter();

		// Each test and each Next is a new session.
		private class Session : PopUpSubscription
		{
			public static void Begin()
			{
				// Clearing the shown-this-session flag lets CheckShouldShow decide again.
				s_shownThisSession = false;
			}

			public static bool Next()
			{
				// Pausing and resuming the engine counts as leaving and returning to the app,
				// before the flag is cleared and the check is asked.
				Engine.Pause(true);
				Engine.Pause(false);
				Begin();
				return CheckShouldShow();
			}
		}

		public StoreTests()
		{
			GameRun.NewDevice();
			Session.Begin();
			Console.SetOut(m_out);
		}

		public void Dispose()
		{
			Console.SetOut(m_console);
			Store.AppStore.SetPays(false);
		}

		private static GameSettings.SubscriptionSettings Settings() => GameSettingsManager.Instance.GetGameSettings().subscriptionSettings;

		private static void ServerSetting(string key, object value)
		{
			Hashtable settings = GameRun.Documents("GameSettings")[0];
			((Hashtable)settings["subscriptionSettings"])[key] = value;
			Backend.Add("GameSettings", JSON.JsonEncode(settings));
		}

		/// <summary>
		/// DateTime.Today has local kind, so the offset is the machine's, and the stored install
		/// time is in epoch milliseconds.
		/// </summary>
		private static void InstalledAt(DateTime localTime) => SaveDataManager.SetLong("use_stats_install_time", new DateTimeOffset(localTime).ToUnixTimeMilliseconds());

		private static void Click(string path)
		{
			Assert.True(Engine.Click(path));
			// The 0.2 s run lets the clicked button's work finish before the next step.
			Engine.Run(0.2f);
		}

		private static void Online(bool online) => Engine.InternetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

		private static bool Shows(string name) => Engine.Show().Contains(name);

		private static void ShowOffer(string oldProductCode, Action<int> callback)
		{
			ProductSpecialOffer offer = new ProductSpecialOffer { objectID = "o1", productCode = "coins_pack_offer", oldProductCode = oldProductCode, currentPricingDescriptor = "Now" };
			PopupBase.ShowPopup<SpecialOfferPopup>(SpecialOfferPopup.PREFAB_NAME, callback).Initialise(offer, null);
		}

		[Fact]
		public void ProductsAreFetchedAtBoot()
		{
			// The handler is removed right after Boot, so the count covers only the fetch at boot:
			// exactly one.
			int fetched = 0;
			MarketEvents.MarketEvent count = () => fetched++;
			MarketEvents.ProductsFetched += count;
			GameRun.Boot();
			MarketEvents.ProductsFetched -= count;
			ProductManager products = ProductManager.Instance;
			Assert.Equal(1, fetched);
			Assert.Equal("sub_weekly", products.GetSubscriptionProductID());
			Engine.Platform = RuntimePlatform.Android;
			// On Android the subscription ID gets the "_android" suffix.
			Assert.Equal("sub_weekly_android", products.GetSubscriptionProductID());
		}

		[Fact]
		public void AnOfflineStartKnowsTheLastAnsweredProducts()
		{
			GameRun.Boot();
			GameRun.Restart(Application.persistentDataPath);
			Online(false);
			// The second boot is offline, but the price still comes from the answer saved on the
			// first, online boot.
			GameRun.Boot();
			GameRun.Load("Prefabs/SubscriptionButton");
			Click("Canvas/SubscriptionButton(Clone)");
			Assert.Contains("Price: \"3 days free, then $4.99\"", Engine.Show());
		}

		[Fact]
		public void SubscriptionFlagsAndUseStats()
		{
			GameRun.Boot();
			// The Android flag turns subscriptions off only while the platform is Android.
			Settings().subscriptionEnabledAndroid = false;
			Assert.True(SubscriptionManager.Instance.GetSubscriptionEnabled());
			Engine.Platform = RuntimePlatform.Android;
			Assert.False(SubscriptionManager.Instance.GetSubscriptionEnabled());

			GameRun.Restart(Application.persistentDataPath);
			GameRun.Boot();
			UseStatsManager stats = UseStatsManager.Instance;
			// Two boots on one folder give 2 boots and 2 sessions. An install one minute before
			// today's midnight falls on yesterday, so the days count becomes 1 even though a
			// minute has passed.
			Assert.Equal(new long[] { 2, 2, 0 }, new[] { stats.GetNumberOfBoots(), stats.GetNumberOfSessions(), stats.NumberOfDaysSinceInstallIgnoringTime() });
			InstalledAt(DateTime.Today.AddMinutes(-1));
			Assert.Equal(1, stats.NumberOfDaysSinceInstallIgnoringTime());
		}

		[Fact]
		public void SubscriptionButtonAndPopup()
		{
			GameRun.Boot();
			GameRun.Load("Prefabs/SubscriptionButton");
			Click("Canvas/SubscriptionButton(Clone)");
			Assert.Contains("Analytics: vip_pressed location=main_menu", m_out.ToString());
			Assert.Contains("Price: \"3 days free, then $4.99\"\n    SmallPrint: \"Payment", Engine.Show());
			Click(POPUP + "/Terms");
			Assert.Contains("https://legal.example.com/standin-game/terms", Engine.OpenedUrls);

			// The first Subscribe goes through online. The second, offline, opens the
			// no-connection popup, which is closed before the subscription popup.
			Click(POPUP + "/Subscribe");
			Online(false);
			Click(POPUP + "/Subscribe");
			Click("Canvas/PopUpNoConnection(Clone)/Close");
			Click(POPUP + "/Close");
			Assert.False(Shows("PopUpNoConnection") || Shows("PopUpSubscription"));
		}

		[Fact]
		public void CheckShouldShowConditions()
		{
			ServerSetting("bootsUntilShow", 0);
			GameRun.Boot();
			Assert.True(Shows("PopUpSubscription(Clone)"));
			// With bootsUntilShow at 0 the popup shows at boot, but not again in the same session.
			Assert.False(Session.CheckShouldShow());
			Assert.True(Session.Next());
			Settings().bootsUntilShow = 3;
			bool[] shown = { Session.Next(), Session.CheckShouldShow(), Session.Next(), Session.Next(), Session.Next() };
			// With 3 sessions between shows, the popup shows on the first Next, skips two and
			// shows on the fourth. With looping off, it never shows again.
			Assert.Equal(new[] { true, false, false, false, true }, shown);
			Settings().loopBootsUntilShow = false;
			Assert.False(Session.Next() | Session.Next() | Session.Next());

			Settings().loopBootsUntilShow = true;
			Settings().showSubscriptionButtonAfterXDays = 1;
			Assert.False(Session.CheckShouldShow());
			InstalledAt(DateTime.Today.AddDays(-1));
			Assert.True(Session.CheckShouldShow());
			// The automatic shows are counted as five: the boot, three Next calls that returned
			// true, and the check just made.
			Assert.Equal(5, SaveDataManager.GetInt(BucketSubscriptions.TIMES_SHOWN_AUTO, 0));
		}

		[Theory]
		[InlineData(17, "DoubleXP DailyCoins NoAds AllSkins")]
		[InlineData(24, "NoAds AllSkins DailyCoins DoubleXP")]
		public void ListOrderPermutation(int listOrder, string rows)
		{
			GameRun.Boot();
			// Each listOrder picks one order of the four benefit rows, for example 17 gives
			// DoubleXP DailyCoins NoAds AllSkins.
			Settings().listOrder = listOrder;
			PopUpSubscription popup = PopupBase.ShowPopup<PopUpSubscription>(PopUpSubscription.PREFAB_NAME);
			Engine.Frame();
			Assert.Equal(rows, string.Join(" ", popup.transform.Find("Benefits").Cast<Transform>().Select(row => row.name)));
		}

		[Fact]
		public void ButtonShowsByDays()
		{
			ServerSetting("showSubscriptionButtonAfterXDays", 3);
			GameRun.Boot();
			InstalledAt(DateTime.Today.AddDays(-2));
			GameRun.Load("Prefabs/SubscriptionButton");
			Assert.False(Shows("SubscriptionButton"));
			InstalledAt(DateTime.Today.AddDays(-3));
			// An install three days back only shows the button once the settings are requested
			// again and their answer arrives.
			GameSettingsManager.Instance.RequestGameSettings();
			Engine.Run(0.2f);
			Assert.True(Shows("SubscriptionButton"));
		}

		[Fact]
		public void OfferPopup()
		{
			GameRun.Boot();
			int closedWith = -1;
			string results = "";
			SpecialOfferEvents.SpecialOfferPurchasedEvent note = (product, result) => results += result + " ";
			SpecialOfferEvents.SpecialOfferPurchased += note;
			ShowOffer("coins_pack", status => closedWith = status);
			// Showing the offer raises its shown count, kept under its objectID.
			Assert.Equal(1, SaveDataManager.GetInt("repeat_shown_count", "o1", 0));
			string shown = Engine.Show();
			Assert.Contains("OldPrice: \"$9.99\"", shown);
			Assert.Contains("Label: \"Now $4.99\"", shown);

			Online(false);
			// Offline, Buy opens the no-connection popup instead of buying.
			Click(OFFER + "/Buy");
			Assert.True(Shows("PopUpNoConnection(Clone)"));
			Online(true);
			Store.AppStore.SetPays(true);
			Click(OFFER + "/Buy");
			SpecialOfferEvents.SpecialOfferPurchased -= note;
			Assert.Equal("SUCCESS ", results);
			// A paid purchase reports SUCCESS and closes the popup with the INVOKE_BUTTON status.
			Assert.Equal(PopupBase.PopupCloseStatus.INVOKE_BUTTON, closedWith);
			Assert.False(Shows("SpecialOfferPopup"));

			ShowOffer("coins_pack", status => { });
			Click(OFFER + "/Close");
			Assert.False(Shows("SpecialOfferPopup"));
		}

		[Fact]
		public void OfferOldPriceHidden()
		{
			GameRun.Boot();
			ShowOffer("", status => { });
			Assert.False(Shows("OldPrice"));
		}

		[Fact]
		public void PurchaseUnpaidOrPaid()
		{
			GameRun.Boot();
			string results = "";
			foreach (string code in new[] { "sub_weekly", "sub_weekly", "coins_pack", "no_ads" })
			{
				// Only the first purchase runs while results is empty, so only that one is unpaid
				// and is cancelled. The no_ads purchase runs offline and fails.
				Store.AppStore.SetPays(results != "");
				Online(code != "no_ads");
				ProductManager.Instance.BuyProduct(code, (product, result) => results += result + " ");
				Engine.Run(0.2f);
			}
			Assert.Equal("CANCELLED SUCCESS SUCCESS FAILED ", results);
			Assert.Equal(new object[] { true, false }, GameRun.Documents("Purchase").Select(purchase => purchase["subscription"]));
			Assert.True(ProductManager.Instance.HasPurchasedSubscription());
			Assert.False(ProductManager.Instance.HasPurchasedNoAds());
		}

		[Fact]
		public void ForceUpgradePopup()
		{
			GameRun.Boot();
			PopupBase.ShowPopup<PopupForceUpgrade>(PopupForceUpgrade.PREFAB_NAME);
			Assert.Contains("Analytics: forced_upgrade_popup", m_out.ToString());
			Click("Canvas/ForceUpgradePopup(Clone)/Upgrade");
			// The Upgrade button opens only the upgrade store link.
			Assert.Equal(new[] { "http://store-link.example/upgrade" }, Engine.OpenedUrls);
		}
	}
}
