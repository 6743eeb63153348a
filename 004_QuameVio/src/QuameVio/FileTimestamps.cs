/*
 * Keeps a map of file names to timestamps and persists it in PlayerPrefs as JSON under a single
 * key. Initialize loads the map and clears it when the stored text is empty, cannot be parsed, or
 * has no list. Each public accessor runs Initialize first if it has not run yet, and logs an error
 * when it does. SetTimestamp changes one entry and then rewrites the whole map, so the stored copy
 * matches memory after every set.
 */
namespace QuameVio {

	public class FileTimestamps {

		/// <summary>
		/// Set by Initialize even when loading fails, so a failed load is not retried on later
		/// calls.
		/// </summary>
		private bool Initialized;

		private const string TimestampsKey = "CdnFileServerTimestamps";

		/// <summary>
		/// The time is stored as a tick count because JsonUtility writes plain public fields, not
		/// DateTimeOffset.
		/// </summary>
		[System.Serializable]
		public struct FileTimestamp {

			public string Filename;
			public long TimestampTicks;

			public FileTimestamp(string filename, long timestampTicks) {
				Filename = filename;
				TimestampTicks = timestampTicks;
			}
		}

		/// <summary>
		/// JsonUtility cannot serialize a bare top-level list, so the list is wrapped in this
		/// struct.
		/// </summary>
		[System.Serializable]
		public struct TimestampContainer {
			public System.Collections.Generic.List<FileTimestamp> Timestamps;
		}

		private System.Collections.Generic.Dictionary<string, System.DateTimeOffset> FileTimestampDictionary = new System.Collections.Generic.Dictionary<string, System.DateTimeOffset>();

		public FileTimestamps() {

		}

		public void Initialize() {
			string serializedTimestamps = UnityEngine.PlayerPrefs.GetString(TimestampsKey, string.Empty);
			if (string.IsNullOrEmpty(serializedTimestamps)) {
				FileTimestampDictionary.Clear();
			} else {
				try {
					TimestampContainer container = UnityEngine.JsonUtility.FromJson<TimestampContainer>(serializedTimestamps);
					// Valid JSON that lacks the Timestamps field comes back with a null list
					// instead of throwing an exception.
					if (container.Timestamps == null) {
						LogIt.Log(this, "Error loading json " + serializedTimestamps);
						FileTimestampDictionary.Clear();
					} else {
						for (int i = 0; i < container.Timestamps.Count; i++) {
							string filename = container.Timestamps[i].Filename;
							if (string.IsNullOrEmpty(filename)) {
								LogIt.Error(this, "Received null or empty filename");
								continue;
							}

							long timestampTicks = container.Timestamps[i].TimestampTicks;
							// Ticks are read as UTC. A time saved with a +02:00 offset comes back
							// as the same instant with offset zero.
							System.DateTimeOffset timestamp = new System.DateTimeOffset(timestampTicks, System.TimeSpan.Zero);
							// When a name appears twice, the later entry wins. Entries already in
							// the map that are not in the JSON are kept.
							FileTimestampDictionary[filename] = timestamp;
						}
					}
				} catch (System.Exception ex) {
					LogIt.Log(this, "serializedTimestamps: " + serializedTimestamps);
					LogIt.Error(this, "Parsing json caused " + ex + ": " + ex.Message);
					FileTimestampDictionary.Clear();
				}
			}
			Initialized = true;
		}

		public bool HasTimestamp(string filenameWithExtension) {
			if (!Initialized) {
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension)) {
				LogIt.Error(this, "Cannot check if we have a timestamp for a null or empty filename");
				return false;
			}

			return FileTimestampDictionary.ContainsKey(filenameWithExtension);
		}

		public System.DateTimeOffset GetTimestamp(string filenameWithExtension) {
			if (!Initialized) {
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			// A missing or empty name returns the default DateTimeOffset (tick 0, offset zero).
			// Callers tell this apart from a real value only through HasTimestamp.
			System.DateTimeOffset timestamp = new System.DateTimeOffset();

			if (string.IsNullOrEmpty(filenameWithExtension)) {
				LogIt.Error(this, "null filenameWithExtension");
				return timestamp;
			}

			if (FileTimestampDictionary.TryGetValue(filenameWithExtension, out timestamp)) {
				return timestamp;
			}

			LogIt.Error(this, "Could not find a timestamp for " + filenameWithExtension);
			return timestamp;
		}

		public void SetTimestamp(string filenameWithExtension, System.DateTimeOffset timestamp) {
			if (!Initialized) {
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension)) {
				LogIt.Error(this, "Cannot set timestamp on a null or empty filename.");
				return;
			}

			FileTimestampDictionary[filenameWithExtension] = timestamp;

			TimestampContainer container = new TimestampContainer();
			container.Timestamps = new System.Collections.Generic.List<FileTimestamp>();
			foreach (System.Collections.Generic.KeyValuePair<string, System.DateTimeOffset> kvp in FileTimestampDictionary) {
				string key = kvp.Key;
				if (string.IsNullOrEmpty(key)) {
					LogIt.Error(this, "didn't get filename or timestampString");
					continue;
				}

				// UtcTicks normalizes each value to UTC before saving, which matches how
				// Initialize reads the ticks back.
				container.Timestamps.Add(new FileTimestamp(key, kvp.Value.UtcTicks));
			}

			string serialized = UnityEngine.JsonUtility.ToJson(container);
			UnityEngine.PlayerPrefs.SetString(TimestampsKey, serialized);
		}

		public string[] GetFilenames() {
			if (!Initialized) {
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			// Returns an empty array instead of null when there are no entries.
			if ((FileTimestampDictionary == null) || (FileTimestampDictionary.Count <= 0)) {
				return new string[0];
			}

			string[] filenames = new string[FileTimestampDictionary.Count];
			int currentIndex = 0;
			foreach (string key in FileTimestampDictionary.Keys) {
				filenames[currentIndex++] = key;
			}
			return filenames;
		}
	}
}
