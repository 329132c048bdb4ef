// Server wrappers (player, inventory, upgrades), share cell, render rig and tweens.
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Utils;
using Kanga;
using Kanga.Market;
using Kanga.StandIn;
using KangaServer;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Games.Tests
{
	public class ServerAndUtilityTests : UpgradesServer.IDelegate, PostcardServer.IDelegate
	{
		private readonly List<string> m_answers = new List<string>();

		void UpgradesServer.IDelegate.GotUpgrades(KangaUpgrade[] upgrades, bool cached)
		{
			// Each answer is recorded as the cached flag and the object IDs, for example
			// "False:upgrade-speed-1,upgrade-magnet-1".
			m_answers.Add(cached + ":" + string.Join(",", Array.ConvertAll(upgrades, u => u.objectID)));
		}

		void UpgradesServer.IDelegate.GetUpgradesFail(Hashtable errorTable) => m_answers.Add("Fail:" + errorTable["message"]);

		void PostcardServer.IDelegate.GetPostcardsSuccess(ResponseObjectHandler objHandler) => m_answers.Add("Postcards");

		void PostcardServer.IDelegate.GetPostcardsFail(Hashtable error) => m_answers.Add("Postcards fail:" + error["message"]);

		/// <summary>
		/// Reboot restarts on the same folder and boots, then returns the player ID in use, so IDs
		/// can be compared across boots.
		/// </summary>
		private static string Reboot(string folder)
		{
			GameRun.Restart(folder);
			GameRun.Boot();
			return PlayerHandler.Instance.GetPlayerID();
		}

		[Fact]
		public void PlayerIsCreatedInTheDeviceLanguageAndUpdated()
		{
			string lang = Environment.GetEnvironmentVariable("LANG");
			// LANG is changed only for this boot and restored straight after it, so later tests
			// keep the non-EU locale. The player document takes "de" from "de_DE.UTF-8".
			Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
			GameRun.NewDevice();
			GameRun.Boot();
			Environment.SetEnvironmentVariable("LANG", lang);
			Assert.Equal("de", GameRun.Documents("Player")[0]["languageCode"]);

			PlayerServer server = new PlayerServer(PlayerHandler.Instance);
			server.UpdatePlayer("DE");
			Engine.Run(0.2f);
			Assert.Equal("DE", GameRun.Documents("Player")[0]["countryCode"]);
		}

		[Fact]
		public void SecondBootGetsThePlayerAndHandsOnItsConsents()
		{
			string folder = GameRun.NewDevice();
			GameRun.Boot();
			string id = PlayerHandler.Instance.GetPlayerID();
			Backend.Add("GDPRConsentRecord", "{\"objectID\":\"" + GameRun.Documents("GDPRConsentRecord")[0]["objectID"] + "\",\"playerID\":\"" + id
				+ "\",\"consents\":[{\"consentID\":\"1\",\"status\":\"admin_revoked\",\"deviceTime\":0}]}");
			SaveDataManager.SetBool("agreed_", "1", true);

			// The second boot keeps the same player and creates no second Player document. The
			// local flag reads false even with a default of true, so false was stored from the
			// server record.
			Assert.Equal(id, Reboot(folder));
			Assert.Single(GameRun.Documents("Player"));
			Assert.False(SaveDataManager.GetBool("agreed_", "1", true));
		}

		[Fact]
		public void OwnershipComesFromThePlayersInventory()
		{
			string folder = GameRun.NewDevice();
			GameRun.Boot();
			// The inventory lists only hat_crown. After the reboot the ownership flags follow the
			// order of GetInventoryItems: the first four are owned and the last two are not.
			Backend.Add("Inventory", "{\"playerID\":\"" + PlayerHandler.Instance.GetPlayerID() + "\",\"items\":[\"hat_crown\"]}");
			Reboot(folder);

			var manager = InventoryItemManager.Instance;
			Assert.Equal(new[] { true, true, true, true, false, false }, manager.GetInventoryItems().ConvertAll(manager.GetPlayerOwnsInventoryItem));
		}

		[Fact]
		public void UpgradesArriveInOrderCachedFirstWhenCachedAndFailuresAreTold()
		{
			GameRun.NewDevice();
			UpgradesServer server = new UpgradesServer(this);
			// The first request brings one fresh answer. The second brings the cached answer, then
			// a fresh one.
			server.RequestUpgrades();
			Engine.Run(0.1f);
			server.RequestUpgrades();
			Engine.Run(0.1f);
			// Offline, the upgrade request still gives its cached answer before the failure. The
			// postcard request has no cached answer and only fails, with the same message.
			Engine.InternetReachability = NetworkReachability.NotReachable;
			server.RequestUpgrades();
			new PostcardServer(this).GetPostcards();
			Engine.Run(0.1f);
			Assert.Equal(new[] { "False:upgrade-speed-1,upgrade-magnet-1", "True:upgrade-speed-1,upgrade-magnet-1", "False:upgrade-speed-1,upgrade-magnet-1",
				"True:upgrade-speed-1,upgrade-magnet-1", "Fail:The server cannot be reached.", "Postcards fail:The server cannot be reached." }, m_answers);
		}

		[Fact]
		public void PressedCellSharesItsPartAndTheShareLink()
		{
			GameRun.NewDevice();
			GameRun.Boot();
			PopupShareMoment popup = PopupBase.ShowPopup<PopupShareMoment>("Prefabs/Popups/PopupShareMoment");
			Texture2D shot = new Texture2D(4, 4, TextureFormat.RGB24, false);
			// The shot texture is shown as is, and 42 fills the Score text.
			popup.Init(shot, null, null, null, "Joey", 42);
			Transform part = popup.transform.Find("Cell0/Part");
			Assert.Same(shot, part.Find("Shot").GetComponent<RawImage>().texture);
			Assert.Equal("Kanga 42", part.Find("Name").GetComponent<Text>().text + " " + part.Find("Score").GetComponent<Text>().text);

			Assert.True(Engine.Click("Canvas/PopupShareMoment(Clone)/Cell1/Share"));
			// Share on Cell1 hands the share sheet a 200 by 100 image and the share link as its
			// text.
			Assert.Equal(new[] { 200, 100 }, new[] { ShareSheet.LastImage.width, ShareSheet.LastImage.height });
			Assert.Equal("https://share.example.com/standin-game", ShareSheet.LastText);
		}

		[Fact]
		public void RigRendersInFrontOfItsCamera()
		{
			GameRun.NewDevice();
			RenderTextureRig rig = PopupBase.ShowPopup<PopupShareMoment>("Prefabs/Popups/PopupShareMoment").GetComponentInChildren<RenderTextureRig>();
			rig.Init(new GameObject("Moment"), 64, 32);
			// The rig places its copy of the object 1000 units along z from itself.
			Assert.Equal(new Vector3(0, 0, 1000), rig.transform.Find("Moment(Clone)").localPosition);

			RenderTexture screen = RenderTexture.active = new RenderTexture(8, 8, 24);
			Texture2D image = rig.Render();
			// Render puts back the render target that was active before it.
			Assert.Same(screen, RenderTexture.active);
			// The active target is cleared so later tests do not inherit it.
			RenderTexture.active = null;
			Assert.Equal(new[] { 64, 32 }, new[] { image.width, image.height });
		}

		[Fact]
		public void TweensRunFrameByFrameToTheirTargets()
		{
			GameRun.NewDevice();
			GameObject go = new GameObject("Tweens");
			Image image = go.AddComponent<Image>(), tinted = new GameObject("Tinted").AddComponent<Image>();
			CanvasGroup group = go.AddComponent<CanvasGroup>();
			SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
			Transform[] t = Array.ConvertAll(new[] { "A", "B", "C" }, name => new GameObject(name).transform);
			Vector3 target = new Vector3(3, 2, 1);
			bool called = false;
			foreach (IEnumerator tween in new[] {
				GraphicUtils.MakeGraphicVisibleInTime(image, Ease.Type.CUBIC_IN, 0.5f),
				GraphicUtils.ChangeColorInTime(tinted, Color.white, Color.red, Ease.Type.QUINT_OUT, 0.5f),
				GraphicUtils.MakeCanvasGroupInvisibleInTime(group, Ease.Type.CIRC_OUT, 0.5f),
				GraphicUtils.MakeSpriteVisibleInTime(sprite, Ease.Type.QUINT_IN, 0.5f),
				GraphicUtils.MakeTransformScaleInTime(t[0], 0, 2, Ease.Type.CUBIC_OUT, 0.5f),
				GraphicUtils.MakeTransformPositionInTime(t[1], default(Vector3), target, Ease.Type.LINEAR, 0.5f, 0, () => called = true),
				GraphicUtils.MakeTransformLocalPositionInTime(t[2], default(Vector3), target, Ease.Type.LINEAR, 0.5f) })
			{
				// Every tween runs as a coroutine on the image's component, so all of them advance
				// on the same frames.
				image.StartCoroutine(tween);
			}

			Engine.Run(0.25f);
			// Halfway through the 0.5 s linear tween to x = 3, x should be near 1.5. The range
			// allows for frame timing.
			Assert.InRange(t[1].position.x, 1.2f, 1.8f);

			// A total of 0.55 s passes the 0.5 s length, so every tween has ended and the callback
			// has run.
			Engine.Run(0.3f);
			Assert.Equal(new[] { 1f, 0f, 1f, 2f }, new[] { image.color.a, group.alpha, sprite.color.a, t[0].localScale.x });
			Assert.Equal(Color.red, tinted.color);
			Assert.Equal(new[] { target, target }, new[] { t[1].position, t[2].localPosition });
			Assert.True(called);
		}

		[Theory]
		[InlineData(Ease.Type.CUBIC_IN, 3.25f)]
		[InlineData(Ease.Type.CUBIC_OUT, 10.75f)]
		[InlineData(Ease.Type.QUINT_IN, 2.3125f)]
		[InlineData(Ease.Type.QUINT_OUT, 11.6875f)]
		[InlineData(Ease.Type.CIRC_OUT, 10.660254f)]
		[InlineData(Ease.Type.LINEAR, 7f)]
		public void EaseCurves(Ease.Type type, float half)
		{
			// The ease takes time, start, change and duration. Halfway for CUBIC_IN is 2 + 10 ×
			// 0.125 = 3.25, and for CIRC_OUT it is 2 + 10 × √0.75 ≈ 10.660254.
			var ease = Ease.GetEase(type);
			Assert.Equal(2, ease(0, 2, 10, 1), 4);
			Assert.Equal(half, ease(0.5f, 2, 10, 1), 4);
			Assert.Equal(12, ease(1, 2, 10, 1), 4);
			// A duration of 0 returns the end value, 12, instead of dividing by zero.
			Assert.Equal(12, ease(0, 2, 10, 0), 4);
		}

		[Fact]
		public void ATweensLastFrameLandsOnItsTarget()
		{
			GameRun.NewDevice();
			Image image = new GameObject("Fade").AddComponent<Image>();
			image.StartCoroutine(GraphicUtils.MakeGraphicInvisibleInTime(image, Ease.Type.LINEAR, 0.11f));
			List<float> alphas = new List<float>();
			for (int frame = 0; frame < 12; frame++)
			{
				Engine.Frame();
				alphas.Add(image.color.a);
			}
			// Twelve frames cover the 0.11 s fade, and the last alpha is exactly 0, so the final
			// frame lands on the target.
			Assert.Equal(0f, alphas[alphas.Count - 1]);
		}
	}
}
