/*
 * Confirm/cancel popup announcing a mission goal. The goal level and reward setters are called
 * before it opens. At intro start, the level replaces the "[x]" token in the localized mission
 * text, so a goal of 25 shows "25" in place of the token.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
	public class MissionGoalPopup : ConfirmCancelPopup {
		// INSPECTOR	
		[SerializeField] UITextLocalizer m_missionTextLocalizer;
		[SerializeField] Image m_rewardIcon;
		[SerializeField] RewardChestTooltipButton m_toolTipButton;

		// PRIVATES
		int m_goalLevel;

		public void SetGoalLevel(int levelNumber) {
			m_goalLevel = levelNumber;
		}

		public void SetRewardIcon(Sprite sprite) {
			m_rewardIcon.sprite = sprite;
		}

		public void SetRewardToolTipEnabled(bool enabled) {
			m_toolTipButton.enabled = enabled;
		}

		protected override void OnIntroStart() {
			base.OnIntroStart();

			// The text is refreshed first so the replacement works on the localized string.
			m_missionTextLocalizer.RefreshText();
			m_missionTextLocalizer.text.text = m_missionTextLocalizer.text.text.Replace("[x]", m_goalLevel.ToString());
		}
	}
}
