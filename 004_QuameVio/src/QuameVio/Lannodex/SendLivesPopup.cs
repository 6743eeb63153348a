/*
 * Lists friends who can receive a life, tracks which ones the player ticked, and sends lives to
 * that selection. OnIntroStart rebuilds the selection list and creates one SendLivesItem per
 * eligible friend. Each item's ToggleEvent adds or removes its id through HandleToggleEvent, and
 * the select-all toggle drives every item the same way. The send button follows the selection once
 * a toggle changes. OnOutroEnd removes the select-all listeners and destroys the created items, so
 * each opening starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using Facebook.Unity;

namespace QuameVio.Lannodex 
{
	public class SendLivesPopup : ClosePopup
	{
		[SerializeField] private Transform                                  m_sendLivesParent;
		[SerializeField] private SendLivesItem                              m_sendLivesItemPrefab;
		[SerializeField] private GridLayoutGroup							m_sendLivesGrid;

		[SerializeField] private Transform                                  m_noFriendsParent;

		[SerializeField] private Toggle										m_selectAllToggle;
		[SerializeField] private Button 									m_sendLivesButton;
		[SerializeField] private GameObject									m_sendLivesGraphic_enabled;
		[SerializeField] private GameObject									m_sendLivesGraphic_disabled;
		[SerializeField] private AudioClip									m_sendSfx;

		private List<SendLivesItem>                     					createdItems;
		private List<string>                            					m_facebookIds;
		private List<string>                            					m_sendHeartsToFriendsList;

		protected override void OnIntroStart ()
		{
			base.OnIntroStart ();

			// New lists on every intro; the previous opening's items were destroyed in OnOutroEnd.
			m_sendHeartsToFriendsList = new List<string>();
			createdItems = new List<SendLivesItem> ();
			var friends = FbService.instance.Friends;

			if (m_selectAllToggle)
			{
				// Reset before the listener is added below, so this reset does not run
				// HandleSelectAllToggleEvent.
				m_selectAllToggle.isOn = false;
			}

			if (friends.Count > 0) 
			{
				m_noFriendsParent.gameObject.SetActive (false);
				// Enabled whenever friends exist; the selection-based state applies only after the
				// first toggle change.
				m_sendLivesButton.interactable = true;
				m_selectAllToggle.interactable = true;

				m_selectAllToggle.onValueChanged.AddListener(HandleSelectAllToggleEvent);

				foreach (KeyValuePair<string, string> friend in friends) 
				{
					// Friends failing CanSendLifeToFriend get no row, so the grid can be empty
					// even when friends exist.
					if (FbService.instance.CanSendLifeToFriend(friend.Key))
					{
						CreateSendLifeItem (friend.Key, friend.Value);
					}
				}

			} 
			else 
			{

				m_noFriendsParent.gameObject.SetActive (true);
				m_selectAllToggle.interactable = false;
				m_sendLivesButton.interactable = false;
			}
		}

		protected override void OnOutroEnd()
		{
			if (m_selectAllToggle == null)
			{
				LogIt.Error(this, "null m_selectAllToggle on the SendLivesPopup");
			}
			else if (m_selectAllToggle.onValueChanged == null)
			{
				LogIt.Error(this, "Unexpected null onValueChanged");
			}
			else
			{
				m_selectAllToggle.onValueChanged.RemoveAllListeners();
			}
			
			if(createdItems == null)
			{
				LogIt.Error(this, "null createdItems");
			}
			else
			{
				for(int i = 0; i < createdItems.Count; i++)
				{
					if(createdItems[i] != null && createdItems[i].gameObject != null)
					{
						Destroy(createdItems[i].gameObject);
					}
				}
			}
			
			base.OnOutroEnd();
		}

		public void HandleSendLivesButtonClick()
		{
			if(m_sendHeartsToFriendsList == null)
			{
				LogIt.Error(this, "null m_sendHeartsToFriendsList");
				return;
			}
			
			// An empty selection does nothing. Each service is null-checked on its own, so a
			// missing one is logged without stopping the others.
			if (m_sendHeartsToFriendsList.Count > 0)
			{
				if(AudioManager.instance == null)
				{
					LogIt.Error(this, "null AudioManager");
				}
				else
				{
					AudioManager.instance.PlaySoundEffect(m_sendSfx);
				}

				if(FbService.instance == null)
				{
					LogIt.Error(this, "null FbService");
				}
				else
				{
					// The popup closes only from this callback, after the request returns.
					FbService.instance.SendHeartsToListOfFriends(m_sendHeartsToFriendsList, HandleHeartsSendToFriends);
				}
				
				if(TransactionalManager.instance == null)
				{
					LogIt.Error(this, "null TransactionalManager");
				}
				else
				{
					TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.HeartSent, m_sendHeartsToFriendsList);
				}
			}            
		}

		private void CreateSendLifeItem(string fbId, string fbName)
		{
			var sendLivesItem = Instantiate (m_sendLivesItemPrefab, m_sendLivesGrid.transform);
			sendLivesItem.transform.localScale = Vector3.one;
			sendLivesItem.transform.localPosition = Vector3.zero;

			sendLivesItem.ToggleEvent += HandleToggleEvent;

			sendLivesItem.UpdatePlayerInfo (fbId, fbName);
			createdItems.Add (sendLivesItem);
		}

		private void HandleToggleEvent(bool isActive, string fbId)
		{
			if (isActive) 
			{
				m_sendHeartsToFriendsList.Add (fbId);
			} 
			else 
			{
				// Remove does nothing when the id is absent, so the repeated false from
				// DisableItem leaves the list unchanged.
				m_sendHeartsToFriendsList.Remove (fbId);
			}

			ToggleSendButtonState ();
		}

		private void HandleSelectAllToggleEvent(bool isActive)
		{
			if (isActive) 
			{
				for (int i = 0; i < createdItems.Count; i++) 
				{
					// Each ActivateItem turns its toggle on, which reaches HandleToggleEvent and
					// adds the id. Rows already on raise nothing, so no id is added twice.
					createdItems[i].ActivateItem ();
				}
			} 
			else 
			{
				for (int i = 0; i < createdItems.Count; i++) 
				{
					createdItems[i].DisableItem ();
				}
			}

			ToggleSendButtonState ();
		}

		private void ToggleSendButtonState()
		{
			if (m_sendHeartsToFriendsList.Count > 0) 
			{
				if (m_sendLivesButton)
				{
					m_sendLivesButton.interactable = true;
				}

				if(m_sendLivesGraphic_enabled)
				{
					m_sendLivesGraphic_enabled.SetActive(true);
				}
				
				if(m_sendLivesGraphic_disabled)
				{
					m_sendLivesGraphic_disabled.SetActive(false);
				}
			} 
			else 
			{
				if (m_sendLivesButton)
				{
					m_sendLivesButton.interactable = false;
				}

				if(m_sendLivesGraphic_enabled)
				{
					m_sendLivesGraphic_enabled.SetActive(false);
				}
				
				if(m_sendLivesGraphic_disabled)
				{
					m_sendLivesGraphic_disabled.SetActive(true);
				}
			}
		}
		
		private void HandleHeartsSendToFriends(IAppRequestResult result)
		{
			// The result is not inspected; the popup closes whatever the outcome.
			DispatchCloseEvent();
		}
	}
}
