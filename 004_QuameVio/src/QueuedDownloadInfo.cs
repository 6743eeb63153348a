/*
 * Holds one queued download request: a file name with its extension, a callback that takes a bool
 * and a string, and a force-redownload flag.
 */
using System;

public struct QueuedDownloadInfo
{
    public string m_fileName;
    public Action<bool, string> m_callback;
    public bool m_forceRedownload;

    public QueuedDownloadInfo(string filenameWithExt, Action<bool, string> callback, bool forceRedownload)
    {
        // Zeroes every field first; the three assignments below then fill in the values.
        this = default(QueuedDownloadInfo);
        m_fileName = filenameWithExt;
        m_callback = callback;
        m_forceRedownload = forceRedownload;
    }

    /// <summary>
    /// Gives the same result as the constructor, using an object initializer on a zeroed value.
    /// </summary>
    public static QueuedDownloadInfo GetInstance(string fileName, Action<bool, string> callback, bool forceRedownload)
    {
        return new QueuedDownloadInfo() { m_fileName = fileName, m_callback = callback, m_forceRedownload = forceRedownload };
    }
}
