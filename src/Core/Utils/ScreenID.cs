namespace Core.Utils
{
    /// <summary>
    /// The game's screens. MenuObserver.GetScreenFromString matches a value's name against a
    /// screen prefab's name or a name in server data, so each name is spelled as its screen.
    /// </summary>
    public enum ScreenID
    {
        NONE = 0,

        CustomiseScreen,

        /// <summary>
        /// Must stay last: GetScreenFromString loops up to it.
        /// </summary>
        NUM_INDEXES
    }
}
