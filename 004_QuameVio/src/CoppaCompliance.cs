/*
 * Stores the player's age in PlayerPrefs and reports under-13 status, deferring to GDPRCompliance
 * inside the EU; an unset age reads as -1, so it counts as minor.
 */
using UnityEngine;

public static class CoppaCompliance
{
	private const string playerPrefsAgeKey = "AgeGateKey";

	public static bool AgeSet
	{
		get { return PlayerPrefs.HasKey(playerPrefsAgeKey); }
	}

	public static bool IsMinor
	{
		get
		{
			if (GDPRCompliance.IsInEU)
			{
				return GDPRCompliance.IsMinor;
			}

			int age = PlayerPrefs.GetInt(playerPrefsAgeKey, -1);
			return age < 13;
		}
	}

	public static bool ThirteenOrOver
	{
		get { return !IsMinor; }
	}

	public static void SetAge(int age)
	{
		PlayerPrefs.SetInt(playerPrefsAgeKey, age);
	}
}
