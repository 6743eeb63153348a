using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Opens up the find items popup that shows current mission info.
    /// </summary>
    [ActionCategory("Collection")]
    public class FindSmurfPopupAction : CollectionAction
    {
        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            hud.mainMissionHud.HandleMissionHudClicked();
            // The action finishes only when MissionPopupClosed fires. The handler unsubscribes
            // itself, so entering the state again adds exactly one subscription.
            hud.mainMissionHud.MissionPopupClosed += HandleCloseEvent;
        }
        #endregion FsmState Overrides

        #region Private Implementation
        private void HandleCloseEvent()
        {
            hud.mainMissionHud.MissionPopupClosed -= HandleCloseEvent;
            Finish();
        }
        #endregion Private Implementation
    }
}
