using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Every mission, by id.
	/// </summary>
	public class MissionDatabase : ScriptableObject
	{
		[SerializeField]
		List<MissionInfo> m_missionInfos = new List<MissionInfo>();

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public MissionInfo GetMissionInfo(string missionId)
		{
			return m_missionInfos.Find(x => x.missionId == missionId);
		}

		/// <summary>
		/// The first mission, in order, that matches; null for none.
		/// </summary>
		public MissionInfo FindMissionInfo(System.Predicate<MissionInfo> match)
		{
			return m_missionInfos.Find(match);
		}
	}
}
