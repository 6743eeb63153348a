/*
 * Raises CloseEvent in three cases: a click on the linked close button, a back press, or a press
 * that starts and ends outside every active rect in uiColliders. The back press and the tap only
 * count while the popup is fully shown and interactable. Tap checks run from Update only once
 * OnIntroStart has found a parent camera. The state of a press carries across frames in
 * wasOutsideUIOnTouchStart.
 */
namespace QuameVio.BubbleShooter {
    using UnityEngine;
	using UnityEngine.UI;
	using System;

    public class ClosePopup : AnimatorPopup {
        public bool dismissOnBackButton;
        public bool dismissOnTapOutsideUICollider;

        /// <summary>
        /// These rects count as the popup's own area; inactive ones are skipped, and an empty array
        /// turns tap-outside dismissal off.
        /// </summary>
        public RectTransform[] uiColliders;

        [SerializeField] Button closeButton;

        public event Action CloseEvent;

        private Camera renderingCamera;
		/// <summary>
		/// Set when a press begins outside all colliders and cleared if it moves inside one, so a
		/// press that starts inside, or wanders inside, never closes the popup.
		/// </summary>
		private bool wasOutsideUIOnTouchStart = false;



        /// <summary>
        /// Paired with OnDisable so the listener is attached once per enable and not piled up
        /// across toggles.
        /// </summary>
        protected virtual void OnEnable() {
            if (closeButton) closeButton.onClick.AddListener(OnCloseClicked);
        }

        protected virtual void OnDisable() {
            if (closeButton) closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected virtual void OnCloseClicked() {
            if (CloseEvent != null) CloseEvent.Invoke();
        }

        protected override void OnBackButton() {
            // Ignored during intro or outro transitions and while not interactable, so a back
            // press cannot close a half-shown popup.
            if (dismissOnBackButton && isOn && !isTransitioningIn && !isTransitioningOut && interactable) {
                OnCloseClicked();
            }
        }

        public void DispatchCloseEvent() {
            OnCloseClicked();
        }

        protected virtual void OnTapOutsideUICollider() {
            OnCloseClicked();
        }

        protected override void OnIntroStart() {
            base.OnIntroStart();
            // If no Camera sits among the parents, renderingCamera stays null and Update never
            // runs the tap check.
            renderingCamera = GetComponentInParent<Camera>();
        }

		protected override void Update () {
			base.Update();

            if (dismissOnTapOutsideUICollider && isOn && !isTransitioningIn && !isTransitioningOut && interactable && renderingCamera && uiColliders.Length > 0) {
                DismissOnTapOutsideUI();
			}
		}

		private void DismissOnTapOutsideUI() {
			// Despite its name, this becomes true when the mouse position lies inside any active
			// collider; the first hit ends the loop.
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
				// Down records whether the press began outside, holding keeps checking it, and
				// release closes only if the pointer never entered a collider.
				if (Input.GetMouseButtonDown(0)) {
					wasOutsideUIOnTouchStart = !isOutsideUI;
				} else if (wasOutsideUIOnTouchStart && Input.GetMouseButton(0)) {
					wasOutsideUIOnTouchStart = !isOutsideUI;
		        } else if (wasOutsideUIOnTouchStart && Input.GetMouseButtonUp(0) && !isOutsideUI) {
		            OnCloseClicked();
		            wasOutsideUIOnTouchStart = false;
		        }
			}

			// Touch
			else {
		        int touchCount = Input.touchCount;
		        // The inside test above is done once from the mouse position for all touches; the
		        // loop handles only the first touch that matches a case and then returns.
		        for (int i = 0; i < touchCount; ++i) {
		            Touch touch = Input.GetTouch(i);
		            if (touch.phase == TouchPhase.Began) {
		                wasOutsideUIOnTouchStart = !isOutsideUI;
						return;
		            } else if (wasOutsideUIOnTouchStart && touch.phase == TouchPhase.Moved) {
		                wasOutsideUIOnTouchStart = !isOutsideUI;
						return;
		            } else if (wasOutsideUIOnTouchStart && touch.phase == TouchPhase.Ended && !isOutsideUI) {
		                OnCloseClicked();
		                wasOutsideUIOnTouchStart = false;
						return;
		            }
		        }
			}
		}
	}
}
