/*
 * Overrides the mission blurb to show a localized "Awesome Job!" line, then "Now find" followed by
 * the localized name of the smurf the mission unlocks. Each failed lookup logs an error and
 * returns without touching the blurb text. The lookups are: an empty mission id, an unknown
 * mission, an empty reward id and an unknown smurf. In each case the text keeps whatever it showed
 * before.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
	public class FindSmurfPopup : MissionProgressPopup
	{
        /// <summary>
        /// These literal strings are the keys passed to Localization.GetText.
        /// </summary>
        private const string awesomeKey = "Awesome Job!";
        private const string nowFindKey = "Now find";

        protected override void DisplayBlurb(MissionPopupData data)
        {
            if (String.IsNullOrEmpty(data.missionId))
            {
                LogIt.Error("FindSmurfPopup", "null or empty missionId");
                return;
            }

            string text = Localization.GetText(awesomeKey) + "\n" + Localization.GetText(nowFindKey) + " ";
            MissionInfo mission = m_missionDatabase.GetMissionInfo(data.missionId);
            if(mission == null)
            {
                string str = "Null m_missionService on missionId " + data.missionId;
                LogIt.Error("FindSmurfPopup", str);
                return;
            }

            string rewardId = mission.unlocksSmurfId;
            if (String.IsNullOrEmpty(rewardId))
            {
                LogIt.Error("FindSmurfPopup", "Null or empty rewardSmurfId");
                return;
            }

            SmurfData reward = new SmurfData();
            if (m_smurfDatabase.TryGetSmurfData(rewardId, out reward))
            {
                text += Localization.GetText(reward.nameLocalizationId);
                m_missionBlurbText.text = text;
            } else
            {
                LogIt.Error("FindSmurfPopup", "null reward");
            }   
        }
    }
}
