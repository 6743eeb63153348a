/*
 * Keeps a completion flag for each Ftue in PlayerPrefs, keyed by a fixed prefix plus the Ftue's
 * name and stored as 1 or 0. A key that was never set reads as not complete.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public static class FtueCompletions
	{
		private const string PREFIX = "MIVILIN_FTUE_COMPLETIONS";

		public static void SetComplete(Ftue ftue, bool complete = true)
		{
			string key = string.Format("{0}-{1}", PREFIX, ftue.name);

			PlayerPrefs.SetInt(key, complete ? 1 : 0);
		}

		public static bool GetComplete(Ftue ftue)
		{
			string key = string.Format("{0}-{1}", PREFIX, ftue.name);

			if (!PlayerPrefs.HasKey(key))
				return false;

			return PlayerPrefs.GetInt(key) == 1;
		}
	}
}
