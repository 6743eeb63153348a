/*
 * Completion popup that plays an optional assigned sound effect through AudioManager once its
 * intro animation ends.
 */
using UnityEngine;

namespace QuameVio.Lannodex {
	public class AllLevelsCompletedPopup : BubbleShooter.ClosePopup {
		[SerializeField]
		private AudioClip m_popupOpenSFX;

		#region Audio methods

		protected override void OnIntroEnd() {
			base.OnIntroEnd();

			if (m_popupOpenSFX) {
				AudioManager.instance.PlaySoundEffect(m_popupOpenSFX);
			}
		}

		#endregion
	}
}
