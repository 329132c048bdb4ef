using Core.Utils;

namespace Core.AssetDownload
{
    /// <summary>
    /// Base of the components that a downloaded asset bundle's prefab carries (e.g. UI.Postcard).
    /// </summary>
    public class DownloadedAsset : BaseBehaviour
    {
    }
}
