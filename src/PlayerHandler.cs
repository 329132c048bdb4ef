using Core.Debugging;
using Core.Utils;
using Kanga;
using KangaObjects;
using KangaServer;

/// <summary>
/// Holds the player: on start it creates one on the server, or, when auth details are saved
/// from an earlier run, fetches that player.
/// </summary>
public class PlayerHandler : MonoSingleton<PlayerHandler>, PlayerServer.IDelegateCreate
{
    private PlayerServer m_server;
    private Player m_player;

    protected override void Init()
    {
        m_server = new PlayerServer(this);

        if (string.IsNullOrEmpty(MonoSingleton<Server>.Instance.AuthDetails.authPlayerId))
        {
            m_server.CreatePlayer();
        }
        else
        {
            m_server.GetPlayer();
        }
    }

    /// <summary>
    /// The player as the server last answered; null until it answers.
    /// </summary>
    public Player GetPlayer()
    {
        return m_player;
    }

    /// <summary>
    /// The id the server gave the player: the held player's, else the saved auth details' (empty
    /// until the player is created).
    /// </summary>
    public string GetPlayerID()
    {
        if (m_player != null && !string.IsNullOrEmpty(m_player.objectID))
        {
            return m_player.objectID;
        }
        return MonoSingleton<Server>.Instance.AuthDetails.authPlayerId ?? string.Empty;
    }

    #region Server delegate
    public void PlayerCreated(Player player)
    {
        m_player = player;
    }

    public void SetPlayer(Player player)
    {
        m_player = player;
    }

    public void Error()
    {
        Debugger.Log("Player request failed", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
    }
    #endregion
}
