/*
 * Keeps per-level bubble counts for A/B cohorts, read from an encrypted CSV that DownloadManager
 * fetches. CheckCdnForUpdatedBubbleCounts first loads any copy already on disk, then, once the
 * manager is initialized, downloads the file unless it is already up to date, and a successful
 * download reloads it. LoadCSV decrypts the text and feeds fgCSVReader, whose callback treats row
 * 0 as cohort headers and every other row as one level's counts in m_levels. GetBubbles picks the
 * column named by the player's group from GameConstants, falling back to CONTROL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{	
	public class ABTesting
	{
		/// <summary>
		/// Lazily creates one shared instance on first access, with no locking.
		/// </summary>
		public static ABTesting Instance
        {
			get
            {
				if (m_instance == null){
					m_instance = new ABTesting();
					if (m_instance == null){
						LogIt.Error(kModuleName, "null m_instance");
					}
				}
				return m_instance;
			}
        }

		public ABTesting()
        {
		}
			
		public void CheckCdnForUpdatedBubbleCounts()
        {
			//Firstly, try from old file first. (In case erroneous data from download/update...).
			LoadCSVFileFromCDN();

			if (DownloadManager.Instance.isInitialized){
				TryDownloadFromCDN();
			}else{
				// Deferred until DownloadManager raises InitializedEvent; each call made before
				// then adds one more subscription.
				DownloadManager.Instance.InitializedEvent += HandleDownloadManagerInitializedEvent; 
			}
		}

		void HandleDownloadManagerInitializedEvent()
        {
			TryDownloadFromCDN();
		}

		void TryDownloadFromCDN()
        {
			bool isDownloadedOnceAndUpToDate = DownloadManager.Instance.IsDownloadedAndUpToDate(CSV_FILENAME);
			//Only download once for unversioned cdn download and if hasn't already downloaded on this cold-boot.
			if (!isDownloadedOnceAndUpToDate){
				// The event reports results for every file the manager downloads, which is why
				// HandleDownloadEvent checks the file name.
				DownloadManager.Instance.DownloadResultEvent += HandleDownloadEvent; 
				DownloadManager.Instance.Download(CSV_FILENAME, DownloadPriority.Normal);
			}
		}

		void HandleDownloadEvent(string fileName, bool isSuccessful)
        {
			bool gottenFile = isSuccessful && fileName == CSV_FILENAME;
			if (gottenFile){
				LoadCSVFileFromCDN();
			}
		}

		void LoadCSVFileFromCDN()
        {
			bool gotSpreadsheet = DownloadManager.Instance.IsDownloaded(CSV_FILENAME);
			if (gotSpreadsheet){
				string path = DownloadManager.Instance.GetDownloadedFilePath(CSV_FILENAME);
				LoadCSV(path);
			}
		}

		/// <summary>
		/// Returns null when the level has no row, neither the group nor CONTROL column holds a
		/// value, or the cell is not an integer. Example: header "LEVEL,CONTROL,B" and row "12,30,"
		/// with group B skips the empty B cell, so level 12 falls back to CONTROL and returns 30.
		/// </summary>
		public int? GetBubbles(int levelNumber)
        {
			Dictionary<string, string> cohorts;
			if (!m_levels.TryGetValue(levelNumber, out cohorts)){
				return null;
			}

			string count;
			//Try first by group...
			if (!cohorts.TryGetValue(group, out count)){
				//If no group specified by spreadsheet, fallback to default...
				if (!cohorts.TryGetValue(DefaultCohort, out count)){
					return null;
				}
			}

			int result;
			if (!int.TryParse(count, out result)){
				return null;
			}

			return result;
		}

		string group
        {
        	get
            {
				string result = null;
				if (GameConstants.TryGetString(kLevelDataGroupKey, out result)){
					return result;
				}

				// Logged on every call while the key is absent, since the group is not cached.
				LogIt.Error(kModuleName, "Failed to get group.");
				return DefaultCohort;
			}
        }

		/// <summary>
		/// A missing file or a read or decrypt exception only logs and leaves m_levels as it was. A
		/// successful load replaces rows level by level but keeps levels absent from the new file.
		/// </summary>
		void LoadCSV(string localPath)
        {
			string message = null;
			if (File.Exists(localPath)){
				try{
					message = File.ReadAllText(localPath);
					message = Encryption.Decrypt(message);
				}catch(Exception exception){
					LogIt.Error(kModuleName, exception.Message);
				}
			}else{
				LogIt.Error("AbTesting", "The file does not exist on the path.");
			}

			if (!string.IsNullOrEmpty(message)){
				fgCSVReader.LoadFromString(message, ReadCSV);
			}
		}

		void ReadCSV(int lineIndex, List<string> line)
        {
			if (lineIndex == 0){
				// Row 0 must arrive first, since ParseLine indexes m_header.
				ParseHeader(line);
			}else{
				ParseLine(line);
			}
		}

		void ParseHeader(List<string> line)
        {
			m_header = new List<string>(line);
		}

		void ParseLine(List<string> line)
        {
			int levelNumber;
			if (!int.TryParse(line[0], out levelNumber)){
				LogIt.WarnFormat(kModuleName, "Cannot parse {0} into level number (int)", line[0]);
				return;
			}

			Dictionary<string, string> cohorts = new Dictionary<string, string>(line.Count - 1);
			// Bounded by both counts, so cells past the last header are ignored and short rows
			// just give fewer cohorts; columns with an empty header are skipped.
			for (int i = 1; i < m_header.Count && i < line.Count; ++i){
				string cohortCount = line[i];
				if (string.IsNullOrEmpty(cohortCount)){
					//We're allowing empty col on purpose, that means: skip this level as there is no data.
					continue;
				}
				if (!string.IsNullOrEmpty(m_header[i])){
					cohorts[m_header[i]] = cohortCount;
				}
			}

			// A later row for the same level replaces the earlier one.
			m_levels[levelNumber] = cohorts;
		}

		static ABTesting m_instance;
		const string kModuleName = "ABTesting";
		const string kLevelDataGroupKey = "LEVEL_DATA_GROUP";
		const string CSV_FILENAME = "LevelTesting.csv";
		List<string> m_header;
		Dictionary<int, Dictionary<string, string>> m_levels = new Dictionary<int, Dictionary<string, string>>();
		const string DefaultCohort = "CONTROL";
	}
}
