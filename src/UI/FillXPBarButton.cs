using System;
using Core.Audio;
using UI;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Script for spending rewarded video for the exact amount of xp to reach the next level
	/// </summary>
	public class FillXPBarButton : Core.Utils.BaseBehaviour
	{
		// consts
		public const string LOCATION_FILL_UP = "fill_xp";
		public const string AUDIO_FILL_XP = "fill_xp";
		// Variables
		[SerializeField] private GameObject m_button;

		private Action m_videoCallback;

		/// <summary>
		/// Configure the XP button
		/// </summary>
		/// <param name="xpToGive">The XP reward given to the user</param>
		public void Config(int xpToGive, Action callBack = null)
		{
			// The callback is stored after the visibility check; TryShowButton does not use it.
			TryShowButton(xpToGive);
			m_videoCallback = callBack;
		}

		/// <summary>
		/// Called when the button is pressed - trys to show a video
		/// </summary>
		public void OnPressed()
		{
			AudioManager.Instance.PlayOneShot(AUDIO_FILL_XP, 2);

			SendPressedAnalytics();

			Core.Ads.AdsManager.Instance.ShowUserRequestedAd((Core.Ads.AdsManager.VideoResult result) =>
			{
				switch(result)
				{
					case Core.Ads.AdsManager.VideoResult.Finished:
						AwardXP();
						break;
					case Core.Ads.AdsManager.VideoResult.Skipped:
						break;
					case Core.Ads.AdsManager.VideoResult.Failed:
						break;
					case Core.Ads.AdsManager.VideoResult.FailedNoInternet:
						Core.Utils.PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", null);
						break;
					default:
						break;
				}
			}, LOCATION_FILL_UP);
		}

		private void AwardXP()
		{
			// The XP needed is read at award time, not when the button was configured, so it still
			// reaches exactly the next level if XP changed meanwhile.
			int xpToLevelUp = Core.XP.XPManager.Instance.GetXPRequiredToLevelUp();
			Core.XP.XPManager.Instance.GiveXP(xpToLevelUp);

			if(m_videoCallback != null)
			{
				m_videoCallback();
			}

			// The button is hidden after one award, so one display gives at most one video.
			m_button.SetActive(false);
		}

		private void SendDisplayedAnalytics()
		{
			Core.Analytics.Dispatcher.SendEvent("video_to_level_up_offered");
		}

		private void SendPressedAnalytics()
		{
			Core.Analytics.Dispatcher.SendEvent("video_to_level_up_accepted");
		}

		/// <summary>
		/// Shows the button (if required conditions are met)
		/// </summary>
		public void TryShowButton(int xpToGive)
		{
			KangaObjects.GameSettings gameSettings = Kanga.GameSettingsManager.Instance.GetGameSettings();

			int xpRequiredToLevelUp = Core.XP.XPManager.Instance.GetXPRequiredToLevelUp();
			int xpRangeDifToShowButton = gameSettings.xpSystemSettings.videoForLevelUpXPRange;

			bool willLevelUp = Core.XP.XPManager.Instance.WillLevelUp(xpToGive);

			bool canShowVideo = Core.Ads.AdsManager.Instance.CanShowUserRequestedAd(LOCATION_FILL_UP);
			// The button shows only when the gap left after xpToGive is under
			// videoForLevelUpXPRange, e.g. 50 needed minus 30 given leaves 20, shown if the range
			// is 25. A negative gap clamps to 0.
			bool hasEnoughXpToDisplay = xpRangeDifToShowButton > Mathf.Clamp(xpRequiredToLevelUp - xpToGive, 0, Single.MaxValue);

			bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;

			// Also hidden when xpToGive alone already levels the player up, when no ad is
			// available, or when there is no network.
			if(canShowVideo && hasEnoughXpToDisplay && hasInternet && !willLevelUp)
			{
				m_button.SetActive(true);
				// The offered event fires on every call that shows the button.
				SendDisplayedAnalytics();
			}
			else
			{
				m_button.SetActive(false);

			}
		}
	}
}
