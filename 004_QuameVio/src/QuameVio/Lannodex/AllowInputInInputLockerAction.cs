/*
 * PlayMaker action that overwrites InputLocker's static allowed-input setting with the value
 * chosen in the inspector and finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TapjoyUnity;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AllowInputInInputLockerAction : CollectionAction {
		public InputLocker.Inputs inputToAllow;

		public AllowInputInInputLockerAction ()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// This replaces the previous value rather than adding to it, and the static setting
			// stays in place after the state exits.
			InputLocker.allowedInputs = inputToAllow;
			Finish();
		}
	}
}
