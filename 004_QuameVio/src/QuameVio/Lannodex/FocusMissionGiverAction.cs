/*
 * A PlayMaker action that shows the current mission's giver NPC on the placemat. It leaves the
 * state only when the presenter calls Finish. It reads the giver id from the mission service when
 * the state is entered and keeps it in a field. OnExit needs that field to put the same NPC back
 * and to allow scroll dragging again.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class FocusMissionGiverAction : CollectionAction {
        string m_npcId;

        public override void OnEnter () {
            base.OnEnter();

            // The id is stored so that OnExit can return the same NPC after the mission changes.
            m_npcId = GetMissionGiverNpcId();
            if (string.IsNullOrEmpty(m_npcId)) {
                LogIt.Error("PanToMissionGiverAction", "null or empty npcId");
                Finish();
                return;
            }

            DisplayNpcAsMissionGiver(m_npcId);
        }

        void DisplayNpcAsMissionGiver (string npcId) {
            // Finish is passed as the completion callback, so the state stays active until the
            // presenter's display step calls it.
            placematPresenter.DisplayAsMissionGiver(npcId, Finish);
        }

        //RETURN THE PLACEMAT TO ITS ORIGINAL STATE
        public override void OnExit () {
            // This also runs when OnEnter ended early, so m_npcId can be null or empty here.
            placematPresenter.ReturnMissionGiverToPlacemat(m_npcId);
            placematPresenter.AllowScrollRectDragging();
        }

        string GetMissionGiverNpcId () {
            MissionInfo currentMission = missionService.GetCurrentMissionInfo();
            if (currentMission == null) {
                LogIt.Error("PanToMissionGiverAction", "null newMission");
                return null;
            }

            return currentMission.missionGiverSmurfId;
        }
    }
}
