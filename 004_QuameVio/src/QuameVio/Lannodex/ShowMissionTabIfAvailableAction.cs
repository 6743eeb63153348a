using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Shows the mission tab (with the progress bar at the bottom)
    /// only if there is an available mission.
    /// </summary>
    [ActionCategory("Collection")]
    public class ShowMissionTabIfAvailableAction : CollectionAction
    {
        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
			var mInfo = missionService.GetCurrentMissionInfo();

			// Once the completed levels reach MaxLevelNumber, the tab stays hidden even if a
			// mission exists. A null mission makes ShowMission deactivate the HUD.
			if (saveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
				mInfo = null;

			hud.mainMissionHud.ShowMission(mInfo);

			if (mInfo!=null)
			{
				LogIt.Log( Time.frameCount+" Opening MissionTab for mission id "+mInfo.missionId);
				hud.mainMissionHud.UpdateProgressBar(true);
			}
			else
			{
				LogIt.Log( Time.frameCount+" Not showing Mission Tab because mInfo is null." );
			}
            Finish();
        }
        #endregion FsmState Overrides
    }
}
