// The debug menu and the IMGUI log overlay, loaded after boot on the screen canvas as the example's `load` does.
using System.Collections.Generic;
using System.Linq;
using Core.Ads;
using Core.Utils;
using Core.XP;
using Kanga;
using Kanga.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	/// <summary>
	/// Each test boots a new device and then loads one prefab onto the screen canvas.
	/// </summary>
	public class DebugMenuTests
	{
		private const string MENU = "Canvas/DebugMenu(Clone)/";

		/// <summary>
		/// Returns the loaded object; when the build is not a debug build the load gives null, as
		/// the first test shows.
		/// </summary>
		private static GameObject BootAndLoad(string path = "Prefabs/DebugMenu")
		{
			GameRun.NewDevice();
			GameRun.Boot();
			return GameRun.Load(path);
		}

		/// <summary>
		/// The path is passed as the assert message, so a failed click names what could not be
		/// clicked.
		/// </summary>
		private static void Click(string path)
		{
			Assert.True(Engine.Click(path), path);
			Engine.Frame();
		}

		/// <summary>
		/// The name of the first active page under Panel/Pages; Cast is needed because Transform
		/// enumerates its children without a generic type, and First throws when no page is active.
		/// </summary>
		private static string Page(GameObject menu) => menu.transform.Find("Panel/Pages").Cast<Transform>().First(page => page.gameObject.activeSelf).name;

		[Fact]
		public void DevelopmentBuildShowsTheCorePageElseTheMenuGoes()
		{
			GameObject menu = BootAndLoad();
			string playerId = MonoSingleton<PlayerHandler>.Instance.GetPlayerID();
			Assert.NotEmpty(playerId);
			Assert.Equal("Core", Page(menu));
			Assert.Contains("Text(Clone): \"PlayerID: " + playerId + "\"", Engine.Show());

			Engine.IsDebugBuild = false;
			Assert.True(GameRun.Load("Prefabs/DebugMenu") == null);
		}

		[Fact]
		public void PagesComeInOrderWithTheirLinesAndButtonsAndTheMenuShowsAndHides()
		{
			GameObject menu = BootAndLoad();
			List<string> walked = new List<string>();
			string shown = string.Empty;
			// Five Next clicks walk all five pages and wrap back to Core; shown collects each
			// page's output for the asserts below.
			for (int i = 0; i < 5; i++)
			{
				walked.Add(Page(menu));
				shown += Engine.Show();
				Click(MENU + "Panel/Next");
			}
			Assert.Equal(new[] { "Core", "Kanga", "XP System", "Ads", "Debug Menu" }, walked);
			Assert.Contains("Player ID: " + MonoSingleton<Server>.Instance.AuthDetails.authPlayerId, shown);
			Assert.Contains("Game ID: standin-game", shown);
			Assert.Contains("AB Group: a", shown);
			Assert.Contains("Level: 1", shown);

			// Starting again from Core, two clicks reach XP System and one more reaches Ads.
			Click(MENU + "Panel/Next");
			Click(MENU + "Panel/Next");
			Click(MENU + "Panel/Pages/XP System/Scroll/Grid/Give XP to level up");
			Assert.Equal(2, XPManager.Instance.GetLevel());
			Click(MENU + "Panel/Next");
			Click(MENU + "Panel/Pages/Ads/Scroll/Grid/DestroyBanner");
			Assert.False(AdsManager.Instance.AreBannerAdsEnabled());
			Click(MENU + "Panel/Pages/Ads/Scroll/Grid/LoadBanner");
			Assert.True(AdsManager.Instance.AreBannerAdsEnabled());

			// Toggle hides only the Panel; after showing it again, Hide deactivates the whole menu
			// while the screen canvas stays active.
			Click(MENU + "Toggle");
			Assert.False(menu.transform.Find("Panel").gameObject.activeSelf);
			Click(MENU + "Toggle");
			Click(MENU + "Panel/Hide");
			Assert.False(menu.activeSelf);
			Assert.True(MonoSingleton<UI.ScreenManager>.Instance.GetCanvas().gameObject.activeInHierarchy);
		}

		[Fact]
		public void IMGUIDebugToggleShowsTheEngineLogTabAndLogAddsTabs()
		{
			IMGUIDebug overlay = BootAndLoad("Prefabs/IMGUIDebug").GetComponent<IMGUIDebug>();
			// The log line is not on screen until the overlay is opened by clicking the empty
			// path.
			Debug.Log("hello overlay");
			Assert.DoesNotContain("hello overlay", Engine.Show());
			Click("");
			Assert.Contains("[GUI grid, selected] Log\n[GUI text area] ", Engine.Show());
			Assert.Contains("Log : hello overlay", Engine.Show());

			// Logging under a new name adds a "Game" tab whose text area lists its lines in order,
			// one per line.
			overlay.Log("Game", "first");
			overlay.Log("Game", "second");
			Engine.Frame();
			Click("Game");
			Assert.Contains("Game\n[GUI text area] first\nsecond\n", Engine.Show());
		}

		[Fact]
		public void PagesWrapBothWays()
		{
			GameObject menu = BootAndLoad();
			// Prev from the first page wraps to the last one, and Next from there back to the
			// first.
			Click(MENU + "Panel/Prev");
			Assert.Equal("Debug Menu", Page(menu));
			Click(MENU + "Panel/Next");
			Assert.Equal("Core", Page(menu));
		}

		[Fact]
		public void ToggleIsRedForGroupAElseGreenWithTheGroupAsLabel()
		{
			GameObject menu = BootAndLoad();
			Image toggle = menu.transform.Find("Toggle").GetComponent<Image>();
			Text label = menu.transform.Find("Toggle/Label").GetComponent<Text>();
			// The settings reply arrives during the run; group "a" gives a red toggle labelled
			// "a".
			MonoSingleton<GameSettingsManager>.Instance.RequestGameSettings();
			Engine.Run(0.1f);
			Assert.Equal((Color.red, "a"), (toggle.color, label.text));
			// "A" is red as well, so the group check ignores case, while "b" turns the toggle
			// green; each update is sent with the settings-updated event.
			foreach ((string group, Color colour) in new[] { ("A", Color.red), ("b", Color.green) })
			{
				MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().abGroup = group;
				KangaEvents.SendGameSettingsUpdated();
				Assert.Equal((colour, group), (toggle.color, label.text));
			}
		}

		[Fact]
		public void DebugMenuPageButtonHidesTheToggleUntilPressedAgain()
		{
			GameObject menu = BootAndLoad();
			Image toggle = menu.transform.Find("Toggle").GetComponent<Image>();
			Text label = menu.transform.Find("Toggle/Label").GetComponent<Text>();
			// Prev from Core reaches the Debug Menu page, whose button hides the toggle: it stays
			// transparent with a disabled label after two presses and comes back only after the
			// button is pressed again.
			Click(MENU + "Panel/Prev");
			Click(MENU + "Panel/Pages/Debug Menu/Scroll/Grid/Button is visible");
			Click(MENU + "Toggle");
			Assert.Equal((0f, false), (toggle.color.a, label.enabled));
			Click(MENU + "Toggle");
			Assert.Equal((0f, false), (toggle.color.a, label.enabled));
			Click(MENU + "Panel/Pages/Debug Menu/Scroll/Grid/Button is visible");
			Click(MENU + "Toggle");
			Assert.Equal((1f, true), (toggle.color.a, label.enabled));
		}

		[Fact]
		public void IMGUIDebugShowsALongTabInChunksOfMax()
		{
			BootAndLoad("Prefabs/IMGUIDebug").GetComponent<IMGUIDebug>().Log("Long", new string('x', 2500));
			Click("");
			Click("Long");
			// 16 is the length of the "[GUI text area] " prefix, so each value is the text length
			// of one area: 2500 characters come out as 1000, 1000 and 500.
			IEnumerable<int> chunks = Engine.Show().Split('\n').Where(line => line.StartsWith("[GUI text area] ")).Select(line => line.Length - 16);
			Assert.Equal(new[] { 1000, 1000, 500 }, chunks);
		}

		[Fact]
		public void IMGUIDebugTogglePausesAndPutsTheOldScaleBack()
		{
			BootAndLoad("Prefabs/IMGUIDebug");
			// Opening the overlay sets the time scale to 0, and closing it puts back the 0.5 set
			// here rather than 1.
			Time.timeScale = 0.5f;
			Click("");
			Assert.Equal(0f, Time.timeScale);
			Click("");
			Assert.Equal(0.5f, Time.timeScale);
		}
	}
}
