using System;
using System.Collections.Generic;
using UnityEngine;

using QuameVio.Lannodex;

[Serializable]
public class EssentialCDNFilesDatabase : ScriptableObject
{
	public List<EssentialCDNFileVersion> versions = new List<EssentialCDNFileVersion>();


	// GetCurrentData may return null if the database is empty, or if the version data
	// is below what is bundled with the current (scene) build (init game state) and we
	// failed to get the one in memory, OR there just is no data to be found.
	public EssentialCDNFileVersion? GetCurrentData()
	{
		if(versions == null || versions.Count == 0)
		{
			return null;
		}

		// get the highest application version that is under current application
		EssentialCDNFileVersion? foundOne = null;
		System.Version currentAppVersion = null;
		// System.Version throws on strings it cannot parse, and that case is handled by the
		// first-entry fallback.
		try
		{
			currentAppVersion = new System.Version(Application.version);
		}
		catch
		{
			currentAppVersion = null;
		}

		if(currentAppVersion == null)
		{
			// if version check fails, we just use the first element of the list.
			// note that if this list was initialized by bundled data, it will
			// be the last data of the bundle version. purpose of this fallback
			// is to make sure a working configuration exists.
			return versions[0];
		}

		System.Version maxAppUnderCurrentApp = null;
		foundOne = null;
		foreach(EssentialCDNFileVersion data in versions)
		{
			// Entry versions are parsed without a guard, so each must be a valid System.Version
			// string.
			System.Version itemVersion = new System.Version(data.version);

			if(itemVersion > currentAppVersion)
			{
				continue;
			}

			if(maxAppUnderCurrentApp == null)
			{
				maxAppUnderCurrentApp = itemVersion;
				foundOne = data;
			}
			else if(itemVersion > maxAppUnderCurrentApp)
			{
				maxAppUnderCurrentApp = itemVersion;
				foundOne = data;
			}
		}

		return foundOne;
	}
}
