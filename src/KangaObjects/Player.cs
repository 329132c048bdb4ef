using Kanga;

namespace KangaObjects
{
    /// <summary>
    /// The player as the server keeps it.
    /// </summary>
    [System.Serializable]
    public class Player : ServerObjectDocument
    {
        /// <summary>
        /// Where the install came from, as the attribution service reports it.
        /// </summary>
        [System.Serializable]
        public class Acquisition : ServerObjectBase
        {
        }
    }
}
