/*
 * Describes one file by name, download URL, local path and state. Modification time and size are
 * kept separately for the server and the client.
 */
using System;

namespace QuameVio.ServerService {
	public interface IFileInfo {

		string FileName { get; set; }

		string DownloadURL { get; set; }

		string LocalPath { get; set; }

		FileStateEnum FileState { get; set; }

		DateTime LastModifiedOnServer { get; set; }

		DateTime LastModifiedOnClient { get; set; }

		long FileSizeOnServer { get; set; }

		long FileSizeOnClient { get; set; }
	}
}
