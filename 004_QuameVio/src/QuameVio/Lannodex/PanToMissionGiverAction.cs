/*
 * A PlayMaker action that pans the placemat to the current mission's giver NPC. The state stays
 * active until the pan calls Finish. Dragging is disabled as the pan starts.
 * FocusMissionGiverAction.OnExit calls AllowScrollRectDragging. When there is no giver id, the
 * action finishes at once without panning.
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
    public class PanToMissionGiverAction : CollectionAction {
        public override void OnEnter () {
            base.OnEnter();

            string missionGiverNpcId = GetMissionGiverNpcId();
            if (string.IsNullOrEmpty(missionGiverNpcId)) {
                LogIt.Error("PanToMissionGiverAction", "null or empty npcId");
                Finish();
                return;
            }

            placematPresenter.PanTo(missionGiverNpcId, Finish);
            // This runs right after PanTo is called, not after the pan completes.
            placematPresenter.DisableScrollRectDragging();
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
