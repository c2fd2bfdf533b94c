/*
 * Lists four download modes, NotSet marking none chosen.
 */
namespace EVDERIADataManager
{
    public enum DownloadMode
    {
        PreDownload,
        OnDemandDownload,
        NotDownloaded,
        NotSet
    }
}
