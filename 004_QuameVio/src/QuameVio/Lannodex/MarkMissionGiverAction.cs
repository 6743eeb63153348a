/*
 * A PlayMaker action that marks the current mission's giver NPC on the placemat as having given
 * its mission, then finishes immediately. If there is no mission or the giver id is empty, nothing
 * is marked. An error is logged only if the player has not yet reached the maximum level.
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
    public class MarkMissionGiverAction : CollectionAction {
        public override void OnEnter () {
            base.OnEnter();

            string missionGiverNpcId = GetMissionGiverNpcId();
            if (!string.IsNullOrEmpty(missionGiverNpcId)) {
                MarkNpcAsMissionGiver(missionGiverNpcId);
            }
            Finish();
        }

        void MarkNpcAsMissionGiver (string npcId) {
            placematPresenter.MarkAsHasGivenMission(npcId);
        }


        string GetMissionGiverNpcId () {
            MissionInfo currentMission = missionService.GetCurrentMissionInfo();
            if (currentMission == null)
            {
                // The error appears only while a mission is still expected. For example,
                // highestLevelCompletedIndex 9 gives 10, which logs only if 10 is below
                // MaxLevelNumber. At the last level, a null mission is treated as normal.
                if (saveService != null && saveService.playerData != null &&
                    saveService.playerData.highestLevelCompletedIndex + 1 < global::MaxPlayableLevel.MaxLevelNumber)
                {
                    LogIt.Error(this, "null newMission when a newMission is expected.");
                }
                return null;
            }

            return currentMission.missionGiverSmurfId;
        }
    }
}
