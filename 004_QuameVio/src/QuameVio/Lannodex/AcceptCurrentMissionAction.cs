/*
 * PlayMaker Collection action that runs the base OnEnter and finishes at once, with no other work.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TapjoyUnity;


namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AcceptCurrentMissionAction : CollectionAction {

		public AcceptCurrentMissionAction ()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Finish();
		}
	}
}
