/*
 * Shows the mission-complete popup for the current mission and keeps the FSM state open until that
 * popup reports close, then closes the popup and finishes the state.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Opens up the mission complete popup that tells the player to keep going with the next mission.
    /// </summary>
    [ActionCategory("Collection")]
    public class MissionCompletePopupAction : CollectionAction
    {
        #region Private Fields
        private MissionCompletePopup m_missionCompletePopup;
        private MissionInfo m_missionInfo;
        #endregion Private Fields

        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            m_missionCompletePopup = popupService.GetPopup<MissionCompletePopup>("MissionCompletePopup");
            // Removing before adding keeps a re-entered state from subscribing twice.
            m_missionCompletePopup.CloseEvent -= HandleCloseEvent;
            m_missionCompletePopup.CloseEvent += HandleCloseEvent;
            
            m_missionInfo = missionService.GetCurrentMissionInfo();
            // With no current mission, the state finishes without opening the popup.
            if (m_missionInfo == null)
            {
                Debug.LogError("MissionCompletePopupAction could not find a current mission to show information about.");
                Finish();
                return;
            }
            
            m_missionCompletePopup.missionInfo = m_missionInfo;
            popupService.OpenAndCloseOthers(m_missionCompletePopup);
        }
        #endregion FsmState Overrides

        #region Private Implementation
        private void HandleCloseEvent()
        {
            // Unsubscribes before closing, so later closes of the same popup no longer reach this
            // action.
            m_missionCompletePopup.CloseEvent -= HandleCloseEvent;
            popupService.ClosePopup(m_missionCompletePopup);

            Finish();
        }
        #endregion Private Implementation
    }
}
