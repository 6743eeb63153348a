/*
 * One inbox row for a heart gift or heart request from a friend. The owner sets mailId,
 * friendUserId, mailMessageType, friendName and isRead; setting friendName rebuilds the message
 * and button text from the message type and requests the friend's profile picture, which
 * DisplayProfilePic applies only if it still belongs to friendUserId. Button clicks raise
 * AcceptClickEvent for gifts and SendClickEvent for requests.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MailItem : MonoBehaviour
	{

		private string m_friendName;
		private bool m_isRead;

		//Fields set in the Unity Inspector pane

		[SerializeField] private Text m_messageText;
        [SerializeField] private Image m_profileImage;
		[SerializeField] private Text m_buttonText;
		[SerializeField] private Button m_button;
		[SerializeField] private GameObject m_badgeObject;


        // Events
        public event System.Action<MailItem> AcceptClickEvent;
        public event System.Action<MailItem> SendClickEvent;

		private const string sendOneBackLocalizationKey = "SendHeart_Text";
		private const string gaveYouHeartLocalizationKey = "GaveHeart_Text";
		private const string askHeartLocalizationKey = "AskHeart_Text";


		//Properties

		public string friendName 
		{
			get 
            {
				return m_friendName;
			}

			// Setting the name rebuilds the whole message, so mailMessageType and friendUserId
			// must already be set; MailboxPopup assigns them first.
			set
			{
				m_friendName = value;
				UpdateMessage();
			}
		}
		public string mailId { get; set; }
        public Inbox.MessageType mailMessageType { get; set; }
        public Sprite profilePic
        {
            get { return null != m_profileImage ? m_profileImage.sprite : null; }
            // A missing image reference is logged instead of assigned; a null value clears the
            // sprite.
            set
            {
                try
                {
                    if (null == m_profileImage)
                    {
                        LogIt.Error(this, "m_profileImage is unassigned");
                    }
                    else
                    {
                        m_profileImage.sprite = (null != value) ? value : null;
                    }
                }
                catch (System.NullReferenceException)//for some reason the if is giving a null ref even tho it's getting checked ¯\_(ツ)_/¯
                {
                    LogIt.Error(this, "caught nullException");
                }
            }
        }
        public string friendUserId { get; internal set; }
        public bool isRead
        {
            get
            {
                return m_isRead;
            }
            // The badge is shown only while the mail is unread.
            set
            {
                m_isRead = value;
                m_badgeObject.SetActive(!m_isRead);
            }
        }

        private void OnEnable()
        {
            m_button.onClick.AddListener(OnButtonClicked);
        }

        private void OnDisable()
        {
            if (m_button)
            {
                m_button.onClick.RemoveListener(OnButtonClicked);
            }
		}

        //Private Methods
        private void OnButtonClicked()
        {
            // Gifts raise AcceptClickEvent and requests raise SendClickEvent; any other message
            // type makes the click do nothing.
            if (Inbox.MessageType.heart == mailMessageType)
            {
                if (AcceptClickEvent != null)
                {
                    AcceptClickEvent(this);
                }
            }
            else if (Inbox.MessageType.heartRequest == mailMessageType)
            {
                if (SendClickEvent != null)
                {
                    SendClickEvent(this);
                }
            }
        }

        private void UpdateButtonText(string buttonText)
        {
            m_buttonText.text = buttonText;
        }

			
        private void UpdateMessage()
		{
			string labelText = string.Empty;

			// Gifts get the Accept label and requests the Send label with the ask text; every type
			// other than heartRequest gets the gave-you-a-heart text followed by the send-one-back
			// text.
			if (Inbox.MessageType.heart == mailMessageType)
			{
				UpdateButtonText(Localization.GetText("Accept"));
			}

            if (mailMessageType == Inbox.MessageType.heartRequest)
			{
				UpdateButtonText(Localization.GetText("Send"));
				labelText = friendName + Localization.GetText(askHeartLocalizationKey);
			}
			else
			{
				labelText = friendName + Localization.GetText(gaveYouHeartLocalizationKey) + " " + Localization.GetText(sendOneBackLocalizationKey);
			}

			m_messageText.text = labelText;

            FbService.instance.GetProfilePicture(friendUserId, DisplayProfilePic);
        }

        //using the string here will prevent getting the wrong picture for a friend
        internal void DisplayProfilePic(string fbUserId, Texture2D fbProfilePic)
        {
            if (string.IsNullOrEmpty(fbUserId))
            {
                LogIt.Error(this, "null or empty fbUserId");
            }

            if (null == fbProfilePic)
            {
                LogIt.Error(this, "null fbProfilePic");
                profilePic = null;
                return;
            }

            // A picture whose user id no longer matches friendUserId is dropped, so a late answer
            // for an earlier friend cannot replace the current picture; a null picture clears the
            // image before this check is reached.
            if (friendUserId != fbUserId)
            {
                return;
            }

            if (0 >= fbProfilePic.width || 0 >= fbProfilePic.height)
            {
                LogIt.Error(this, "unexpected dimensions");
            }

            // The sprite spans the full texture; the dimension check above only logs, so creation
            // still runs.
            Rect spriteRect = new Rect(0, 0, fbProfilePic.width, fbProfilePic.height);
            profilePic = Sprite.Create(fbProfilePic, spriteRect, spriteRect.center);
        }
    }
}
