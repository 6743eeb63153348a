/*
 * Popup with a play button that raises PlayEvent. The button listener is bound only while the
 * popup is enabled, and subclasses can override how the event is raised.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex {
	public class MissionPopup : ClosePopup {
		// INSPECTOR
		[SerializeField] Button m_playButton;

		// EVENTS
		public event Action PlayEvent;
		
		// Unity	
		protected override void OnEnable() {
			base.OnEnable();

			if (m_playButton) {
				m_playButton.onClick.AddListener(RequestPlayEvent);
			}
		}

		protected override void OnDisable() {
			base.OnDisable();

			if (m_playButton) {
				m_playButton.onClick.RemoveListener(RequestPlayEvent);
			}
		}

		protected virtual void RequestPlayEvent() {
			if (PlayEvent != null) {
				PlayEvent();
			}
		}
	}
}
