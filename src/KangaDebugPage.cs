using Core.Utils;
using Kanga;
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
        AuthDetails auth = MonoSingleton<Server>.Instance.AuthDetails;
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Player ID: " + auth.authPlayerId, Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("Game ID: " + auth.authGameId, Color.black, 14, TextAnchor.MiddleCenter));
        m_debugText.Add(new EllavioDebugMenu.DebugTextConfig("AB Group: " + GameSettingsManager.Instance.GetGameSettings().abGroup, Color.black, 14, TextAnchor.MiddleCenter));
    }
}
