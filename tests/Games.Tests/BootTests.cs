// The game's start: player and game settings from the stand-in server.
using Core.Utils;
using Kanga;
using KangaObjects;
using Xunit;

namespace Games.Tests
{
	public class BootTests
	{
		[Fact]
		public void BootCreatesThePlayerAndMapsTheServersSettings()
		{
			GameRun.NewDevice();
			GameRun.Boot();

			string playerId = MonoSingleton<PlayerHandler>.Instance.GetPlayerID();
			Assert.False(string.IsNullOrEmpty(playerId));
			Assert.Equal(playerId, MonoSingleton<Server>.Instance.AuthDetails.authPlayerId);
			Assert.Single(GameRun.Documents("Player"));

			GameSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
			Assert.Equal(MonoSingleton<Server>.Instance.AuthDetails.authGameId, settings.gameID);
			// "crossPromotionGlobalSettings" on the server fills the field crossPromotionSettings.
			Assert.Equal(3, settings.crossPromotionSettings.maxAdDownloadTime);
			Assert.Contains("DE", settings.gdpr.euCountries);
		}
	}
}
