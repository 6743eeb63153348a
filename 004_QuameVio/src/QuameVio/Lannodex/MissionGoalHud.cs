/*
 * Shows the level at which a mission reward is given and its icon, and raises ClickEvent when its
 * button is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.Frameworks;
using DG.Tweening;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	public class MissionGoalHud : MonoBehaviour {

		[SerializeField]
		Button m_button;
		[SerializeField]
		StringFormattedUITextLocalizer m_stringFormattedLocalizer;
		[SerializeField]
		Image m_rewardIcon;

		public event Action ClickEvent;

		public void SetUI(int rewardAtLevel, Sprite rewardIcon) {
			// The doubled braces escape the placeholder, so rewardAtLevel 5 gives the format "{0}
			// 5", leaving {0} for the localizer's text.
			m_stringFormattedLocalizer.format = string.Format("{{0}} {0}", rewardAtLevel);
			m_rewardIcon.sprite = rewardIcon;
		}

		void Start() {
			m_button.onClick.AddListener(OnClick);
		}

		void OnDestroy() {
			if (m_button) {
				m_button.onClick.RemoveListener(OnClick);
			}
		}

		void OnClick() {
			if (ClickEvent != null) {
				ClickEvent();
			}
		}
	}
}
