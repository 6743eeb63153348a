/*
 * Keeps a map from filename to timestamp in memory and mirrors it in PlayerPrefs as encrypted JSON
 * under one key. Initialize decrypts the stored text, parses it into a container, and copies each
 * valid entry into the map. Every accessor runs Initialize on first use if it has not run yet.
 * SetTimestamp changes one entry, then rebuilds and saves the whole map; the other accessors only
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;


	/// <summary>
	/// Stores timestamps and filenames for CDN downloads from the CdnFileServer.
	/// </summary>
	public class FileTimestamps
	{
		/// <summary>
		/// Set at the end of Initialize, even when loading failed, so a failed load is not retried
		/// on each call.
		/// </summary>
		private bool Initialized;
		private const string TimestampsKey = "CdnFileServerTimestamps";

		/// <summary>
		/// Keyed by the exact filename string with extension; the default string comparer is
		/// ordinal and case-sensitive, so "a.png" and "A.png" are separate entries.
		/// </summary>
		private Dictionary<string, DateTimeOffset> FileTimestampDictionary = new Dictionary<string, DateTimeOffset>();

		[Serializable]
		public struct FileTimestamp
		{
			public string Filename;
			public string Timestamp;

			public FileTimestamp(string filename, string timestamp)
			{
				Filename = filename;
				Timestamp = timestamp;
			}

			/// <summary>
			/// Stores the DateTimeOffset.ToString() text, which Initialize reads back with
			/// DateTimeOffset.TryParse.
			/// </summary>
			public FileTimestamp(string filename, DateTimeOffset timestamp)
			{
				Filename = filename;
				Timestamp = timestamp.ToString();
			}
		}

		/// <summary>
		/// JsonUtility cannot use a bare list as the JSON root, so the list is wrapped in this
		/// struct.
		/// </summary>
		[Serializable]
		public struct TimestampContainer
		{
			public List<FileTimestamp> Timestamps;
		}

	
		//this should always be done before using the other functions.
		public void Initialize()
		{
			// A missing key gives the empty default, which leaves the map empty.
			var encryptedJson = PlayerPrefs.GetString(TimestampsKey, string.Empty);
			if (string.IsNullOrEmpty(encryptedJson))
			{
				FileTimestampDictionary.Clear();
			}
			else
			{
				var json = StringEncryption.Decrypt(encryptedJson);
				try
				{
					var container = JsonUtility.FromJson<TimestampContainer>(json);
					// JSON that has no Timestamps field gives a null list, which is handled the
					// same as having no saved data.
					if (container.Timestamps == null)
					{
						LogIt.Log(this, "Error loading json " + json);
						FileTimestampDictionary.Clear();
					}
					else
					{
						for (var i = 0; i < container.Timestamps.Count; i++)
						{
							var timestamp = container.Timestamps[i];
							var filename = timestamp.Filename;
							// Bad entries are logged and skipped one at a time. If the second of
							// three entries fails to parse, the other two still load.
							if (string.IsNullOrEmpty(filename))
							{
								LogIt.Error(this, "Received null or empty filename");
								continue;
							}

							var timestampString = timestamp.Timestamp;
							if (string.IsNullOrEmpty(timestampString))
							{
								LogIt.Error(this, "null or empty timestampString");
								continue;
							}

							if (!DateTimeOffset.TryParse(timestampString, out var dateTime))
							{
								LogIt.Error(this, "Unable to parse timestampString " + timestampString);
								continue;
							}

							// The indexer overwrites, so when a filename appears twice in the
							// stored list, the later entry wins.
							FileTimestampDictionary[filename] = dateTime;
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception clears the map, including entries already added during this
					// pass.
					LogIt.Error(this, "Parsing json caused " + ex + ": " + ex.Message);
					FileTimestampDictionary.Clear();
				}
			}

			Initialized = true;
		}

		public bool HasTimestamp(string filenameWithExtension)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot check if we have a timestamp for a null or empty filename");
				return false;
			}

			return FileTimestampDictionary.ContainsKey(filenameWithExtension);
		}

		public DateTimeOffset GetTimestamp(string filenameWithExtension)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			// Returned for an empty or unknown name, so a miss looks the same as a stored default
			// value. Call HasTimestamp first to tell them apart.
			var defaultDateTime = default(DateTimeOffset);
			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "null filenameWithExtension");
				return defaultDateTime;
			}


			if (FileTimestampDictionary.TryGetValue(filenameWithExtension, out var timestamp)) return timestamp;

			LogIt.Error(this, "Could not find a timestamp for " + filenameWithExtension);
			return defaultDateTime;
		}

		public void SetTimestamp(string filenameWithExtension, DateTimeOffset timestamp)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot set timestamp on a null or empty filename.");
				return;
			}

			// The map is updated first, then every entry is serialized again, so each call
			// rewrites the whole stored list.
			FileTimestampDictionary[filenameWithExtension] = timestamp;
			var container = new TimestampContainer {Timestamps = new List<FileTimestamp>()};
			
			foreach (var kvp in FileTimestampDictionary)
			{
				var filename = kvp.Key;
				// Uses the default format. The value only comes back on the next load if TryParse
				// can read this text.
				var newTimestamp = kvp.Value.ToString();
				if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(newTimestamp))
				{
					LogIt.Error(this, "didn't get filename or timestampString");
					continue;
				}

				container.Timestamps.Add(new FileTimestamp(filename, newTimestamp));
			}

			var json = JsonUtility.ToJson(container);
			json = StringEncryption.Encrypt(json);
			PlayerPrefs.SetString(TimestampsKey, json);
		}

		public string[] GetFilenames()
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				Initialize();
			}

			// An empty map gives an empty array, never null.
			if (FileTimestampDictionary == null || FileTimestampDictionary.Count <= 0)
			{
				return new string[0];
			}

			var filenames = new string[FileTimestampDictionary.Count];
			var i = 0;
			foreach (var filename in FileTimestampDictionary.Keys)
			{
				// The order follows the dictionary's enumeration order, not sorted order.
				filenames[i++] = filename;
			}

			return filenames;
		}
	}
