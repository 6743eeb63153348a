using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The saved item counts of one accepted mission: per item, the count the player last saw
	/// (before), the count now (after) and the goal (total).
	/// </summary>
	[Serializable]
	public class MissionProgress
	{
		public List<ItemProgress> items = new List<ItemProgress>();
	}
}
