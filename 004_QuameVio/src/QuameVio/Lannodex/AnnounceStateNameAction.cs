/*
 * PlayMaker Collection action whose OnEnter calls the base implementation and finishes
 * immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;


namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AnnounceStateNameAction : CollectionAction {

		public AnnounceStateNameAction ()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Finish();
		}
	}
}
