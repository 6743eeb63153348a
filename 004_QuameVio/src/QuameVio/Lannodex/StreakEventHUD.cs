/*
 * Shows the streak event timer and button, and stays hidden from Awake until Init receives an
 * event. Init copies the event and enables the object, which also makes OnEnable attach the click
 * listener. Each physics step then rewrites the timer text, and clicks are forwarded through
 * ClickEvent only after Init has run.
 */
using System;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
	public class StreakEventHUD : MonoBehaviour {
		public event Action ClickEvent;

		[SerializeField]
		Text m_timerText;

		[SerializeField]
		Button m_hudButton;

		[SerializeField]
		private PlayButtonHud m_mainPlayButtonHud;

		StreakEventData m_streakEventData;
		bool m_isInited;

		void Awake() {
			gameObject.SetActive(false);
		}

		public void Init(StreakEventData? streakEventData) {
			if(streakEventData != null) {
				m_streakEventData = streakEventData.Value;
				m_isInited = true;

				if(m_mainPlayButtonHud) {
					// Syncs the play button's streak display with the saved progress whenever a
					// new event is supplied.
					m_mainPlayButtonHud.UpdateStreakLevel(SmurfsSaveService.Instance.playerData.currentStreakProgress);
				}

				gameObject.SetActive(true);
			}
			else {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The listener is added on enable and removed on disable, so toggling the object never
		/// stacks duplicate handlers.
		/// </summary>
		void OnEnable() {
			if((bool)m_hudButton) {
				m_hudButton.onClick.AddListener(HandleHudButtonClick);
			}
		}

		void OnDisable() {
			if((bool)m_hudButton) {
				m_hudButton.onClick.RemoveListener(HandleHudButtonClick);
			}
		}

		private void HandleHudButtonClick() {
			if(!m_isInited) {
				return;
			}

			if(ClickEvent != null) {
				ClickEvent();
			}
		}

		private void FixedUpdate() {
			if(!m_isInited) {
				return;
			}

			if((bool)m_timerText) {
				m_timerText.text = m_streakEventData.TimeRemainingText;
			}
		}
	}
}
