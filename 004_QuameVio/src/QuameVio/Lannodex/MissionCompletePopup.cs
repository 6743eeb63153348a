/*
 * Extends the bubble-shooter ClosePopup with a mission-info property; setting it stores the info
 * and at once writes its mission id into the serialized text label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class MissionCompletePopup : QuameVio.BubbleShooter.ClosePopup
    {
        [SerializeField]
        private Text m_missionId;
        private MissionInfo m_missionInfo;
        public MissionInfo missionInfo
        {
            get { return m_missionInfo; }
            set
            {
                m_missionInfo = value;
                m_missionId.text = m_missionInfo.missionId;
            }
        }
    }
}
