/*
 * Opens the popup registered as DisableIapPopup at the front of the popup queue and closes it when
 * its CloseEvent fires.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class OpenDisableIapPopup : MonoBehaviour
	{
		public void OpenPopup()
		{
			var popupService = NewPopupService.Instance;
			var disableIapPopup = popupService.GetPopup<ClosePopup>("DisableIapPopup");
			// Removing before adding keeps repeated OpenPopup calls from stacking duplicate
			// handlers.
			disableIapPopup.CloseEvent -= ClosePopup;
			disableIapPopup.CloseEvent += ClosePopup;
			popupService.OpenAndGoToFrontOfQueue(disableIapPopup);
		}

		private void ClosePopup()
		{
			var popupService = NewPopupService.Instance;
			var disableIapPopup = popupService.GetPopup<ClosePopup>("DisableIapPopup");
			disableIapPopup.CloseEvent -= ClosePopup;
			popupService.ClosePopup(disableIapPopup);
		}
	}
}
