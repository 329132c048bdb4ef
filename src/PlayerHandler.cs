using Core.Debugging;
using Core.Utils;
using Kanga;
using KangaObjects;
using KangaServer;

/// <summary>
/// Starts the player: on start it creates one on the server, or, when auth details are saved
/// from an earlier run, fetches that player.
/// </summary>
public class PlayerHandler : MonoSingleton<PlayerHandler>, PlayerServer.IDelegateCreate
{
    protected override void Init()
    {
        PlayerServer server = new PlayerServer(this);

        if (string.IsNullOrEmpty(GetPlayerID()))
        {
            server.CreatePlayer();
        }
        else
        {
            server.GetPlayer();
        }
    }

    /// <summary>
    /// The id saved from the server's auth details; empty until the player is created.
    /// </summary>
    public string GetPlayerID()
    {
        return MonoSingleton<Server>.Instance.AuthDetails.authPlayerId;
    }

    #region Server delegate
    public void PlayerCreated(Player player)
    {
    }

    public void SetPlayer(Player player)
    {
    }

    public void Error()
    {
        Debugger.Log("Player request failed", Debugger.Severity.MESSAGE, Debugger.Category.DEFAULT);
    }
    #endregion
}
