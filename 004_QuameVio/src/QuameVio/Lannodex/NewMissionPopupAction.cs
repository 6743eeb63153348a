/*
 * Shows the current mission through the main mission HUD's progress popup and holds the FSM state
 * until MissionPopupClosed fires. On close it accepts the mission. It opens the connect popup, and
 * finishes only when that popup is cancelled, if the player has not earned the incentive, is not
 * logged in through FbService and has a highest completed level index of 4 or 11. Otherwise it
 * finishes at once.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Opens up the new mission popup that tells the player to go collect some items before doing something.
    /// </summary>
    [ActionCategory("Collection")]
    public class NewMissionPopupAction : CollectionAction
    {
        #region Private Fields
		private MissionInfo m_missionInfo;
        #endregion Private Fields

        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            m_missionInfo = missionService.GetCurrentMissionInfo();
			// With no current mission there is nothing to show, so the state finishes at once.
			if (m_missionInfo == null)
			{
				Debug.LogError("NewMissionPopupAction could not find an available mission to show information about.");
				Finish();
				return;
			}

			// An empty mission giver id is only logged; the popup still opens.
			if (string.IsNullOrEmpty(m_missionInfo.missionGiverSmurfId))
			{
				LogIt.Error("NewMissionPopupAction", "Received null or empty missionGiverSmurfId in m_missionInfo");
			}


			hud.mainMissionHud.OpenMissionProgressPopup();
			// Subscribed after the open call; HandleCloseEvent removes it, so the action reacts to
			// a single close.
			hud.mainMissionHud.MissionPopupClosed += HandleCloseEvent;
        }
        #endregion FsmState Overrides

        #region Private Implementation
        private void HandleCloseEvent()
        {
            hud.mainMissionHud.MissionPopupClosed -= HandleCloseEvent;
            // The mission is accepted only after the player has closed the popup.
            missionService.AcceptMission(m_missionInfo.missionId);

			if ( !saveService.playerData.earnedFacebookIncent && !FbService.instance.IsLoggedIn && (saveService.playerData.highestLevelCompletedIndex == 4 || saveService.playerData.highestLevelCompletedIndex == 11) )
			{
				OpenFacebookConnectPopup();
			}
			else
			{
				Finish();
			}
        }

		void OpenFacebookConnectPopup()
		{
			var popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");

			if (popup != null)
			{
				// Only CancelEvent is hooked, so the state finishes from
				// HandleCloseFacebookConnectPopup.
				popup.CancelEvent -= HandleCloseFacebookConnectPopup;
				popup.CancelEvent += HandleCloseFacebookConnectPopup;

				popupService.OpenAndCloseOthers(popup);
			}
		}

		private void HandleCloseFacebookConnectPopup()
		{
			// Looked up again by name, since no reference is kept.
			var popup = popupService.GetPopup<ConfirmCancelPopup>("FacebookConnectPopup");

			if (popup != null)
			{
				popup.CancelEvent -= HandleCloseFacebookConnectPopup;

				popupService.ClosePopup(popup);
			}

			Finish();
		}
        #endregion Private Implementation
    }
}
