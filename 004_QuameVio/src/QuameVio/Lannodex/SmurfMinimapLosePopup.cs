/*
 * Plays the assigned lose clip once, without looping and as a sting, after the base intro starts;
 * when no clip is set, nothing plays.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class SmurfMinimapLosePopup : ConfirmCancelPopup
	{
		[SerializeField]
		public AudioClip m_loseMusic;
		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			if(m_loseMusic != null)
			{
				AudioClipConfiguration loseMusicConfig = new AudioClipConfiguration
				{
					loop = false,
					isSting = true
				};
				int outInt;
				AudioManager.instance.PlaySoundEffect(m_loseMusic, loseMusicConfig, out outInt);
			}
		}
	}
}
