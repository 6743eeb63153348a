/*
 * Records one file's download state: its download URI, local path, state, modification times on
 * server and client, and sizes on server and client. The struct is immutable from outside. Each
 * Set or Change method returns a new copy with one field replaced and leaves the receiver
 * unchanged, so a caller must store the returned value, for example back into its map, for the
 * change to take effect. Because it is a value type, every copy held elsewhere stays independent.
 */
namespace QuameVio.ServerService {

	public struct FileInfo {

		public FileInfo(string filename, string downloadUri, string localPath, FileStateEnum fileState, System.DateTimeOffset lastModifiedOnServer, System.DateTimeOffset lastModifiedOnClient, long fileSizeOnServer, long fileSizeOnClient) : this() {
			Filename = filename;
			DownloadUri = downloadUri;
			LocalPath = localPath;
			FileState = fileState;
			LastModifiedOnServer = lastModifiedOnServer;
			LastModifiedOnClient = lastModifiedOnClient;
			FileSizeOnServer = fileSizeOnServer;
			FileSizeOnClient = fileSizeOnClient;
		}

		/// <summary>
		/// The other fields stay at their defaults: null URI and path, default DateTimeOffsets and
		/// zero sizes. IsDownloadedAndUpToDate treats a default server time as not up to date.
		/// </summary>
		public FileInfo(string filenameWithExtension, FileStateEnum fileState) : this() {
			Filename = filenameWithExtension;
			FileState = fileState;
		}

		public string Filename { get; private set; }

		public string DownloadUri { get; private set; }

		public string LocalPath { get; private set; }

		public FileStateEnum FileState { get; private set; }

		public System.DateTimeOffset LastModifiedOnServer { get; private set; }

		public System.DateTimeOffset LastModifiedOnClient { get; private set; }

		public long FileSizeOnServer { get; private set; }

		public long FileSizeOnClient { get; private set; }

		/// <summary>
		/// Discarding the return value changes nothing.
		/// </summary>
		public FileInfo SetDownloadUri(string downloadUri) {
			return new FileInfo(Filename, downloadUri, LocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetServerModifiedTimestamp(System.DateTimeOffset newServerTimestamp) {
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, newServerTimestamp, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetState(FileStateEnum newState) {
			return new FileInfo(Filename, DownloadUri, LocalPath, newState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		public FileInfo SetLocalPath(string newLocalPath) {
			return new FileInfo(Filename, DownloadUri, newLocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, FileSizeOnClient);
		}

		/// <summary>
		/// Only the client size changes; FileSizeOnServer is copied as it is.
		/// </summary>
		public FileInfo ChangeClientFileSize(long newClientFileSize) {
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, LastModifiedOnServer, LastModifiedOnClient, FileSizeOnServer, newClientFileSize);
		}

		public FileInfo SetClientModified(System.DateTimeOffset newClientTimestamp) {
			return new FileInfo(Filename, DownloadUri, LocalPath, FileState, LastModifiedOnServer, newClientTimestamp, FileSizeOnServer, FileSizeOnClient);
		}
	}
}
