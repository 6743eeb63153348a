using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Whether the player is under GDPR (the device's region is in the EU/EEA or the UK), and the age
/// the player gave at the GDPR age gate. Without a stored age the player counts as a minor.
/// </summary>
public static class GDPRCompliance
{
	private const string playerPrefsAgeKey = "GDPRAgeKey";
	private const int ageOfDigitalConsent = 16;

	private static readonly HashSet<string> s_gdprCountries = new HashSet<string> {
		"AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV", "LT", "LU",
		"MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE", "GB", "IS", "LI", "NO"
	};

	public static bool IsInEU { get; private set; }

	/// <summary>
	/// Two-letter ISO region code, empty when the region is unknown.
	/// </summary>
	public static string UserCountry { get; private set; } = string.Empty;

	public static bool AgeSet
	{
		get { return PlayerPrefs.HasKey(playerPrefsAgeKey); }
	}

	public static bool IsMinor
	{
		get { return PlayerPrefs.GetInt(playerPrefsAgeKey, -1) < ageOfDigitalConsent; }
	}

	public static void CheckIfInEU()
	{
		try
		{
			UserCountry = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpperInvariant();
			// The invariant region (no region set) is unknown, as LocaleGetter treats it.
			if (UserCountry == "IV")
				UserCountry = string.Empty;
		}
		catch (ArgumentException)
		{
			UserCountry = string.Empty;
		}
		IsInEU = s_gdprCountries.Contains(UserCountry);
	}

	public static void SetAge(int age)
	{
		PlayerPrefs.SetInt(playerPrefsAgeKey, age);
	}
}
