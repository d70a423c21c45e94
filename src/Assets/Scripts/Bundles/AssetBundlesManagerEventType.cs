/*
 * Event kinds for bundle downloads: finished, failed, or progress updated.
 */
namespace Assets.Scripts.Bundles
{
    public enum AssetBundlesManagerEventType
    {
        Downloaded,
        DownloadFailed,
        DownloadProgressUpdated
    }
}
