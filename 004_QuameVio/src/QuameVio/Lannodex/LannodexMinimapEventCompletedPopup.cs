/*
 * A close popup that, after the base intro starts, plays its intro sound effect through the shared
 * audio manager when one is assigned in the Inspector.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LannodexMinimapEventCompletedPopup : ClosePopup 
    {
        [SerializeField]
        private AudioClip m_popupIntroSfx;

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            if (m_popupIntroSfx)
            {
                AudioManager.instance.PlaySoundEffect(m_popupIntroSfx);
            }
        }

    }
}
