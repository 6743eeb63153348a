/*
 * Short-lived popup that announces a defeated boss. SetData picks the localized message, and the
 * popup closes itself after a fixed delay once its intro animation finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex {
	public class BossBeatenPopup : BubbleShooter.ClosePopup {
		#region public methods

		public void SetData(BubbleShooter.ILevelData levelData, int levelIndex, bool isInfinityMode, bool isMinimapLevel) {
			// Both boss game modes get one of two localized texts, depending on whether the level
			// counts as a mission; infinity mode and minimap levels never count. All other modes
			// use the general boss-beaten description.
			bool isBossWithNpc = levelData.GameMode == GameMode.BossWithNpc.ToString() || levelData.GameMode == GameMode.BossOnly.ToString();
			bool isMission = LevelMetaDatabase.IsMissionLevel(levelIndex) && !isInfinityMode && !isMinimapLevel;

			if (isBossWithNpc) {
				if (isMission)
					m_textPrompt.text = Localization.GetText("Gargamel_Defeated");
				else
					m_textPrompt.text = Localization.GetText("Azrael_Defeated");
			} else {
				m_textPrompt.text = Localization.GetText("BOSS_BEATEN_DESCRIPTION");
			}
		}
		#endregion
		#region protected methods

		protected override void OnIntroEnd() {
			base.OnIntroEnd();
			StartCoroutine(ClosePopupAfterDelay(1.3f));
		}
		#endregion
		#region private methods

		private IEnumerator ClosePopupAfterDelay(float delay = 3.0f) {
			yield return new WaitForSeconds(delay);
			OnCloseClicked();

		}
		#endregion
		#region	private serialized fields

		[SerializeField]
		private Text m_textPrompt;

		#endregion
	}
}
