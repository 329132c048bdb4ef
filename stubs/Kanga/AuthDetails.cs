// Stand-in for the Kanga SDK's authentication details: the game and player ids, kept in PlayerPrefs.
using UnityEngine;

namespace Kanga
{
    public class AuthDetails
    {
        internal const string GAME_ID_KEY = "kanga_auth_game_id";
        internal const string PLAYER_ID_KEY = "kanga_auth_player_id";

        public string authGameId;
        public string authPlayerId;

        internal AuthDetails(string gameId)
        {
            authGameId = PlayerPrefs.GetString(GAME_ID_KEY, gameId);
            authPlayerId = PlayerPrefs.GetString(PLAYER_ID_KEY, string.Empty);
        }

        // Takes and saves the ids of a CreateUser answer.
        public void SaveAuth(ResponseObjectHandler response)
        {
            authPlayerId = response.m_authPlayerId;
            authGameId = response.m_authGameId;
            PlayerPrefs.SetString(GAME_ID_KEY, authGameId);
            PlayerPrefs.SetString(PLAYER_ID_KEY, authPlayerId);
            PlayerPrefs.Save();
        }
    }
}
