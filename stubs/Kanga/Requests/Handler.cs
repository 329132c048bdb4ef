// Stand-in for the Kanga SDK's request handler setup: the player later requests act for.
using Kanga.StandIn;

namespace KangaRequests
{
    public static class Handler
    {
        public static void Initialize(string playerId)
        {
            Backend.SetSessionPlayer(playerId);
        }
    }
}
