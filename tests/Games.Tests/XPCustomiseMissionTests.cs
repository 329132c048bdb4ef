// XP, customisation and missions from boot: XP levels, fill-XP button, customise button and screen, item cells, missions.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Ads;
using Core.Utils;
using Core.XP;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using CellState = InventoryItemCellBase.CellState;

namespace Games.Tests
{
	public class XPCustomiseMissionTests : IDisposable
	{
		private const string GRID = "CustomiseScreen(Clone)/Scroll/Grid";
		private const string WIDGET = "MissionHandler(Clone)/MissionWidget(Clone)";
		private readonly TextWriter m_console = Console.Out;
		private readonly StringWriter m_out = new StringWriter();

		public XPCustomiseMissionTests()
		{
			Console.SetOut(m_out);
		}

		public void Dispose()
		{
			Console.SetOut(m_console);
		}

		private class Watcher : MenuObserver.IDelegate
		{
			public int notified;
			public void Notify(object data) { notified++; }
		}

		private static Transform Canvas => MonoSingleton<ScreenManager>.Instance.GetCanvas().transform;
		private static XPManager XP => XPManager.Instance;
		private static bool Shown(string path) => Canvas.Find(path) != null && Canvas.Find(path).gameObject.activeInHierarchy;

		/// <summary>
		/// Boots after setup (save data of an earlier run) and closes the boot interstitial if one
		/// shows, which mutes the sounds while it is open.
		/// </summary>
		private static void Boot(Action setup = null)
		{
			GameRun.NewDevice();
			setup?.Invoke();
			GameRun.Boot();
			Engine.Click("Canvas/CrossPromoInterstitial(Clone)/X");
			Engine.Frame();
		}

		private static T Load<T>(string path) where T : Component
		{
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load(path), Canvas) as GameObject;
			Engine.Run(0.2f);
			return go.GetComponent<T>();
		}

		private static void Click(string path)
		{
			Assert.True(Engine.Click("Canvas/" + path), path);
			Engine.Frame();
		}

		private static void OpenScreen()
		{
			MonoSingleton<ScreenManager>.Instance.PushScreen("CustomiseScreen", false);
			Engine.Frame();
		}

		private static InventoryItemCellBase Cell(string id)
		{
			return Canvas.Find(GRID).Cast<Transform>().Select(c => c.Find("Cells/" + id)).First(c => c != null).GetComponent<InventoryItemCellBase>();
		}

		private static string Widgets => string.Join("|", Canvas.Find("MissionHandler(Clone)").Cast<Transform>().Select(w => w.Find("Name").GetComponent<UnityEngine.UI.Text>().text));

		[Fact]
		public void XPIsKeptInSaveDataAndCustomisationListsTheCategorysShownItems()
		{
			Boot();
			XP.GiveXP(130);
			Assert.Equal(2, SaveDataManager.GetInt("xp_level", 0));
			Assert.Equal(30, SaveDataManager.GetInt("xp_current", 0));
			Assert.Equal(170, XP.GetXPRequiredToLevelUp());
			Assert.Equal(new[] { "skin_default", "skin_blue" }, XP.GetAllInventoryItemsForCustomisation("skins").Select(i => i.clientID));
		}

		[Fact]
		public void XPLevelsUpExactlyOnReachingTheLevelsXP()
		{
			Boot();
			Assert.False(XP.WillLevelUp(99));
			Assert.True(XP.WillLevelUp(100));
			XP.GiveXP(99);
			Assert.Equal(1, XP.GetLevel());
			XP.GiveXP(1);
			Assert.Equal(2, XP.GetLevel());
			Assert.Equal(200, XP.GetXPRequiredToLevelUp());
			XP.GiveXP(200 + 300 + 400 + 500 + 10);
			Assert.Equal(6, XP.GetLevel());
			// Past the last level each level takes the last level's XP.
			Assert.Equal(490, XP.GetXPRequiredToLevelUp());
		}

		[Fact]
		public void FillXPButtonGivesTheXPToLevelUpAfterTheVideoAndOffersNoConnectionWhenOffline()
		{
			Boot();
			FillXPBarButton fill = Load<FillXPBarButton>("Prefabs/FillXPBarButton");
			bool called = false;
			fill.Config(60, () => called = true);
			XP.GiveXP(10);
			Click("FillXPBarButton(Clone)/Button");
			Assert.Contains("Ads: rewarded video fill_xp shown", m_out.ToString());
			Assert.Equal(2, XP.GetLevel());
			Assert.Equal(200, XP.GetXPRequiredToLevelUp());
			Assert.True(called);
			Assert.False(Shown("FillXPBarButton(Clone)/Button"));

			fill.Config(160);
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click("FillXPBarButton(Clone)/Button");
			Assert.True(Shown("PopUpNoConnection(Clone)"));
			Assert.Equal(2, XP.GetLevel());
		}

		[Fact]
		public void FillXPButtonShowsOnlyOnlineWithoutLevelUpAndUnderTheRange()
		{
			Boot();
			FillXPBarButton fill = Load<FillXPBarButton>("Prefabs/FillXPBarButton");
			foreach ((int xp, bool shown) in new[] { (51, true), (50, false), (99, true), (100, false) })
			{
				fill.TryShowButton(xp);
				Assert.Equal(shown, Shown("FillXPBarButton(Clone)/Button"));
			}
			Engine.InternetReachability = NetworkReachability.NotReachable;
			fill.TryShowButton(60);
			Assert.False(Shown("FillXPBarButton(Clone)/Button"));
		}

		[Fact]
		public void CustomiseButtonShowsItsHintOnceAndPushesTheScreen()
		{
			Boot();
			Watcher watcher = new Watcher();
			MenuObserver.Instance.RegisterInterests(new MenuObserver.Observer { observerInterface = watcher, interests = new[] { MenuObserver.GenerateInterest(ScreenID.CustomiseScreen, MenuObserver.Triggers.COMPLETED_CHALLENGE) } });
			MenuObserver.Instance.FireTrigger(MenuObserver.Triggers.COMPLETED_CHALLENGE);
			Load<CustomiseButton>("Prefabs/CustomiseButton");
			Assert.True(Shown("FTUE(Clone)") && SaveDataManager.GetBool("has_seen_ftue"));
			Click("CustomiseButton(Clone)");
			Assert.Contains("Play MENU_SELECT", m_out.ToString());
			Assert.Contains("Analytics: cosmetics_pressed", m_out.ToString());
			Assert.False(Shown("FTUE(Clone)"));
			Assert.True(Shown("CustomiseScreen(Clone)"));
			Assert.Equal(1, watcher.notified);

			MonoSingleton<ScreenManager>.Instance.PopScreen();
			MenuObserver.Instance.FireTrigger(MenuObserver.Triggers.COMPLETED_CHALLENGE);
			Engine.Frame();
			Assert.Equal(1, watcher.notified);
			Assert.False(Shown("CustomiseScreen(Clone)"));
			Load<CustomiseButton>("Prefabs/CustomiseButton");
			Assert.Null(Canvas.Find("FTUE(Clone)"));
		}

		[Fact]
		public void CustomiseScreenShowsTheCategoriesAndTheBackKeyClosesIt()
		{
			Boot();
			OpenScreen();
			Assert.False(Shown("CustomiseScreen(Clone)/XPBar"));
			Assert.True(SaveDataManager.GetBool("has_seen_ftue"));
			Assert.Equal(new[] { "Hats", "Skins" }, Canvas.Find(GRID).Cast<Transform>().Select(c => c.Find("Title").GetComponent<UnityEngine.UI.Text>().text));
			Assert.Equal("Cap", Cell("hat_cap").transform.Find("Title").GetComponent<UnityEngine.UI.Text>().text);
			// Two rows of 300 with 20 between, and the 40 offset.
			Assert.Equal(660, Canvas.Find(GRID).GetComponent<RectTransform>().sizeDelta.y);
			bool closed = false;
			Canvas.Find("CustomiseScreen(Clone)").GetComponent<CustomiseScreen>().Config(() => closed = true);
			Click(GRID + "/Category(Clone)/Cells/hat_cap");
			Assert.Contains("Play AUDIO_XP_CUSTOMIZE_ITEM_EQUIPPED", m_out.ToString());
			Assert.Equal(CellState.UNLOCKED, Cell("hat_none").GetState());

			Engine.Back();
			Engine.Frame();
			Assert.Contains("Analytics: cosmetics_changed location=menu", m_out.ToString());
			Assert.True(Shown("CustomiseScreen(Clone)") && !closed);
			Engine.Run(0.5f);
			Assert.False(Shown("CustomiseScreen(Clone)"));
			Assert.True(closed);
		}

		[Fact]
		public void PressingAnUnlockedCellPlaysTheRewardVideoThenEquipsIt()
		{
			Boot();
			OpenScreen();
			InventoryItemAccessor equipped = null;
			UIEvents.ItemEquipEvent handler = info => equipped = info;
			UIEvents.ItemEquipped += handler;
			Click(GRID + "/Category(Clone)/Cells/hat_cap");
			UIEvents.ItemEquipped -= handler;
			Assert.Contains("Ads: rewarded video customise_screen_equip_reward_ad shown", m_out.ToString());
			Assert.Equal("hat_cap", SaveDataManager.GetString("equipped_item_hats", null));
			Assert.Equal("Item.hat_cap", equipped.localisationKey);
			Assert.Equal(CellState.EQUIPPED, Cell("hat_cap").GetState());
		}

		[Fact]
		public void CellStatesFollowOwnershipAndTheEquippedItemOfEachCategory()
		{
			Boot(() => SaveDataManager.SetString("equipped_item_hats", "hat_cap"));
			OpenScreen();
			Assert.Equal(CellState.EQUIPPED, Cell("hat_cap").GetState());
			Assert.Equal(CellState.UNLOCKED, Cell("hat_none").GetState());
			Assert.Equal(CellState.LOCKED, Cell("hat_crown").GetState());
			Assert.Equal(CellState.EQUIPPED, Cell("skin_default").GetState());
			Assert.Equal(CellState.LOCKED, Cell("skin_blue").GetState());
		}

		[Fact]
		public void ASkippedRewardVideoDoesNotEquipButAFailedOneDoes()
		{
			Boot();
			OpenScreen();
			// The ad network stand-in never skips, so the skip is handed to the cell's ad callback.
			typeof(InventoryItemCellBase).GetMethod("OnVideoToEquipAdFinished", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Cell("hat_cap"), new object[] { AdsManager.VideoResult.Skipped });
			Assert.Equal(CellState.UNLOCKED, Cell("hat_cap").GetState());
			Assert.Null(SaveDataManager.GetString("equipped_item_hats", null));
			Engine.InternetReachability = NetworkReachability.NotReachable;
			Click(GRID + "/Category(Clone)/Cells/hat_cap");
			Assert.Contains("customise_screen_equip_reward_ad: FailedNoInternet", m_out.ToString());
			Assert.Equal("hat_cap", SaveDataManager.GetString("equipped_item_hats", null));
		}

		[Fact]
		public void MissionHandlerLoadedAfterBootShowsTheQuestAndSwapSwapsIt()
		{
			Boot();
			MissionHandler handler = Load<MissionHandler>("Prefabs/MissionHandler");
			Assert.Contains("Name: \"Play 3 games\"\n      Progress: \"0/3\"\n      Reward: \"50\"", Engine.Show());
			handler.gameObject.SetActive(false);
			Engine.Frame();
			handler.gameObject.SetActive(true);
			Assert.Equal("Play 3 games", Widgets);
			Click(WIDGET + "/Swap");
			Assert.Contains("Analytics: mission_swap mission_id=play_3_games amount=50", m_out.ToString());
			Engine.Run(0.5f);
			Assert.Equal("Score 100 in one game", Widgets);
			Assert.Equal(1, SaveDataManager.GetInt("current_quest_index", 0));
		}

		[Fact]
		public void SequentialMissionIndexWrapsToTheFirstQueuedQuest()
		{
			Boot(() => SaveDataManager.SetInt("current_quest_index", 3));
			Load<MissionHandler>("Prefabs/MissionHandler");
			Assert.Equal("Watch a video", Widgets);
			Click(WIDGET + "/Swap");
			Engine.Run(0.5f);
			Assert.Equal("Play 3 games", Widgets);
			Assert.Equal(0, SaveDataManager.GetInt("current_quest_index", -1));
		}

		[Fact]
		public void ACompleteQuestRewardsThenSwapsAfterItsAnimation()
		{
			Boot(() => SaveDataManager.SetString("quest_system_state", "{\"active\":[{\"id\":\"play_3_games\",\"progress\":3}]}"));
			int reward = 0;
			MissionEvents.MissionIntEvent rewarded = amount => reward = amount;
			MissionEvents.MissionRewarded += rewarded;
			Load<MissionHandler>("Prefabs/MissionHandler");
			MissionEvents.MissionRewarded -= rewarded;
			Assert.Equal(50, reward);
			Assert.Contains("Analytics: mission_complete mission_id=play_3_games name=Play 3 games amount=50 reward_type=coin", m_out.ToString());
			Engine.Run(0.5f);
			Assert.Equal("Score 100 in one game", Widgets);
			Assert.Equal(0, Quests.QuestSystem.Instance.GetCompletedQuestCount());
		}
	}
}
