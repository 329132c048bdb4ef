// Ads from boot: AdsManager, cross-promotion locations, slot, interstitial, banner, ads debug page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core.Ads;
using Core.Audio;
using Core.Events;
using Core.Utils;
using Kanga;
using Kanga.Market;
using Kanga.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	public class AdsTests : IDisposable
	{
		private const string POPUP = "Canvas/CrossPromoInterstitial(Clone)";
		private const string CLOSE = POPUP + "/X";
		private const string BANNER = "Canvas/CrossPromotionBanner(Clone)";
		private static readonly string[] URL = { "https://store.example.com/promo-game" };
		private readonly TextWriter m_console = Console.Out;
		private readonly StringWriter m_out = new StringWriter();

		public AdsTests()
		{
			Console.SetOut(m_out);
		}

		public void Dispose()
		{
			Console.SetOut(m_console);
		}

		private void Logged(string text) => Assert.Contains(text, m_out.ToString());

		private static void NewBoot(bool close = false, Action before = null)
		{
			GameRun.NewDevice();
			before?.Invoke();
			Boot(close);
		}

		// Each run of the game is a new process: the boot interstitial is tried once a process.
		private static void Boot(bool close = false)
		{
			typeof(CrossPromotionInterstitialPopup).GetField("s_bootCrossPromoInterstititalRequested", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			GameRun.Boot();
			if (close)
			{
				Click(CLOSE);
			}
		}

		private static void SetBoot(string key, object value)
		{
			Hashtable document = Backend.Documents("CrossPromotionLocationData").Find(d => (string)d["location"] == "boot");
			document[key] = value;
			Backend.Add("CrossPromotionLocationData", JSON.JsonEncode(document));
		}

		private static Hashtable Ad(string name, bool image, int timer, int loops, string video = null) => new Hashtable { { "name", name }, { "image", image ? "file://Kanga/Media/promo.png" : null }, { "video", video }, { "timer", timer }, { "loopCount", loops } };

		private static void Click(string path)
		{
			Assert.True(Engine.Click(path));
			Engine.Frame();
		}

		private static bool Shown(string path)
		{
			Engine.Frame();
			return Engine.Show().Contains(path.Substring(7) + "\n");
		}

		private static AdsManager Manager => AdsManager.Instance;

		private static void ShownAgo(long seconds) => SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITITAL_SHOWN_TIMESTAMP, Date.GetEpochTimeSeconds() - seconds);

		private static bool ShowInterstitial(long ago = 100)
		{
			ShownAgo(ago);
			Manager.GetInterstitialAdsProvider().ShowInterstitial("Level");
			return Shown(POPUP);
		}

		private static bool LoadBanner()
		{
			Manager.GetBannerAdsProvider().LoadBanner();
			return Shown(BANNER);
		}

		private static Texture Picture() => GameObject.FindObjectOfType<CrossPromotion>().GetComponentInChildren<RawImage>().texture;

		private static bool[] States() => new[] { AudioManager.Instance.MusicEnabled, AudioManager.Instance.SFXEnabled, Manager.AreBannerAdsEnabled() };

		[Fact]
		public void AdsManagerPlaysRewardedVideos()
		{
			NewBoot();
			List<string> events = new List<string>();
			AdEvents.AdEvent started = () => events.Add("started");
			AdEvents.AdStartedShow += started;
			AdEvents.AdShown += events.Add;
			var results = new List<AdsManager.VideoResult>();
			Manager.SetConsent(true);
			Manager.ShowUserRequestedAd(results.Add, "Shop");
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Assert.False(Manager.CanShowUserRequestedAd("Shop"));
			Manager.ShowUserRequestedAd(results.Add, "Shop");
			AdEvents.AdStartedShow -= started;
			AdEvents.AdShown -= events.Add;

			Assert.True(Ads.AdNetwork.GetConsent());
			Assert.Equal(new[] { AdsManager.VideoResult.Finished, AdsManager.VideoResult.FailedNoInternet }, results);
			Assert.Equal(new[] { "started", "Shop" }, events);
		}

		[Fact]
		public void LocationsFromServerKeepState()
		{
			NewBoot();
			CrossPromotionManager manager = CrossPromotionManager.Instance;

			Assert.Equal(60000, manager.GetLocationSettings("boot").GetIntParam("coolDown"));
			Assert.True(manager.GetLocationSettings("banner").Muted);
			Assert.Equal(3f, CrossPromotionManager.MaxWaitTime);
			Assert.False(SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, "boot", true));
			Assert.Equal(1, SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_INDEX, "boot", 0));
		}

		[Fact]
		public void SlotPlaysVideoThenImageAndOpensUrl()
		{
			NewBoot();
			Assert.IsType<RenderTexture>(Picture());
			Click(CLOSE);
			ShowInterstitial();
			Engine.Run(0.1f);
			Assert.EndsWith("promo.png", Picture().name);
			Click(POPUP + "/Visual");

			Assert.False(Shown(POPUP));
			Assert.Equal(URL, Engine.OpenedUrls);
			Logged("ellavio_intersitial_clicked name=PromoImage location=Level");
		}

		[Fact]
		public void BootInterstitialClosesWithItsAnalytics()
		{
			NewBoot();
			Click(CLOSE);

			Assert.False(Shown(POPUP));
			Logged("ellavio_intersitial_displayed name=PromoVideo location=boot");
			Logged("ellavio_intersitial_closed name=PromoVideo location=boot");
		}

		[Fact]
		public void AMissingNextVideoLetsTheCurrentAdPlayAndFallsBackToItsImage()
		{
			NewBoot(false, () => SetBoot("ads", new ArrayList { Ad("A", false, 3000, 0, "file://Kanga/Media/promo.mp4"), Ad("Gone", true, 3000, 0, "file://Kanga/Media/gone.mp4") }));
			Assert.IsType<RenderTexture>(Picture());
			Click(CLOSE);
			ShowInterstitial();
			Engine.Run(3.5f);
			Assert.EndsWith("promo.png", Picture().name);
		}

		[Fact]
		public void BannerPlaysOneAdAndOpensUrl()
		{
			NewBoot(true);
			Assert.True(LoadBanner());
			Engine.Frame();
			Click(BANNER + "/Visual");
			Engine.Run(5.2f);
			Assert.False(Shown(BANNER));
			// With adsBetween 1 the second load shows the banner again.
			LoadBanner();
			Assert.True(LoadBanner());
			Engine.InternetReachability = NetworkReachability.NotReachable;

			Assert.False(Shown(BANNER));
			Assert.Equal(URL, Engine.OpenedUrls);
			Logged("Play AUDIO_SFX_CONFIRM");
			Logged("ellavio_banner_clicked name=PromoBanner");
		}

		[Fact]
		public void AdsDebugPageReachesProviders()
		{
			NewBoot(true);
			AdsDebugPage page = new GameObject("Ads").AddComponent<AdsDebugPage>();
			page.LoadBanner();
			Assert.True(Shown(BANNER));
			page.DestroyBanner();
			Assert.False(Shown(BANNER) || Manager.AreBannerAdsEnabled());
			ShownAgo(100);
			page.ShowInterstitial();
			Assert.True(Shown(POPUP) && Manager.IsCrossPromotionInterstitialActive());
			Click(CLOSE);
			Assert.False(Manager.IsCrossPromotionInterstitialActive());
			page.ShowReward();

			Logged("Ads: rewarded video Debug shown");
		}

		[Fact]
		public void LoopBumpEmptyAndNegativeLoop()
		{
			NewBoot(true, () => SetBoot("ads", new ArrayList { Ad("A", true, 1000, 1), Ad("E", false, 2000, 0), Ad("B", true, 1000, -1) }));
			GameObject slot = UnityEngine.Object.Instantiate((GameObject)Resources.Load(CrossPromotionBanner.PREFAB_NAME), null);
			slot.GetComponent<CrossPromotionBanner>().enabled = false;
			CrossPromotion promotion = slot.GetComponent<CrossPromotion>();
			List<string> played = new List<string>();
			promotion.Initialize("boot");
			promotion.PlayAd(() => played.Add(promotion.GetCurrentAdAnalyticName()));
			Engine.Run(3f);
			Assert.Equal("A A", string.Join(" ", played));
			Assert.False(slot.transform.Find("Visual").gameObject.activeSelf);
			Engine.Run(1.6f);
			Assert.Equal("A A E", string.Join(" ", played));
			Engine.Run(3f);
			Assert.Equal("A A E B B B", string.Join(" ", played));
		}

		[Fact]
		public void BootsAndAdsBetweenCounters()
		{
			string device = GameRun.NewDevice();
			List<bool> shown = new List<bool>();
			for (int boot = 0; boot < 3; boot++)
			{
				GameRun.Restart(device);
				Boot();
				shown.Add(Shown(POPUP));
			}
			Assert.Equal(new[] { true, false, true }, shown);
			Click(CLOSE);
			Assert.Equal(new[] { true, false, false, true }, new[] { ShowInterstitial() && Engine.Click(CLOSE), ShowInterstitial(), ShowInterstitial(), ShowInterstitial() });
			Click(CLOSE);
			Assert.Equal(new[] { true, false, true }, new[] { LoadBanner(), LoadBanner(), LoadBanner() });
		}

		[Fact]
		public void Cooldown()
		{
			NewBoot(true, () => SetBoot("adsBetween", 0));
			Assert.Equal(new[] { false, false, true }, new[] { ShowInterstitial(0), ShowInterstitial(59), ShowInterstitial(61) });
		}

		[Fact]
		public void NoAdsBlocksBannerAndInterstitial()
		{
			NewBoot(true);
			Store.AppStore.SetPays(true);
			ProductManager.Instance.BuyProduct("no_ads", (product, result) => Assert.Equal(ProductManager.PurchaseResult.SUCCESS, result));
			Engine.Run(0.2f);
			Store.AppStore.SetPays(false);
			m_out.GetStringBuilder().Clear();

			Assert.False(ShowInterstitial() || LoadBanner());
			Assert.DoesNotContain("Ads:", m_out.ToString());
		}

		[Fact]
		public void StatesPutBackOnClose()
		{
			NewBoot(false, () =>
			{
				SaveDataManager.SetBool("audio_music_enabled", false);
				Manager.EnableBannerAds(false);
			});
			Assert.Equal(new[] { false, false, false }, States());
			Click(CLOSE);
			Assert.Equal(new[] { false, true, false }, States());

			NewBoot(false, () => SetBoot("ads", new ArrayList { Ad("E", false, 1000, 0) }));
			Assert.False(Shown(POPUP));
			Assert.Equal(new[] { true, true, true }, States());
		}
	}
}
