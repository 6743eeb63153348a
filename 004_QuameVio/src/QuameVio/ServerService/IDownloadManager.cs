/*
 * Defines a set of file states and a service contract that maps a file name with extension to a
 * local path, either by lookup or by generating one.
 */
namespace QuameVio.ServerService
{
    public enum FileStateEnum
    {
        Unknown,
        Ready,
        SavingLocally,
        Downloading,
        Queued,
        NotQueued,
        UnverifiedLocal,
        Processing,
    }

    public interface IDownloadManager : IService
    {
        string GetLocalPath(string filenameWithExtension);

        string GenerateLocalPath(string filenameWithExtension);
    }
}
