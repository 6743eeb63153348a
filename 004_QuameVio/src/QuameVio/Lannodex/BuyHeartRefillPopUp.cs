/*
 * Heart-refill purchase prompt that relays its optional social buttons (send, accept, request and
 * m_facebookButton) to matching events for outside handlers. Other code can trigger the base
 * confirm path through DispatchConfirmEvent. UpdatePopupData must run before the intro, because it
 * sets the cost text and the flag that OnIntroStart reads to choose between the two content
 * groups. On intro, FbService login state and mailbox contents decide which social buttons are
 * shown, and the coin total is read from the save data.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex {
	public class BuyHeartRefillPopup : BubbleShooter.ConfirmCancelPopup {
		#region events

		public event Action FacebookButtonClickedEvent;
		public event Action RequestEvent;
		public event Action SendEvent;
		public event Action AcceptEvent;

		#endregion
		#region public properties
		#endregion
		#region public methods

		protected override void OnEnable() {
			base.OnEnable();

			// Every button is optional, and unassigned ones are skipped. OnDisable removes the
			// same listeners, so enabling the popup again does not stack duplicate handlers.
			if (m_facebookButton) {
				m_facebookButton.onClick.AddListener(HandleFacebookButtonClick);
			}
			if (m_sendButton) {
				m_sendButton.onClick.AddListener(DispatchSendEvent);
			}

			if (m_acceptButton) {
				m_acceptButton.onClick.AddListener(DispatchAcceptEvent);
			}

			if (m_requestButton) {
				m_requestButton.onClick.AddListener(DispatchRequestEvent);
			}
		}

		protected override void OnDisable() {
			base.OnDisable();

			if (m_facebookButton) {
				m_facebookButton.onClick.RemoveListener(HandleFacebookButtonClick);
			}
			if (m_sendButton) {
				m_sendButton.onClick.RemoveListener(DispatchSendEvent);
			}

			if (m_acceptButton) {
				m_acceptButton.onClick.RemoveListener(DispatchAcceptEvent);
			}

			if (m_requestButton) {
				m_requestButton.onClick.RemoveListener(DispatchRequestEvent);
			}
		}

		protected override void OnIntroStart() {
			base.OnIntroStart();

			if (m_earnedFacebookIncent) {
				m_neverFacebookObject.SetActive(false);
				m_regularObject.SetActive(true);
			} else {
				m_neverFacebookObject.SetActive(true);
				m_regularObject.SetActive(false);
			}

			// Social buttons are adjusted only when all three are assigned. When logged out, all
			// three are hidden. When logged in, send is always shown, accept is shown if the
			// mailbox holds hearts, and request is shown otherwise.
			if (m_requestButton && m_acceptButton && m_sendButton) {
				if (!FbService.instance.IsLoggedIn) {
					m_requestButton.gameObject.SetActive(false);
					m_acceptButton.gameObject.SetActive(false);
					m_sendButton.gameObject.SetActive(false);
				} else {
					if (MailboxPopup.HeartsInMailbox > 0) {
						m_acceptButton.gameObject.SetActive(true);
						m_requestButton.gameObject.SetActive(false);
					} else {
						m_acceptButton.gameObject.SetActive(false);
						m_requestButton.gameObject.SetActive(true);
					}
					m_sendButton.gameObject.SetActive(true);
				}
			}

			m_playerCoins.text = Localization.ConvertInt(SmurfsSaveService.Instance.playerData.GetCoins());
		}

		/// <summary>
		/// Raising an event does nothing when no handler is subscribed.
		/// </summary>
		public void DispatchAcceptEvent() {
			if (AcceptEvent != null) {
				AcceptEvent();
			}
		}

		public void DispatchRequestEvent() {
			if (RequestEvent != null) {
				RequestEvent();
			}
		}

		public void DispatchSendEvent() {
			if (SendEvent != null) {
				SendEvent();
			}
		}

		/// <summary>
		/// Exposed so outside code or UI wiring can run the base class confirm handling.
		/// </summary>
		public void DispatchConfirmEvent() {
			OnConfirmClicked();
		}

		public void UpdatePopupData(int heartsRefillCost, bool earnedFacebookIncent) {
			m_heartsCostText.text = Localization.ConvertInt(heartsRefillCost);
			m_earnedFacebookIncent = earnedFacebookIncent;
		}
		#endregion
		#region event handling

		private void HandleFacebookButtonClick() {
			if (FacebookButtonClickedEvent != null) {
				FacebookButtonClickedEvent();
			}
		}

		#endregion
		#region private serialized fields

		[SerializeField]
		private Button m_requestButton;
		[SerializeField]
		private Button m_acceptButton;
		[SerializeField]
		private Button m_sendButton;
		[SerializeField]
		private Text m_playerCoins;
		[SerializeField]
		private Text m_heartsCostText;
		[SerializeField]
		private GameObject m_neverFacebookObject;
		[SerializeField]
		private GameObject m_regularObject;
		[SerializeField]
		private Button m_facebookButton;

		public Transform attachPoint;
		#endregion
		#region private propeties and fields

		private bool m_earnedFacebookIncent;
		#endregion
	}
}
