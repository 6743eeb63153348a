/*
 * PlayMaker action that marks the mission reward as collected for the player's highest completed
 * level index and then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TapjoyUnity;


namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class CompleteMissionAction : CollectionAction {

		public CompleteMissionAction ()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// The level index itself is passed as the mission key.
			missionService.SetMissionRewardCollected( saveService.playerData.highestLevelCompletedIndex );
			Finish();
		}
	}
}
