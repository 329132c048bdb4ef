// Ads from boot: AdsManager, cross-promotion locations, slot, interstitial, banner, ads debug page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core.Ads;
using Core.Audio;
using Core.Events;
using Core.Utils;
using Kanga.Market;
using Kanga.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test:
	/// console output is captured only while that test runs, and the previous writer is put back
	/// afterwards.
	/// </summary>
	public class AdsTests : IDisposable
	{
		private const string POPUP = "Canvas/CrossPromoInterstitial(Clone)";
		private const string CLOSE = POPUP + "/X";
		private const string BANNER = "Canvas/CrossPromotionBanner(Clone)";
		private static readonly string[] URL = { "https://store.example.com/promo-game" };
		private readonly TextWriter m_console = Console.Out;
		/// <summary>
		/// Collects everything written to the console during one test; Logged and the
		/// DoesNotContain checks search the whole of it.
		/// </summary>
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

		// No boot interstitial here (GameRun.NewDevice): the interstitials are shown by their calls.
		private static void NewBoot(Action before = null)
		{
			GameRun.NewDevice();
			before?.Invoke();
			GameRun.Boot();
		}

		/// <summary>
		/// Edits the cross-promotion document whose location is "boot" and stores the encoded
		/// result again under the same collection. It only takes effect when called from NewBoot's
		/// before action, ahead of boot.
		/// </summary>
		private static void SetBoot(string key, object value)
		{
			Hashtable document = GameRun.Documents("CrossPromotionLocationData").Find(d => (string)d["location"] == "boot");
			document[key] = value;
			Backend.Add("CrossPromotionLocationData", JSON.JsonEncode(document));
		}

		/// <summary>
		/// Builds one ad entry for the "ads" list of a location; with image false the "image" value
		/// is null, and without a video argument "video" is null as well.
		/// </summary>
		private static Hashtable Ad(string name, bool image, int timer, int loops, string video = null) => new Hashtable { { "name", name }, { "image", image ? "file://Kanga/Media/promo.png" : null }, { "video", video }, { "timer", timer }, { "loopCount", loops } };

		private static void Click(string path)
		{
			Assert.True(Engine.Click(path));
			Engine.Frame();
		}

		/// <summary>
		/// The frame runs first so that objects created or destroyed by the last call are
		/// reflected. Substring(7) drops the "Canvas/" prefix, and the trailing "\n" makes a line
		/// that ends in the path count: POPUP is looked for as "CrossPromoInterstitial(Clone)\n".
		/// </summary>
		private static bool Shown(string path)
		{
			Engine.Frame();
			return Engine.Show().Contains(path.Substring(7) + "\n");
		}

		private static AdsManager Manager => AdsManager.Instance;

		/// <summary>
		/// Backdates the saved time of the last interstitial, which drives the cooldown: in
		/// Cooldown, 59 seconds ago still blocks a show and 61 seconds ago allows it.
		/// </summary>
		private static void ShownAgo(long seconds) => SaveDataManager.SetLong(BucketCrossPromotion.INTERSTITIAL_SHOWN_TIMESTAMP, Date.GetEpochTimeSeconds() - seconds);

		/// <summary>
		/// The default of 100 seconds puts the last show past the cooldown, so only the other rules
		/// decide whether the popup appears.
		/// </summary>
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

		/// <summary>
		/// Under these tests this is a RenderTexture while a video ad plays and the image texture,
		/// whose name ends in "promo.png", for an image ad.
		/// </summary>
		private static Texture Picture() => GameObject.FindObjectOfType<CrossPromotion>().GetComponentInChildren<RawImage>().texture;

		/// <summary>
		/// Order is music, sound effects, banner ads enabled; the arrays in StatesPutBackOnClose
		/// follow it.
		/// </summary>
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
			Manager.ShowUserRequestedAd(results.Add, "Shop");
			// The first request above has already finished; cutting the connection now makes the
			// second request report FailedNoInternet.
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Assert.False(Manager.CanShowUserRequestedAd("Shop"));
			Manager.ShowUserRequestedAd(results.Add, "Shop");
			// AdEvents are static events, so the handlers are removed to keep them from firing in
			// later tests.
			AdEvents.AdStartedShow -= started;
			AdEvents.AdShown -= events.Add;

			Assert.Equal(new[] { AdsManager.VideoResult.Finished, AdsManager.VideoResult.FailedNoInternet }, results);
			// Only one "started" and one "Shop" are expected: the request that failed without
			// internet raised neither event.
			Assert.Equal(new[] { "started", "Shop" }, events);
		}

		[Fact]
		public void SlotPlaysVideoThenImageAndOpensUrl()
		{
			// adsBetween 0 lets every call show the popup, so the two shows play the first and
			// second ads in turn.
			NewBoot(() => SetBoot("adsBetween", 0));
			ShowInterstitial();
			Engine.Run(0.1f);
			Assert.IsType<RenderTexture>(Picture());
			Click(CLOSE);
			ShowInterstitial();
			Engine.Run(0.1f);
			Assert.EndsWith("promo.png", Picture().name);
			// The second show is the image ad; clicking it opens the URL and closes the popup, as
			// the asserts and logged lines below expect.
			Click(POPUP + "/Visual");

			Assert.False(Shown(POPUP));
			Assert.Equal(URL, Engine.OpenedUrls);
			Logged("ellavio_intersitial_closed name=PromoVideo location=Level");
			Logged("ellavio_intersitial_clicked name=PromoImage location=Level");
		}

		[Fact]
		public void AMissingNextVideoLetsTheCurrentAdPlayAndFallsBackToItsImage()
		{
			// Ad "Gone" points at a video file that the test expects to be missing, so after the
			// first ad plays its video the popup falls back to that ad's image.
			NewBoot(() => { SetBoot("adsBetween", 0); SetBoot("ads", new ArrayList { Ad("A", false, 3000, 0, "file://Kanga/Media/promo.mp4"), Ad("Gone", true, 3000, 0, "file://Kanga/Media/gone.mp4") }); });
			ShowInterstitial();
			Engine.Run(0.1f);
			Assert.IsType<RenderTexture>(Picture());
			Click(CLOSE);
			ShowInterstitial();
			// 3.5 seconds is longer than the 3000 given as the timer, so the ad has moved on from
			// its video by the time the picture is checked.
			Engine.Run(3.5f);
			Assert.EndsWith("promo.png", Picture().name);
		}

		[Fact]
		public void BannerPlaysOneAdAndOpensUrl()
		{
			NewBoot();
			Assert.True(LoadBanner());
			Engine.Frame();
			Click(BANNER + "/Visual");
			// After the click and 5.2 seconds the banner is expected to be gone.
			Engine.Run(5.2f);
			Assert.False(Shown(BANNER));
			// With adsBetween 1 the second load shows the banner again.
			LoadBanner();
			Assert.True(LoadBanner());
			// With no connection the banner loaded just before is expected to be hidden at the
			// next frame.
			Engine.InternetReachability = NetworkReachability.NotReachable;

			Assert.False(Shown(BANNER));
			Assert.Equal(URL, Engine.OpenedUrls);
			Logged("Play AUDIO_SFX_CONFIRM");
			Logged("ellavio_banner_clicked name=PromoBanner");
		}

		[Fact]
		public void AdsDebugPageReachesProviders()
		{
			NewBoot();
			// The debug page is added to a new object after boot, so it reaches the providers set
			// up by boot.
			AdsDebugPage page = new GameObject("Ads").AddComponent<AdsDebugPage>();
			page.LoadBanner();
			Assert.True(Shown(BANNER));
			// Destroying the banner also switches banner ads off, which the next assert checks.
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
			// Three entries: A loops once, E has neither image nor video, and B has a negative
			// loop count.
			NewBoot(() => SetBoot("ads", new ArrayList { Ad("A", true, 1000, 1), Ad("E", false, 2000, 0), Ad("B", true, 1000, -1) }));
			GameObject slot = UnityEngine.Object.Instantiate((GameObject)Resources.Load(CrossPromotionBanner.PREFAB_NAME), null);
			// The slot comes from the banner prefab with its banner behaviour disabled, so only
			// the CrossPromotion component drives playback.
			slot.GetComponent<CrossPromotionBanner>().enabled = false;
			CrossPromotion promotion = slot.GetComponent<CrossPromotion>();
			List<string> played = new List<string>();
			promotion.Initialize("boot");
			// The callback records the current ad's name each time it is called; the expected
			// strings trace the order: A twice, E once, then B repeating three times in the last 3
			// seconds.
			promotion.PlayAd(() => played.Add(promotion.GetCurrentAdAnalyticName()));
			Engine.Run(3f);
			Assert.Equal("A A", string.Join(" ", played));
			// While E plays, the Visual object is expected to be hidden, since E has nothing to
			// show.
			Assert.False(slot.transform.Find("Visual").gameObject.activeSelf);
			Engine.Run(1.6f);
			Assert.Equal("A A E", string.Join(" ", played));
			Engine.Run(3f);
			Assert.Equal("A A E B B B", string.Join(" ", played));
		}

		[Fact]
		public void ASinglePlaySlotPlaysItsSoundedVideoAgain()
		{
			NewBoot(() => SetBoot("ads", new ArrayList { Ad("A", false, 3000, 0, "file://Kanga/Media/promo.mp4") }));
			GameObject slot = UnityEngine.Object.Instantiate((GameObject)Resources.Load(CrossPromotionBanner.PREFAB_NAME), null);
			slot.GetComponent<CrossPromotionBanner>().enabled = false;
			CrossPromotion promotion = slot.GetComponent<CrossPromotion>();
			int played = 0;
			promotion.Initialize("boot");
			promotion.PlayAd(() => played++, null, false);
			Engine.Run(1.5f);
			// Playing the same single video ad a second time must call back again and must write
			// no exception to the console.
			promotion.PlayAd(() => played++, null, false);
			Engine.Run(1.5f);

			Assert.Equal(2, played);
			Assert.DoesNotContain("Exception", m_out.ToString());
		}

		[Fact]
		public void TheBootInterstitialShowsOnEverySecondRunAndClosesWithItsAnalytics()
		{
			string device = GameRun.NewDevice();
			// Each element runs the example on the same device with "run 1" and then a click on
			// the close button; the lambda's argument is not used.
			string[] runs = Array.ConvertAll(new[] { 0, 1, 2 }, run => GameRun.Example(device, "run 1\nclick " + CLOSE));
			Assert.Contains("ellavio_intersitial_displayed name=PromoVideo location=boot", runs[0]);
			Assert.Contains("ellavio_intersitial_closed name=PromoVideo location=boot", runs[0]);
			// The boot interstitial is expected on the first and third runs only.
			Assert.Equal(new[] { true, false, true }, Array.ConvertAll(runs, run => run.Contains("ellavio_intersitial_displayed")));
		}

		[Fact]
		public void AdsBetweenCounters()
		{
			NewBoot();
			// Array elements are evaluated left to right: with the default settings the first show
			// appears and is closed (the && clicks only when it was shown), the next two are
			// skipped and the fourth shows again.
			Assert.Equal(new[] { true, false, false, true }, new[] { ShowInterstitial() && Engine.Click(CLOSE), ShowInterstitial(), ShowInterstitial(), ShowInterstitial() });
			// Closes the fourth popup before the banner counters are checked.
			Click(CLOSE);
			Assert.Equal(new[] { true, false, true }, new[] { LoadBanner(), LoadBanner(), LoadBanner() });
		}

		[Fact]
		public void Cooldown()
		{
			NewBoot(() => SetBoot("adsBetween", 0));
			// With adsBetween 0 only the cooldown decides: shown 0 and 59 seconds ago blocks the
			// popup, 61 seconds ago shows it.
			Assert.Equal(new[] { false, false, true }, new[] { ShowInterstitial(0), ShowInterstitial(59), ShowInterstitial(61) });

			// With no location named "boot" the cooldown check reports false even though an
			// interstitial was just recorded.
			NewBoot(() => SetBoot("location", "elsewhere"));
			ShownAgo(0);
			Assert.False(CrossPromotionInterstitialPopup.IsCrossPromotionCoolingDown());
		}

		[Fact]
		public void NoAdsBlocksBannerAndInterstitial()
		{
			NewBoot();
			Store.AppStore.SetPays(true);
			ProductManager.Instance.BuyProduct("no_ads", (product, result) => Assert.Equal(ProductManager.PurchaseResult.SUCCESS, result));
			// The purchase finishes during this run; the assert inside the callback fails the test
			// if it does not succeed.
			Engine.Run(0.2f);
			Store.AppStore.SetPays(false);
			// Clearing the captured output leaves only what is written after the purchase for the
			// "Ads:" check.
			m_out.GetStringBuilder().Clear();

			// || stops at the first true result; the assert needs both calls to report nothing
			// shown.
			Assert.False(ShowInterstitial() || LoadBanner());
			Assert.DoesNotContain("Ads:", m_out.ToString());
		}

		[Fact]
		public void StatesPutBackOnClose()
		{
			NewBoot(() =>
			{
				// Music and banner ads are switched off before boot, so the close must put back
				// these saved states rather than switch them on.
				SaveDataManager.SetBool("audio_music_enabled", false);
				Manager.EnableBannerAds(false);
			});
			ShowInterstitial();
			Assert.Equal(new[] { false, false, false }, States());
			Click(CLOSE);
			// After the close only sound effects come back on; music and banner ads stay off as
			// they were saved.
			Assert.Equal(new[] { false, true, false }, States());

			// An ad with neither image nor video: the popup is not shown and nothing is switched
			// off.
			NewBoot(() => SetBoot("ads", new ArrayList { Ad("E", false, 1000, 0) }));
			Assert.False(ShowInterstitial());
			Assert.Equal(new[] { true, true, true }, States());

			// The boot interstitial opens for that location, has no video to play and closes at once.
			string run = GameRun.Example(Application.persistentDataPath, "run 1");
			// The music must be switched back on and never reported off in that run.
			Assert.Contains("[AUDIO] Music on", run);
			Assert.DoesNotContain("[AUDIO] Music off", run);
		}
	}
}
