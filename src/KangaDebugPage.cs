using Core.Utils;
using Kanga;
using KangaObjects;
using UnityEngine;

/// <summary>
/// Kanga debug page: the player and game ids the Kanga server gave and the game settings' AB group.
/// </summary>
public class KangaDebugPage : EllavioDebugPage
{
    /// <summary>
    /// Only the Kanga lines; the Core page already shows the version lines.
    /// </summary>
    protected override void AddTextStringsToList()
    {
        var auth = MonoSingleton<Server>.Instance.AuthDetails;
        string playerId = auth != null ? auth.authPlayerId : null;
        string gameId = auth != null ? auth.authGameId : null;

        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
        string abGroup = gameSettings != null ? gameSettings.abGroup : null;

        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Player ID: " + playerId, Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Game ID: " + gameId, Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("AB Group: " + abGroup, Color.black, 14, TextAnchor.MiddleCenter));
    }
}
