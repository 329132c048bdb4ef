/*
 * Creates, loads and updates the player through the Users requests and reports each outcome to one
 * IDelegateCreate. CreatePlayer saves the new auth details and initialises Handler with the player
 * id before announcing the player. GetPlayer then fetches by that stored id, so it depends on auth
 * details already being present. Every field update shares one success path that forwards the
 * returned player to SetPlayer, the same method GetPlayer uses. Every error collapses to Error()
 * without its table.
 */
using UnityEngine;

using KangaObjects;
using KangaRequests;

using Kanga;

using Core.Utils;
using Core.Debugging;
using Core.Analytics;

using System.Collections;

namespace KangaServer
{
	public class PlayerServer : Core.Utils.BaseServer
	{
		public interface IDelegateCreate
		{
			void PlayerCreated(Player player);
			void SetPlayer(Player player);
			void Error();
		}
		IDelegateCreate m_delegateCreate;
		
		
		public PlayerServer(IDelegateCreate myDelegateCreate) : base(myDelegateCreate as Core.Utils.RequestBaseBehaviour)
		{
			this.m_delegateCreate = myDelegateCreate;
		}
		
		public void CreatePlayer(Hashtable abGroup = null)
		{
			Debugger.Log("created player", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			// The device's language code goes with the create request; abGroup is passed through
			// unchanged and may be null.
			string langCode = Core.Utils.MonoSingleton<Core.Utils.DeviceSettingsManager>.Instance.Settings.GetLanguageCode();

			Users.CreateUser(langCode, NewPlayerError, NewPlayerSuccess, abGroup: abGroup);
		}

		private void NewPlayerSuccess(ResponseObjectHandler response)
		{
			Debugger.Log ("created new blank player", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			// Handler.Initialize reads authPlayerId from the same AuthDetails object that SaveAuth
			// has just been given the response, so the two calls keep this order.
			MonoSingleton<Server> .Instance.AuthDetails.SaveAuth (response);
			Handler.Initialize(MonoSingleton<Server>.Instance.AuthDetails.authPlayerId);
			// The created player is taken as hit 0 of the response.
			Player newResponse = response.GetHitFromIndex<Player> (0);
			m_delegateCreate.PlayerCreated (newResponse);
		}
		
		private void NewPlayerError(Hashtable error)
		{
			m_delegateCreate.Error();
		}
		
		public void GetPlayer()
		{
			Debugger.Log("get player", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			// The options carry a one-element id array holding only the stored player id, so hit 0
			// of the response is read as that player.
			Users.UsersOptions options = new Users.UsersOptions(new string[] { MonoSingleton<Server>.Instance.AuthDetails.authPlayerId });
			Users.GetUsers(options, this.GetPlayerError, this.GetPlayerSuccess, null);
		}

		private void GetPlayerSuccess(ResponseObjectHandler response)
		{
			Debugger.Log("get player success", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
            Player playerResponse = response.GetHitFromIndex<Player>(0);
            m_delegateCreate.SetPlayer (playerResponse);
            
            // The consent record comes from the response's helper objects and reaches GDPRManager
            // after the delegate already has the player.
            GDPRConsentRecord record = response.GetHelperObject<GDPRConsentRecord>();
            MonoSingleton<Core.GDPR.GDPRManager>.Instance.SetConsentRecord(record);
		}
		
		private void GetPlayerError(Hashtable error)
		{
			m_delegateCreate.Error();
		}
		
		public void UpdatePlayer(string countryCode)
		{
			Debugger.Log("UpdatePlayer", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			// Each update method fills just one named UpdateOptions argument and shares the
			// success and error handlers below.
			Users.UpdateOptions options = new Users.UpdateOptions(countryCode: countryCode);
			Users.UpdateUser(options, this.UpdatePlayerError, this.UpdatePlayerSuccess, null);
		}

		public void UpdatePlayerAdvertisingID(string advertisingID)
		{
			Debugger.Log("UpdatePlayerAdvertisingID", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			Users.UpdateOptions options = new Users.UpdateOptions(advertisingID: advertisingID);
			Users.UpdateUser(options, this.UpdatePlayerError, this.UpdatePlayerSuccess, null);
		}

		public void UpdatePlayerVendorID(string vendorID)
		{
			Debugger.Log("UpdatePlayerVendorID", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			Users.UpdateOptions options = new Users.UpdateOptions(vendorID: vendorID);
			Users.UpdateUser(options, this.UpdatePlayerError, this.UpdatePlayerSuccess, null);
		}

		public void UpdatePlayerNotificationToken(string token)
		{
			Debugger.Log("UpdatePlayerNotificationToken", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			Users.UpdateOptions options = new Users.UpdateOptions(notificationToken: token);
			Users.UpdateUser(options, this.UpdatePlayerError, this.UpdatePlayerSuccess, null);
		}
		
		private void UpdatePlayerSuccess(ResponseObjectHandler response)
		{
			Debugger.Log("UpdatePlayerSuccess", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
			// Updates answer with the player, which goes to SetPlayer exactly as a fetched player
			// does.
			Player playerResponse = response.GetHitFromIndex<Player> (0);
			m_delegateCreate.SetPlayer (playerResponse);
		}

		private void UpdatePlayerError(Hashtable error)
		{
			m_delegateCreate.Error();
		}

		public void UpdateAcquisition(string playerID, Player.Acquisition acquisition)
		{
			// Here the player id is passed in explicitly rather than read from the stored auth
			// details as GetPlayer does.
			var requestOptions = new Users.UpdatePlayerAcquisitionDataOptions(playerID, acquisition);
			Users.UpdatePlayerAcquisitionData(requestOptions, UpdatePlayerAcquisitionError, UpdatePlayerAcquisitionSuccess);
		}

		private void UpdatePlayerAcquisitionSuccess(ResponseObjectHandler response)
		{
		}

		private void UpdatePlayerAcquisitionError(Hashtable error)
		{
		}
	}
} // end namespace
