/*
 * Keeps the given Ftue data and passes it to the serialized initializer to set up the panel.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class FtueOnePanelPopup : AnimatorPopup
    {
        [SerializeField]
        FtueInitializer m_ftueInitializer;
        Ftue m_ftueData;

        public void InitPopup(Ftue ftueData)
        {
            m_ftueData = ftueData;
            // Null data is still stored, but the initializer is not called.
            if (m_ftueData != null)
            {
                m_ftueInitializer.Initialize(m_ftueData);
            }
        }
    }
}
