// Ads from boot: AdsManager, the cross-promotion locations, slot, interstitial and banner, the ads debug page.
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
		private const string BANNER = "Canvas/CrossPromotionBanner(Clone)";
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

		/// <summary>
		/// Each run of the game is a new process, and the boot interstitial is tried once a process.
		/// </summary>
		private static void Boot(bool closePopup = false)
		{
			typeof(CrossPromotionInterstitialPopup).GetField("s_bootCrossPromoInterstititalRequested", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			GameRun.Boot();
			if (closePopup)
			{
				Click(POPUP + "/X");
			}
		}

		private static void SetBoot(string key, object value)
		{
			Hashtable document = Backend.Documents("CrossPromotionLocationData").Find(d => (string)d["location"] == "boot");
			document[key] = value;
			Backend.Add("CrossPromotionLocationData", JSON.JsonEncode(document));
		}

		private static Hashtable Ad(string name, bool image, int timer, int loopCount)
		{
			return new Hashtable { { "name", name }, { "image", image ? "file://Kanga/Media/promo.png" : null }, { "timer", timer }, { "loopCount", loopCount } };
		}

		private static void Click(string path)
		{
			Assert.True(Engine.Click(path), path);
			Engine.Frame();
		}

		private static bool Shown(string path)
		{
			Engine.Frame();
			return Engine.Show().Contains(path.Substring(7) + "\n");
		}

		private static bool ShowInterstitial(long shownSecondsAgo = 100)
		{
			SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITITAL_SHOWN_TIMESTAMP, Date.GetEpochTimeSeconds() - shownSecondsAgo);
			AdsManager.Instance.GetInterstitialAdsProvider().ShowInterstitial("Level");
			return Shown(POPUP);
		}

		private static bool LoadBanner()
		{
			AdsManager.Instance.GetBannerAdsProvider().LoadBanner();
			return Shown(BANNER);
		}

		private static bool[] States()
		{
			return new[] { AudioManager.Instance.MusicEnabled, AudioManager.Instance.SFXEnabled, AdsManager.Instance.AreBannerAdsEnabled() };
		}

		[Fact]
		public void AdsManagerPlaysRewardedVideosAndTellsWhenAdsGo()
		{
			GameRun.NewDevice();
			Boot();
			List<string> events = new List<string>();
			AdEvents.AdEvent started = () => events.Add("started");
			AdEvents.AdLocationEvent shown = location => events.Add(location);
			AdEvents.AdsAvailabilityEvent available = value => events.Add("available " + value);
			AdEvents.AdStartedShow += started;
			AdEvents.AdShown += shown;
			AdEvents.AdsAvailability += available;
			List<AdsManager.VideoResult> results = new List<AdsManager.VideoResult>();
			AdsManager.Instance.SetConsent(true);
			AdsManager.Instance.ShowUserRequestedAd(results.Add, "Shop");
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Engine.Frame();
			Assert.False(AdsManager.Instance.CanShowUserRequestedAd("Shop"));
			AdsManager.Instance.ShowUserRequestedAd(results.Add, "Shop");
			AdEvents.AdStartedShow -= started;
			AdEvents.AdShown -= shown;
			AdEvents.AdsAvailability -= available;

			Assert.True(Ads.AdNetwork.GetConsent());
			Assert.Equal(new[] { AdsManager.VideoResult.Finished, AdsManager.VideoResult.FailedNoInternet }, results);
			Assert.Equal(new[] { "started", "Shop", "available False" }, events);
		}

		[Fact]
		public void LocationsComeFromTheServerAndKeepTheirStateInSaveData()
		{
			GameRun.NewDevice();
			Boot();
			CrossPromotionLocation boot = CrossPromotionManager.Instance.GetLocationSettings("boot");

			Assert.Equal(60000, boot.GetIntParam("coolDown"));
			Assert.True(CrossPromotionManager.Instance.GetLocationSettings("banner").Muted);
			Assert.Equal(3f, CrossPromotionManager.MaxWaitTime);
			Assert.True(File.Exists(new Uri(boot.GetVideoPath()).LocalPath));
			Assert.False(SaveDataManager.GetBool(BucketCrossPromotion.CROSSPROMO_BOOT_FIRST, "boot", true));
			// The boot interstitial played the first ad, so the next show starts at the second.
			Assert.Equal(1, SaveDataManager.GetInt(BucketCrossPromotion.PROMOTION_INDEX, "boot", 0));
		}

		[Fact]
		public void InterstitialPlaysTheVideoThenTheImageAdAndOpensItsUrl()
		{
			GameRun.NewDevice();
			Boot();
			Assert.IsType<RenderTexture>(GameObject.FindObjectOfType<CrossPromotion>().GetComponentInChildren<RawImage>().texture);
			Click(POPUP + "/X");
			ShowInterstitial();
			Assert.EndsWith("promo.png", GameObject.FindObjectOfType<CrossPromotion>().GetComponentInChildren<RawImage>().texture.name);
			Click(POPUP + "/Visual");

			Assert.False(Shown(POPUP));
			Assert.Equal(new[] { "https://store.example.com/promo-game" }, Engine.OpenedUrls);
			Assert.Contains("Analytics: ellavio_intersitial_clicked name=PromoImage location=Level", m_out.ToString());
		}

		[Fact]
		public void BootInterstitialTurnsSoundAndBannersOffUntilItsXClosesIt()
		{
			GameRun.NewDevice();
			Boot();
			Assert.Equal(new[] { false, false, false }, States());
			Click(POPUP + "/X");

			Assert.False(Shown(POPUP));
			Assert.Equal(new[] { true, true, true }, States());
			Assert.Contains("Analytics: ellavio_intersitial_displayed name=PromoVideo location=boot", m_out.ToString());
			Assert.Contains("Analytics: ellavio_intersitial_closed name=PromoVideo location=boot", m_out.ToString());
		}

		[Fact]
		public void BannerPlaysOneAdOpensItsUrlAndGoesWithTheAds()
		{
			GameRun.NewDevice();
			Boot(true);
			Assert.True(LoadBanner());
			Engine.Frame();
			Click(BANNER + "/Visual");
			Engine.Run(5.2f);
			Assert.False(Shown(BANNER));
			Assert.False(LoadBanner());
			Assert.True(LoadBanner());
			Engine.InternetReachability = NetworkReachability.NotReachable;

			Assert.False(Shown(BANNER));
			Assert.Equal(new[] { "https://store.example.com/promo-game" }, Engine.OpenedUrls);
			Assert.Contains("Play AUDIO_SFX_CONFIRM", m_out.ToString());
			Assert.Contains("Analytics: ellavio_banner_clicked name=PromoBanner", m_out.ToString());
		}

		[Fact]
		public void AdsDebugPageButtonsReachTheProviders()
		{
			GameRun.NewDevice();
			Boot(true);
			AdsDebugPage page = new GameObject("Ads").AddComponent<AdsDebugPage>();
			page.LoadBanner();
			Assert.True(Shown(BANNER));
			page.DestroyBanner();
			Assert.False(Shown(BANNER) || AdsManager.Instance.AreBannerAdsEnabled());
			SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITITAL_SHOWN_TIMESTAMP, 0);
			page.ShowInterstitial();
			Assert.True(Shown(POPUP) && AdsManager.Instance.IsCrossPromotionInterstitialActive());
			Click(POPUP + "/X");
			Assert.False(AdsManager.Instance.IsCrossPromotionInterstitialActive());
			page.ShowReward();

			Assert.Contains("Ads: rewarded video Debug shown", m_out.ToString());
		}

		[Fact]
		public void SlotLoopsThenBumpsWaitsOutAnEmptyAdAndRepeatsANegativeLoop()
		{
			GameRun.NewDevice();
			SetBoot("ads", new ArrayList { Ad("A", true, 1000, 1), Ad("E", false, 2000, 0), Ad("B", true, 1000, -1) });
			Boot(true);
			GameObject slot = UnityEngine.Object.Instantiate((GameObject)Resources.Load(CrossPromotionBanner.PREFAB_NAME), UI.ScreenManager.Instance.GetCanvas().transform);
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
		public void BootsBetweenSkipsBootsAndAdsBetweenCountsOtherAds()
		{
			string device = GameRun.NewDevice();
			List<bool> shown = new List<bool>();
			for (int boot = 0; boot < 3; boot++)
			{
				Engine.Reset(device);
				Backend.Reset();
				Boot();
				shown.Add(Shown(POPUP));
			}
			Assert.Equal(new[] { true, false, true }, shown);
			Click(POPUP + "/X");
			Assert.Equal(new[] { true, false, false, true }, new[] { ShowInterstitial() && Engine.Click(POPUP + "/X"), ShowInterstitial(), ShowInterstitial(), ShowInterstitial() });
			Assert.Equal(new[] { true, false, true }, new[] { LoadBanner(), LoadBanner(), LoadBanner() });
		}

		[Fact]
		public void CooldownIsTheLocationsMillisecondsAgainstTheShownSecond()
		{
			GameRun.NewDevice();
			SetBoot("adsBetween", 0);
			Boot(true);
			Assert.Equal(new[] { false, false, true }, new[] { ShowInterstitial(0), ShowInterstitial(59), ShowInterstitial(61) });
		}

		private class NoAdsBought : Products
		{
			public override bool HasPurchasedNoAds()
			{
				return true;
			}
		}

		[Fact]
		public void NoAdsPurchaseBlocksBannerAndInterstitial()
		{
			GameRun.NewDevice();
			Boot(true);
			typeof(ProductManager).GetField("m_gameProducts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ProductManager.Instance, new NoAdsBought());
			m_out.GetStringBuilder().Clear();

			Assert.False(ShowInterstitial() || LoadBanner());
			Assert.DoesNotContain("Ads:", m_out.ToString());
		}

		[Fact]
		public void SoundAndBannerStatesComeBackOnCloseAlsoAnEarlyOne()
		{
			GameRun.NewDevice();
			SaveDataManager.SetBool("audio_music_enabled", false);
			AdsManager.Instance.EnableBannerAds(false);
			Boot(true);
			Assert.Equal(new[] { false, true, false }, States());

			GameRun.NewDevice();
			SetBoot("ads", new ArrayList { Ad("E", false, 1000, 0) });
			Boot();
			Assert.False(Shown(POPUP));
			Assert.Equal(new[] { true, true, true }, States());
		}
	}
}
