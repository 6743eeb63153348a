/*
 * Contract for a popup with on, interactable and active flags. Its intro and outro events pass the
 * popup itself, so one handler can serve several popups.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter {
	public interface IPopup {
		event System.Action<IPopup> IntroStartEvent;
		event System.Action<IPopup> IntroEndEvent;
		event System.Action<IPopup> OutroStartEvent;
		event System.Action<IPopup> OutroEndEvent;

		bool isOn { get; set; }
		bool interactable { get; set; }
		bool isTransitioningIn { get; }
		bool isTransitioningOut { get; }
		bool gameObjectActive { get; set; }
	}
}
