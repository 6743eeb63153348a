/*
 * Closable mailbox popup that, when it opens, shows either the message list or a Facebook connect
 * prompt depending on login state. Init must supply the inbox and incentive flag before the intro,
 * since OnIntroStart reads both. Mail rows are built from the inbox, subscribed and kept in
 * m_mailItems; their clicks and the send and Facebook buttons are passed on as events, and the
 * owner removes handled rows through RemoveMailItem. All rows are destroyed when the outro ends.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{

	public class MailboxPopup : ClosePopup
	{
		//Fields set in the Unity Inspector pane

		[SerializeField] private Button m_sendButton;

		[SerializeField] private Transform m_noMessagesParent;
		[SerializeField] private Transform m_messagesParent;

		[SerializeField] private Transform m_connectedToFacebookParent;
		[SerializeField] private Transform m_notConnectedToFacebookParent;

		[SerializeField] private Transform m_hasConnectedToFacebookBeforeParent;
		[SerializeField] private Transform m_hasNotConnectedToFacebookBeforeParent;

		[SerializeField] private MailItem m_mailItemPrefab;
		[SerializeField] private GridLayoutGroup m_mailGrid;

		[SerializeField] private AudioClip m_heartSFX;

        [SerializeField] private Button m_facebookButton;


		//Fields that are not set in the Unity editor

		private Inbox m_inbox;
        /// <summary>
        /// Picks which of the two not-connected panels is shown while logged out.
        /// </summary>
        private bool m_earnedFacebookIncent;

        private List<MailItem> m_mailItems;

        /// <summary>
        /// Static, so the count of displayed heart rows is shared by every instance;
        /// CreateMailItems resets it to zero and counts again.
        /// </summary>
        public static int HeartsInMailbox;
        //Events
        public event System.Action SendLivesClicked;
        public event System.Action FacebookClickEvent;
        public event System.Action<MailItem> MailItemSendClickEvent;
        public event System.Action<MailItem> MailItemAcceptClickEvent;

        //Monobehaviour Methods

        private void Awake()
		{
			// Created in Awake so the list exists before OnEnable, the intro, RemoveMailItem or
			// ClearAllMessages use it.
			m_mailItems = new List<MailItem>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_facebookButton.onClick.AddListener(OnFacebookButtonClicked);
			m_sendButton.onClick.AddListener(OnSendClicked);
        }

        protected override void OnDisable()
        {
            if (m_facebookButton)
            {
                m_facebookButton.onClick.RemoveListener(OnFacebookButtonClicked);
            }

            if (m_sendButton)
            {
                m_sendButton.onClick.RemoveListener(OnSendClicked);
            }

            base.OnDisable();
		}

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Logged-in players see the send button and either the list or the empty state;
            // logged-out players see the connect button and one of the two incentive panels.
            m_sendButton.gameObject.SetActive(FbService.instance.IsLoggedIn);

            if (FbService.instance.IsLoggedIn)
			{
				m_notConnectedToFacebookParent.gameObject.SetActive(false);
				m_connectedToFacebookParent.gameObject.SetActive(true);
                m_facebookButton.gameObject.SetActive(false);

                if (m_inbox.messageCount > 0)
                {
                    DisplayMessages();
                }
                else
                {
                    DisplayNoMessages();
				}
			}
			else 
			{
				m_notConnectedToFacebookParent.gameObject.SetActive(true);
				m_connectedToFacebookParent.gameObject.SetActive(false);
                m_facebookButton.gameObject.SetActive(true);

                //if the player has gotten the incent for connecting facebook before

                if (m_earnedFacebookIncent)
                {
                    m_hasConnectedToFacebookBeforeParent.gameObject.SetActive(true);
                    m_hasNotConnectedToFacebookBeforeParent.gameObject.SetActive(false);
                }
                else
                {
                    m_hasConnectedToFacebookBeforeParent.gameObject.SetActive(false);
                    m_hasNotConnectedToFacebookBeforeParent.gameObject.SetActive(true);
                }
			}
		}

        protected override void OnOutroEnd()
        {
            // Rows are destroyed before the base outro ends, so each opening builds the list again
            // from the inbox.
            ClearAllMessages();
            base.OnOutroEnd();
        }



	    //Public Methods
        public void Init(Inbox inbox, bool earnedFacebookIncent)
        {
	        m_inbox = inbox;
            m_earnedFacebookIncent = earnedFacebookIncent;
        }

		//Private Methods

		private void DisplayMessages()
		{
			m_noMessagesParent.gameObject.SetActive(false);
			m_messagesParent.gameObject.SetActive(true);
			CreateMailItems();
		}

		private void CreateMailItems()
		{
			var alreadyDisplayed = new List<string>();
			HeartsInMailbox = 0;

			var messages = m_inbox.GetMessages();
			foreach (var message in messages)
			{
				// Gifts are shown once per sender, while requests are never skipped and also mark
				// their sender. Gift A, gift A, request A gives two rows and HeartsInMailbox 1;
				// request A before gift A gives one row and 0.
				if (alreadyDisplayed.Contains(message.senderId) && message.messageType == Inbox.MessageType.heart)
				{
					continue;
				}

				// Handlers are attached before the properties are set, and mailMessageType and
				// friendUserId are assigned before friendName because the name setter builds the
				// text and picture request from them.
				var mailItemInstance = Instantiate(m_mailItemPrefab, m_mailGrid.transform, false);
				mailItemInstance.AcceptClickEvent += HandleMailAcceptClicked;
				mailItemInstance.SendClickEvent += HandleMailSendClicked;
                m_mailItems.Add(mailItemInstance);

                mailItemInstance.mailId = message.id;
                mailItemInstance.friendUserId = message.senderId;
                mailItemInstance.mailMessageType = message.messageType;
                mailItemInstance.friendName = message.senderName;
                mailItemInstance.isRead = message.isRead;

				alreadyDisplayed.Add(message.senderId);

				if (Inbox.MessageType.heart == mailItemInstance.mailMessageType)
				{
					HeartsInMailbox++;
				}
			}
		}

		private void HandleMailAcceptClicked(MailItem mailItem)
		{
			// The heart sound plays whether or not anyone listens to the forwarded event.
			AudioManager.instance.PlaySoundEffect(m_heartSFX);

            if (MailItemAcceptClickEvent != null)
            {
                MailItemAcceptClickEvent(mailItem);
            }
		}

		private void HandleMailSendClicked(MailItem mailItem)
		{
            if (MailItemSendClickEvent != null)
            {
                MailItemSendClickEvent(mailItem);
            }
        }

		private void OnFacebookButtonClicked()
		{
            if (FacebookClickEvent != null)
            {
                FacebookClickEvent();
            }
		}

        private void OnSendClicked()
        {
            if (SendLivesClicked != null)
            {
                SendLivesClicked();
            }
        }

		//Public Methods

		public void RemoveMailItem(MailItem mailItem)
		{
            // Unsubscribes and destroys the row; once the last row is gone, the empty-state panel
            // replaces the list. A row not in the list is still unsubscribed and destroyed.
            m_mailItems.Remove(mailItem);
            mailItem.AcceptClickEvent -= HandleMailAcceptClicked;
            mailItem.SendClickEvent -= HandleMailSendClicked;
			Destroy(mailItem.gameObject);
			if (m_mailItems.Count == 0)
			{
				DisplayNoMessages();
			}
		}

		//Private Methods
		private void ClearAllMessages()
		{
			// Every row is unsubscribed before being destroyed, then the list is cleared so
			// RemoveMailItem and the next opening start from empty.
			foreach (var mailItem in m_mailItems)
			{
                mailItem.AcceptClickEvent -= HandleMailAcceptClicked;
                mailItem.SendClickEvent -= HandleMailSendClicked;
                Destroy(mailItem.gameObject);
			}
			m_mailItems.Clear();
		}

		private void DisplayNoMessages()
		{
			m_noMessagesParent.gameObject.SetActive(true);
			m_messagesParent.gameObject.SetActive(false);
		}
    }
}
