/*
 * One row in a send-lives list: it holds a friend id and name, loads the profile picture
 * asynchronously, and reports toggle changes together with the id through ToggleEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex 
{
	public class SendLivesItem : MonoBehaviour
	{
		[SerializeField] private Text			m_playerName;
		[SerializeField] private Image			m_playerProfilePic;
		[SerializeField] private Toggle			m_toggleItem;

		public Action<bool, string>				ToggleEvent;
		
		private string                          m_facebookId;

		public void UpdatePlayerInfo(string fbId, string playerName)
		{
			m_facebookId = fbId;
			m_playerName.text = playerName;

			FbService.instance.GetProfilePicture(m_facebookId,HandleGetPictureCallback);
		}

		public void HandleToggleClicked(bool value)
		{
			if(ToggleEvent != null)
			{
				ToggleEvent.Invoke(value, m_facebookId);
			}
		}

		private void HandleGetPictureCallback(string facebookID, Texture2D image)
		{
			// The picture arrives later, so the image component is checked again; the whole
			// texture becomes a sprite pivoted at its center.
			if(image != null && m_playerProfilePic != null)
			{
				image.filterMode = FilterMode.Trilinear;
				m_playerProfilePic.sprite = Sprite.Create (image, new Rect (0, 0, image.width, image.height), new Vector2 (0.5f, 0.5f));
			}
		}

		public void ActivateItem()
		{
			// Setting isOn raises onValueChanged itself, and only when isOn changes, so an id is
			// added to the popup list once.
			m_toggleItem.isOn = true;
		}

		public void DisableItem()
		{
			m_toggleItem.isOn = false;
			// Raises onValueChanged(false) explicitly, so listeners hear false even when the
			// toggle was already off and setting isOn raised nothing.
			m_toggleItem.onValueChanged.Invoke(false);
		}
	}
}
