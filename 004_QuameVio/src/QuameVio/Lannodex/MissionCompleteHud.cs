/*
 * Plays the mission-complete reveal each time the object is enabled: it sets the reward icon from
 * MissionService, fires the Open trigger and plays the sound. A button click fires the Rest
 * trigger and raises ClickEvent.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
	public class MissionCompleteHud : MonoBehaviour {
		
		const string OPEN_TRIGGER = "Open";
		const string REST_TRIGGER = "Rest";

		[SerializeField]
		Button m_button;
		[SerializeField]
		Animator m_missionCompleteAnimator;
		[SerializeField]
		Image m_rewardIcon;
		[SerializeField]
		AudioClip m_sfxClip;

		public event Action ClickEvent;

		/// <summary>
		/// Runs on every enable, not only the first, so the reveal replays whenever the object is
		/// shown again.
		/// </summary>
		void OnEnable() {
			m_rewardIcon.sprite = MissionService.Instance.GetMissionRewardIcon();
			if (m_missionCompleteAnimator) {
				m_missionCompleteAnimator.SetTrigger(OPEN_TRIGGER);
			}
			if (m_sfxClip) {
				AudioManager.instance.PlaySoundEffect(m_sfxClip);
			}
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
			if (m_missionCompleteAnimator) {
				m_missionCompleteAnimator.SetTrigger(REST_TRIGGER);
			}
			if (ClickEvent != null) {
				ClickEvent();
			}
		}
	}
}
