/// <summary>
/// Priority in asset downloading.
/// Use the values to compare if one priority is higher or lower and use it as a parameter
/// in the download call
/// </summary>
public enum Priority
{
    Low = 0,
    Normal = 1,
    High = 2,
    Critical = 3,
    /// <summary>
    /// The queue sorts on these integer values, highest first, so PlayerBlocked runs ahead of
    /// Critical.
    /// </summary>
    PlayerBlocked = 10,
}

namespace QuameVio.ServerService
{
    public interface IPriorityDownloadManager : IDownloadManager
    {
        /// <summary>
        /// Get the local path of a remote file.
        /// The file will be downloaded with the specific priority
        /// After the file is download then the callback will be called
        /// </summary>
        void GetLocalPathAsync(DownloadRequest request);
    }
}
