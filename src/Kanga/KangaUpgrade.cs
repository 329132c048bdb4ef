namespace Kanga
{
    /// <summary>
    /// One upgrade level as the server lists it.
    /// </summary>
    [System.Serializable]
    public class KangaUpgrade : ServerObjectDocument
    {
    }
}
