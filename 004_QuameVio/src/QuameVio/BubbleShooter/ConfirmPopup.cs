/*
 * Raises ConfirmEvent on a confirm button click, a back press or a completed tap outside every
 * active rect in uiColliders. The back press and the tap only count while the popup is fully shown
 * and interactable. Tap checks start in Update once OnIntroStart finds a parent camera. They go
 * through the virtual OnTapOutsideUICollider, which lets a subclass such as ConfirmCancelPopup
 * raise its own event. The confirm button can be hidden or shown without touching its listener.
 */
namespace QuameVio.BubbleShooter {
    using UnityEngine;
	using UnityEngine.UI;
	using System;

    public class ConfirmPopup : AnimatorPopup {
        public bool dismissOnBackButton;
        public bool dismissOnTapOutsideUICollider;

        /// <summary>
        /// Active rects here count as inside the popup; with an empty array, outside taps are never
        /// checked.
        /// </summary>
        public RectTransform[] uiColliders;

        [SerializeField] Button confirmButton;

        public event Action ConfirmEvent;

        private Camera renderingCamera;
		/// <summary>
		/// True only while the current press began outside every collider and has not since moved
		/// inside one.
		/// </summary>
		private bool wasOutsideUIOnTouchStart = false;



        protected virtual void OnEnable() {
            if (confirmButton != null) confirmButton.onClick.AddListener(OnConfirmClicked);
        }

		protected virtual void OnDisable() {
            if (confirmButton) confirmButton.onClick.RemoveListener(OnConfirmClicked);
        }

        protected virtual void OnConfirmClicked() {
            if (ConfirmEvent != null) ConfirmEvent.Invoke();
        }

        protected override void OnBackButton() {
            // Fires only when fully shown and interactable, so a back press during a transition
            // does nothing.
            if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {
                OnConfirmClicked();
            }
        }

        protected virtual void OnTapOutsideUICollider() {
            OnConfirmClicked();
        }

        protected override void OnIntroStart() {
            base.OnIntroStart();
            // Without a parent Camera this stays null and the tap check in Update is skipped.
            renderingCamera = GetComponentInParent<Camera>();
        }

        public void HideConfirmButton() {
            if (confirmButton != null) {
                // Only deactivates the button object; the click listener stays attached.
                confirmButton.gameObject.SetActive(false);
            }
        }

        public void ShowConfimButton() {
            if (confirmButton != null) {
                confirmButton.gameObject.SetActive(true);
            }
        }

		protected override void Update () {
			base.Update();

            if (dismissOnTapOutsideUICollider && isOn && !isTransitioningIn && !isTransitioningOut && interactable && renderingCamera && uiColliders.Length > 0) {
                DismissOnTapOutsideUI();
			}
		}

		private void DismissOnTapOutsideUI() {
			// Set true when the mouse position falls inside any active collider, so the flag below
			// is its inverse.
			bool isOutsideUI = false;
			for (int i = 0; i < uiColliders.Length; ++i) {
				if (!uiColliders[i].gameObject.activeInHierarchy) continue;
				if (RectTransformUtility.RectangleContainsScreenPoint(uiColliders[i], Input.mousePosition, renderingCamera)) {
					isOutsideUI = true;
					break;
				}
			}

			// Mouse
			if (Input.mousePresent) {
				// Down records whether the press began outside, holding re-checks it, and release
				// fires only if the pointer stayed outside.
				if (Input.GetMouseButtonDown(0)) {
					wasOutsideUIOnTouchStart = !isOutsideUI;
				} else if (wasOutsideUIOnTouchStart && Input.GetMouseButton(0)) {
					wasOutsideUIOnTouchStart = !isOutsideUI;
		        } else if (wasOutsideUIOnTouchStart && Input.GetMouseButtonUp(0) && !isOutsideUI) {
		            // Goes through the virtual hook so a subclass override decides which event an
		            // outside tap raises.
		            OnTapOutsideUICollider();
		            wasOutsideUIOnTouchStart = false;
		        }
			}

			// Touch
			else {
		        int touchCount = Input.touchCount;
		        // One inside test covers all touches; the first touch that matches a case decides
		        // this frame and the method returns, while Stationary touches fall through.
		        for (int i = 0; i < touchCount; ++i) {
		            Touch touch = Input.GetTouch(i);
		            if (touch.phase == TouchPhase.Began) {
		                wasOutsideUIOnTouchStart = !isOutsideUI;
						return;
		            } else if (wasOutsideUIOnTouchStart && touch.phase == TouchPhase.Moved) {
		                wasOutsideUIOnTouchStart = !isOutsideUI;
						return;
		            } else if (wasOutsideUIOnTouchStart && touch.phase == TouchPhase.Ended && !isOutsideUI) {
		                OnTapOutsideUICollider();
		                wasOutsideUIOnTouchStart = false;
						return;
		            }
		        }
			}
		}
	}
}
