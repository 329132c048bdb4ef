namespace Kanga.Utils
{
    /// <summary>
    /// Static events of the server layer. Static events keep their subscribers alive, so listeners
    /// must remove their handlers when they go.
    /// </summary>
    public static class KangaEvents
    {
        public delegate void KangaEvent();

        /// <summary>
        /// Raised after every game settings answer, whether or not it replaced the settings held.
        /// </summary>
        public static event KangaEvent GameSettingsUpdated;
        public static void SendGameSettingsUpdated()
        {
            if (GameSettingsUpdated != null)
            {
                GameSettingsUpdated();
            }
        }
    }
}
