/*
 * Adds a close button to the confirm popup whose clicks raise CancelEvent, and sends back presses
 * and outside taps to CancelEvent instead of ConfirmEvent. The base class's state checks and tap
 * tracking stay in use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter {
    public class ConfirmCancelPopup : ConfirmPopup {

        [SerializeField] protected Button closeButton;

        public event Action CancelEvent;

        /// <summary>
        /// Base runs first, so the confirm listener is attached before the close one; OnDisable
        /// removes them in reverse order.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            if (closeButton != null) closeButton.onClick.AddListener(OnCloseClicked);

        }

        protected override void OnDisable() {
            if (closeButton != null) closeButton.onClick.RemoveListener(OnCloseClicked);
            base.OnDisable();

        }

        protected virtual void OnCloseClicked() {
            if (CancelEvent != null) CancelEvent.Invoke();
        }

        protected override void OnBackButton() {
            if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {
                OnCloseClicked();
            }
        }

        /// <summary>
        /// Reached from the base tap-outside tracking, so an outside tap cancels rather than
        /// confirms.
        /// </summary>
        protected override void OnTapOutsideUICollider() {
            OnCloseClicked();
        }
    }
}
