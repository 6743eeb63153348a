/*
 * PlayMaker collection action that branches to yesEvent when the highest completed index is a
 * mission level whose last reward is uncollected, and to noEvent otherwise.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class WasMivilinCollectedAction : CollectionAction
	{
		public FsmEvent yesEvent;
		public FsmEvent noEvent;

		public override void OnEnter()
		{
			base.OnEnter();

			bool doShowNPCCutscene = missionService.IsMissionLevel(saveService.playerData.highestLevelCompletedIndex) && !missionService.HasCollectedLastMissionReward();

			Fsm.Event(doShowNPCCutscene ? yesEvent : noEvent);
		}
	}
}
