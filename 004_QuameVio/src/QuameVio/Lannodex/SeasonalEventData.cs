/*
 * Describes one seasonal event as loaded from the database JSON: its mission type and target
 * amount, the optional super and color filters that ActiveSeasonalEvent uses when counting
 * progress, the required level, the base pay-to-win cost and the asset download info.
 */
using System.Collections.Generic;
using System;
using System.Text;

using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Serializable class used to specifically describe a Seasonal Event.
	/// </summary>
	[Serializable]
	public class SeasonalEventData
	{
		public string ID;
		public string headerLocID;
		public string objectiveIcon;
		public string blurbID;
		public EventMissionType missionType;
		public int requiredLevel;
		public int amount;
		public int basePayToWinCost;
		public List<string> superType = new List<string>();
		public List<BubbleColorMask> color = new List<BubbleColorMask>();
		public string startDateTime = "mm/dd/yyyy hh:mm:ss";
		public string endDateTime = "mm/dd/yyyy hh:mm:ss";

		/// <summary>
		/// These stay at DateTime.MinValue unless SeasonalEventDatabase parses the date strings
		/// after loading, and it stores them converted to UTC.
		/// </summary>
		public DateTime parsedStartTime = DateTime.MinValue;
		public DateTime parsedEndTime = DateTime.MinValue;

		public List<string> filesToDownload = new List<string>();
		public string assetBundleName = string.Empty;

		public override string ToString()
		{
			StringBuilder strDebug = new StringBuilder();
			strDebug.Append(Dump("Seasonal Event ID:", ID));
			// The long time string shows only the time part, not the date.
			strDebug.Append(Dump("parsedStartTime:", parsedStartTime.ToLongTimeString()));
			strDebug.Append(Dump("parsedEndTime:", parsedEndTime.ToLongTimeString()));
			strDebug.Append(Dump("amount:", amount));
			strDebug.Append(Dump("requiredLevel:", requiredLevel));

			return strDebug.ToString();
		}

		private string Dump(string name, object value)
		{
			return string.Format("{0}: {1}\n", name, value);
		}
	}
}
