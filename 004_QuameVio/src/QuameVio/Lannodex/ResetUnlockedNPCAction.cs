using System.Resources;
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Resets the unlock NPC and unlock NPC dialog ids.
    /// </summary>
    [ActionCategory("Collection")]
    public class ResetUnlockedNPCAction : CollectionAction
    {
        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            // Both variables are looked up by their exact FSM names, and both are cleared before
            // base.OnEnter runs.
            collectionController.CollectionFSM.FsmVariables.FindFsmString("unlockNPC").Value = string.Empty;
            collectionController.CollectionFSM.FsmVariables.FindFsmString("unlockNPCDialog").Value = string.Empty;
            base.OnEnter();

            Finish();
        }
        #endregion FsmState Overrides
    }
}
