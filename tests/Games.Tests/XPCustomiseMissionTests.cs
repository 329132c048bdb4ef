// From boot: XP, fill-XP button, customise button and screen, item cells, missions.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Core.Utils;
using Core.XP;
using Kanga.StandIn;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using CellState = InventoryItemCellBase.CellState;
using Text = UnityEngine.UI.Text;
using Menu = MenuObserver;

namespace Games.Tests
{
	/// <summary>
	/// Each test redirects console output into its own buffer in the constructor, and Dispose puts
	/// the saved writer back, so printed log lines can be asserted without leaking into later
	/// tests.
	/// </summary>
	public class XPCustomiseMissionTests : IDisposable
	{
		private const string SCREEN = "CustomiseScreen(Clone)";
		private const string GRID = SCREEN + "/Scroll/Grid";
		private const string CAP = GRID + "/Category(Clone)/Cells/hat_cap";
		private const string SWAP = "MissionHandler(Clone)/MissionWidget(Clone)/Swap";
		private const string FILL = "FillXPBarButton(Clone)/Button";
		private readonly TextWriter m_console = Console.Out;
		/// <summary>
		/// Collects everything printed during the test; Printed and the "Exception" checks search
		/// this whole buffer as one string.
		/// </summary>
		private readonly StringWriter m_out = new StringWriter();

		public XPCustomiseMissionTests() => Console.SetOut(m_out);
		public void Dispose() => Console.SetOut(m_console);

		/// <summary>
		/// Counts Notify calls so a test can check that the menu observer fired exactly once across
		/// repeated triggers.
		/// </summary>
		private class Watcher : Menu.IDelegate
		{
			public int notified;
			public void Notify(object data) => notified++;
		}

		private void Printed(string line) => Assert.Contains(line, m_out.ToString());
		private static Transform Canvas => ScreenManager.Instance.GetCanvas().transform;
		private static XPManager XP => XPManager.Instance;
		/// <summary>
		/// Both conditions are needed, since Find returns null for a missing path and an existing
		/// but inactive object still counts as hidden.
		/// </summary>
		private static bool Shown(string path) => Canvas.Find(path) != null && Canvas.Find(path).gameObject.activeInHierarchy;
		private static string Equipped => SaveDataManager.GetString("equipped_item_hats", null);
		/// <summary>
		/// Joins the Name text of every child of the mission handler with "|"; with no children
		/// left the result is the empty string.
		/// </summary>
		private static string Widgets => string.Join("|", Canvas.Find("MissionHandler(Clone)").Cast<Transform>().Select(w => w.Find("Name").GetComponent<Text>().text));

		// Setup runs before boot.
		private static void Boot(Action setup = null)
		{
			// The device is reset first and setup runs before Boot, so saved data, backend
			// documents or scene objects set up there are already in place when the game starts.
			GameRun.NewDevice();
			setup?.Invoke();
			GameRun.Boot();
		}

		private static T Load<T>(string name) where T : Component
		{
			GameObject go = GameRun.Load("Prefabs/" + name);
			// Running 0.2 seconds lets the new prefab finish its startup before its component is
			// returned for assertions.
			Engine.Run(0.2f);
			return go.GetComponent<T>();
		}

		private static void Click(string path)
		{
			// The path is passed as the failure message so a missed click names the button; the
			// frame that follows lets the click's handlers take effect.
			Assert.True(Engine.Click("Canvas/" + path), path);
			Engine.Frame();
		}

		private static void OpenScreen()
		{
			ScreenManager.Instance.PushScreen("CustomiseScreen", false);
			Engine.Frame();
		}

		/// <summary>
		/// Searches each category's Cells for the id and takes the first match, so First throws if
		/// no category holds that item.
		/// </summary>
		private static CellState State(string id) => Canvas.Find(GRID).Cast<Transform>().Select(c => c.Find("Cells/" + id)).First(c => c != null).GetComponent<InventoryItemCellBase>().GetState();

		[Fact]
		public void CustomisationListsACategorysShownItems()
		{
			Boot();
			Assert.Equal(new[] { "skin_default", "skin_blue" }, XP.GetAllInventoryItemsForCustomisation("skins").Select(i => i.clientID));
		}

		[Fact]
		public void XPLevelsUpExactlyOnReachingTheLevelsXP()
		{
			Boot();
			// Level 1 needs 100 XP: 99 does not cross the threshold and exactly 100 does.
			Assert.True(!XP.WillLevelUp(99) && XP.WillLevelUp(100));
			XP.GiveXP(99);
			XP.GiveXP(1);
			Assert.Equal(200, XP.GetXPRequiredToLevelUp());
			// This is 1410 XP: 200, 300, 400 and 500 each clear one level, taking level 2 up to
			// level 6, and the remaining 10 XP leaves 490 needed.
			XP.GiveXP(200 + 300 + 400 + 500 + 10);
			// Past the last level each level takes the last level's XP.
			Assert.Equal((6, 490), (XP.GetLevel(), XP.GetXPRequiredToLevelUp()));
		}

		[Fact]
		public void FillXPGivesTheXPToLevelUpOrSaysNoConnection()
		{
			Boot();
			FillXPBarButton fill = Load<FillXPBarButton>("FillXPBarButton");
			bool called = false;
			// After 10 XP the click must grant the remaining 90, so the next requirement reads 200
			// with nothing carried over, the callback runs and the button hides.
			fill.Config(60, () => called = true);
			XP.GiveXP(10);
			Click(FILL);
			Printed("Ads: rewarded video fill_xp shown");
			Assert.True(called && XP.GetXPRequiredToLevelUp() == 200 && !Shown(FILL));

			fill.Config(160);
			// Offline, the click opens the no-connection popup instead of granting XP, so the
			// level stays at 2.
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click(FILL);
			Assert.True(Shown("PopUpNoConnection(Clone)") && XP.GetLevel() == 2);
		}

		[Fact]
		public void FillXPShowsOnlineUnderTheRangeWithoutLevelUp()
		{
			Boot();
			FillXPBarButton fill = Load<FillXPBarButton>("FillXPBarButton");
			// Fresh state needs 100 XP, and 51 and 99 show the button while 50 and 100 hide it, so
			// both bounds are exclusive.
			foreach ((int xp, bool shown) in new[] { (51, true), (50, false), (99, true), (100, false) })
			{
				fill.TryShowButton(xp);
				Assert.Equal(shown, Shown(FILL));
			}
			// Losing the connection hides the button even for an XP value inside the range.
			Engine.InternetReachability = NetworkReachability.NotReachable;
			fill.TryShowButton(60);
			Assert.False(Shown(FILL));
		}

		[Fact]
		public void CustomiseButtonHintsOnceAndPushesTheScreen()
		{
			Boot();
			Watcher watcher = new Watcher();
			// The watcher registers for the customise screen on COMPLETED_CHALLENGE; firing the
			// trigger before the button loads is what makes it show the FTUE hint.
			Menu.Instance.RegisterInterests(new Menu.Observer { observerInterface = watcher, interests = new[] { Menu.GenerateInterest(ScreenID.CustomiseScreen, Menu.Triggers.COMPLETED_CHALLENGE) } });
			Menu.Instance.FireTrigger(Menu.Triggers.COMPLETED_CHALLENGE);
			Load<CustomiseButton>("CustomiseButton");
			Assert.True(Shown("FTUE(Clone)"));
			Click("CustomiseButton(Clone)");
			Printed("MENU_SELECT (channel 2, volume 1)\nAnalytics: cosmetics_pressed");
			Assert.True(!Shown("FTUE(Clone)") && Shown(SCREEN) && watcher.notified == 1);

			// After the hint has been seen once, the same trigger neither shows the hint again,
			// pushes the screen nor notifies the watcher again.
			ScreenManager.Instance.PopScreen();
			Menu.Instance.FireTrigger(Menu.Triggers.COMPLETED_CHALLENGE);
			Load<CustomiseButton>("CustomiseButton");
			Assert.True(!Shown(SCREEN) && !Shown("FTUE(Clone)") && watcher.notified == 1);
		}

		[Fact]
		public void CustomiseScreenShowsCategoriesAndBackClosesIt()
		{
			Boot();
			OpenScreen();
			// Opening the screen alone records has_seen_ftue.
			Assert.True(!Shown(SCREEN + "/XPBar") && SaveDataManager.GetBool("has_seen_ftue"));
			Assert.Equal(new[] { "Hats", "Skins" }, Canvas.Find(GRID).Cast<Transform>().Select(c => c.Find("Title").GetComponent<Text>().text));
			Assert.Contains("Title: \"Cap\"", Engine.Show());
			Assert.Equal(660, Canvas.Find(GRID).GetComponent<RectTransform>().sizeDelta.y);
			bool closed = false;
			// The callback records when closing finishes, which the Back steps below check.
			Canvas.Find(SCREEN).GetComponent<CustomiseScreen>().Config(() => closed = true);
			Click(CAP);
			Printed("Ads: rewarded video customise_screen_equip_reward_ad shown");
			Printed("Play AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED");
			// The screen refreshes every cell on the equip event.
			Assert.True(State("hat_cap") == CellState.EQUIPPED && State("hat_none") == CellState.UNLOCKED);

			// Back starts the close, but the screen stays shown and the callback waits until the
			// 0.5-second run lets the close complete.
			Engine.Back();
			Engine.Frame();
			Printed("Analytics: cosmetics_changed location=menu");
			Assert.True(Shown(SCREEN) && !closed);
			Engine.Run(0.5f);
			Assert.True(!Shown(SCREEN) && closed);
		}

		[Fact]
		public void CellStatesFollowOwnershipAndEquippedItems()
		{
			// Saving hat_cap as the equipped hat before boot makes it EQUIPPED instead of the
			// default hat_none, which falls back to UNLOCKED.
			Boot(() => SaveDataManager.SetString("equipped_item_hats", "hat_cap"));
			OpenScreen();
			Assert.Equal(new[] { CellState.EQUIPPED, CellState.UNLOCKED, CellState.LOCKED, CellState.EQUIPPED, CellState.LOCKED },
				new[] { "hat_cap", "hat_none", "hat_crown", "skin_default", "skin_blue" }.Select(State));
		}

		[Fact]
		public void AFailedVideoStillEquips()
		{
			Boot();
			OpenScreen();
			// Offline, the reward video fails with FailedNoInternet, yet the equip is still saved.
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click(CAP);
			Printed("customise_screen_equip_reward_ad: FailedNoInternet");
			Assert.Equal("hat_cap", Equipped);
		}

		[Fact]
		public void LoadedHandlerShowsTheMissionAndSwaps()
		{
			Boot();
			Load<MissionHandler>("MissionHandler");
			Assert.Contains("Name: \"Play 3 games\"\n      Progress: \"0/3\"\n      Reward: \"50\"", Engine.Show());
			Click(SWAP);
			Printed("Analytics: mission_swap mission_id=play_3_games amount=50");
			// The swap only replaces the widget after the 0.5-second run completes.
			Engine.Run(0.5f);
			Assert.Equal("Score 100 in one game", Widgets);
		}

		[Fact]
		public void SceneHandlerBuildsOneWidgetAndTheIndexWraps()
		{
			// A handler in the scene before boot builds one widget.
			Boot(() => { SaveDataManager.SetInt("current_quest_index", 3); Load<MissionHandler>("MissionHandler"); });
			// Index 3 selects "Watch a video"; one swap wraps the index back to 0 and "Play 3
			// games".
			Assert.Equal("Watch a video", Widgets);
			Click(SWAP);
			Engine.Run(0.5f);
			Assert.Equal(("Play 3 games", 0), (Widgets, SaveDataManager.GetInt("current_quest_index", -1)));
		}

		[Fact]
		public void CompleteQuestRewardsThenSwaps()
		{
			// Saved progress of 3 on a 3-game quest means the quest completes as soon as the
			// handler loads.
			Boot(() => SaveDataManager.SetString("quest_system_state", "{\"active\":[{\"id\":\"play_3_games\",\"progress\":3}]}"));
			int reward = 0;
			MissionEvents.MissionIntEvent rewarded = amount => reward = amount;
			// The handler is attached only around Load and removed straight after, so this static
			// event keeps no reference to the lambda for other tests.
			MissionEvents.MissionRewarded += rewarded;
			Load<MissionHandler>("MissionHandler");
			MissionEvents.MissionRewarded -= rewarded;
			Assert.Equal(50, reward);
			Printed("Analytics: mission_complete mission_id=play_3_games");
			Engine.Run(0.5f);
			Assert.Equal("Score 100 in one game", Widgets);

			// Disabled during the complete animation: the swap is made, and enabling builds its widget.
			Boot(() => SaveDataManager.SetString("quest_system_state", "{\"active\":[{\"id\":\"play_3_games\",\"progress\":3}]}"));
			MissionHandler handler = Load<MissionHandler>("MissionHandler");
			// Disabling the handler through the complete animation checks that the swap is still
			// recorded and that re-enabling builds the new widget without exceptions.
			handler.enabled = false;
			Engine.Run(0.5f);
			handler.enabled = true;
			Engine.Frame();
			Assert.Equal("Score 100 in one game", Widgets);
			Assert.DoesNotContain("Exception", m_out.ToString());
		}

		[Fact]
		public void ARandomSwapWithNoQuestLeftRemovesTheWidget()
		{
			Boot(() =>
			{
				// The first GameSettings document is edited and re-added to the backend before
				// boot, so the game starts with random quests enabled.
				Hashtable settings = GameRun.Documents("GameSettings")[0];
				((Hashtable)settings["questSettings"])["shouldQuestsBeRandom"] = true;
				Backend.Add("GameSettings", JSON.JsonEncode(settings));
				// All four quests are already active, so a random swap has no quest left to pick
				// and the widget is removed, leaving Widgets empty.
				SaveDataManager.SetString("quest_system_state", "{\"active\":[{\"id\":\"play_3_games\"},{\"id\":\"score_100\"},{\"id\":\"collect_20_coins\"},{\"id\":\"watch_1_video\"}]}");
			});
			Load<MissionHandler>("MissionHandler");
			Click(SWAP);
			Engine.Run(0.5f);
			Assert.Equal(string.Empty, Widgets);
			Assert.DoesNotContain("Exception", m_out.ToString());
		}
	}
}
