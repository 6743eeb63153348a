using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// What the mission popups show of one mission: its item goals and progress, the opening blurb,
	/// and the transform the popup scales in from.
	/// </summary>
	public class MissionPopupData
	{
		public string missionId;
		public ItemGoal[] itemGoals;
		public ItemProgress[] ItemProgresses;
		public string localizedBlurb;
		public float missionProgressRatio;
		public Transform scaleFrom;
		public bool isHeftysChallenge;
	}
}
