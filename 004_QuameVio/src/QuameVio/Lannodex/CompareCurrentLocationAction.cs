/*
 * PlayMaker action that fires trueEvent when the saved current collection location id equals
 * compareToLocation, and falseEvent otherwise.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TapjoyUnity;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class CompareCurrentLocationAction : CollectionAction {

		public string compareToLocation = string.Empty;
		public FsmEvent trueEvent;
		public FsmEvent falseEvent;

		public CompareCurrentLocationAction ()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// Uses ordinal, case-sensitive string equality; with the default empty
			// compareToLocation, only an empty id matches. The state exits through the event it
			// fires, and Finish is not called.
			if (saveService.playerData.CurrentCollectionLocationId == compareToLocation)
			{
				Fsm.Event(trueEvent);
			}
			else
			{
				Fsm.Event(falseEvent);
			}
		}
	}
}
