/*
 * PlayMaker collection action that starts the current unlimited-hearts event the first time the
 * player meets it. With no current event, or one whose id is already saved, it finishes at once.
 * Otherwise it starts the event on the heart service from its start date and hour duration, saves
 * the event id and time, logs the remaining minutes, and shows a popup if unlimited hearts are now
 * active, finishing when the popup is confirmed.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class UnlimitedHeartsEventFirstTimeAction : CollectionAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			UnlimitedHeartsEventData currentEventData = UnlimitedHeartsEventManager.GetCurrentEvent();
			if (currentEventData == null)
			{
				Finish();
				return;
			}

			if (saveService.playerData.currentUnlimitedHeartsEvent == currentEventData.id)
			{
				Finish();
				return;
			}
			System.DateTimeOffset dateTimeNow = System.DateTimeOffset.UtcNow;
			System.TimeSpan eventDuraction = new System.TimeSpan(currentEventData.hourDuration, 0, 0);
			heartService.SetUnlimitedHeartsEvent(currentEventData.startDate, eventDuraction);
			saveService.playerData.currentUnlimitedHeartsEvent = currentEventData.id;
			saveService.playerData.unlimitedHeartsEventTimeStamp = dateTimeNow;
			saveService.Save();

			System.DateTime endDate = currentEventData.startDate.Add(eventDuraction);

			// Minutes left are measured from now, not from the start date; a 48-hour event that
			// began 6 hours ago reports 2520.
			System.TimeSpan livesMinutes = endDate - dateTimeNow;
			Sony.Analytics.Lives_Event(LifeEffector.START_UNLIMITED_EVENT, (int)livesMinutes.TotalMinutes, string.Empty);

			if (heartService.isUnlimitedHeartsActive)
			{
				OpenUnlimitedHeartsEventPopup();
			}
			else
			{
				Finish();
			}
		}

		private void OpenUnlimitedHeartsEventPopup()
		{
			UnlimitedHeartsEventPopup popup = popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
			UnlimitedHeartsEventData currentEventData = UnlimitedHeartsEventManager.GetCurrentEvent();
			// Falls back to a default localization id if no event is current any more.
			string description = currentEventData == null ? "UH_EventDesc" : currentEventData.messageLocalizationId;
			popup.Init(heartService, description);
			popup.ConfirmEvent += OnUnlimitedHeartsEventPopupConfirmClicked;
			popupService.OpenAndGoToFrontOfQueue(popup);
		}

		private void OnUnlimitedHeartsEventPopupConfirmClicked()
		{
			CloseUnlimitedHeartsEventPopup();
			Finish();
		}

		private void CloseUnlimitedHeartsEventPopup()
		{
			UnlimitedHeartsEventPopup popup = popupService.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
			popup.ConfirmEvent -= OnUnlimitedHeartsEventPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}
	}
}
