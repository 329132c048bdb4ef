// Stand-in for the Kanga SDK's authentication details: the game and player ids, kept in PlayerPrefs.
using System.Collections;
using UnityEngine;

namespace Kanga
{
    /// <summary>
    /// Loaded when the Server is created; SaveAuth stores a CreateUser answer's ids so the next
    /// run finds the same player.
    /// </summary>
    public class AuthDetails
    {
        internal const string GAME_ID_KEY = "kanga_auth_game_id";
        internal const string PLAYER_ID_KEY = "kanga_auth_player_id";

        public string authGameId = string.Empty;
        public string authPlayerId = string.Empty;

        internal AuthDetails()
        {
        }

        /// <summary>
        /// Reads the saved ids; the game id is the app's own until an answer says otherwise.
        /// </summary>
        internal void Load(string gameId)
        {
            authGameId = PlayerPrefs.GetString(GAME_ID_KEY, gameId ?? string.Empty);
            authPlayerId = PlayerPrefs.GetString(PLAYER_ID_KEY, string.Empty);
        }

        /// <summary>
        /// Takes the ids from a CreateUser answer and saves them; an answer without them changes
        /// nothing.
        /// </summary>
        public void SaveAuth(ResponseObjectHandler response)
        {
            Hashtable auth = response == null ? null : response.Auth;
            if (auth == null || string.IsNullOrEmpty(auth["playerId"] as string))
            {
                Debug.LogWarning("Kanga: SaveAuth got an answer without auth details");
                return;
            }
            authPlayerId = (string)auth["playerId"];
            authGameId = auth["gameId"] as string ?? authGameId;
            PlayerPrefs.SetString(GAME_ID_KEY, authGameId);
            PlayerPrefs.SetString(PLAYER_ID_KEY, authPlayerId);
            PlayerPrefs.Save();
        }
    }
}
