/*
 * A PlayMaker action that shows a streak event popup once per event. Without fetched server time
 * or an active event it finishes at once. If the save already holds this event's id, the ended
 * popup is shown only when no time remains. A new id is stored and saved, and the intro popup
 * opens if time remains. Whenever a popup opens, Finish waits for the HUD's close callback, and
 * each callback unsubscribes itself first.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class StreakEventFirstTimeAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (ServerTime.isServerTimeFetched == false)
            {
                Finish();
                return;
            }

            StreakEventData? maybeEvent = StreakEventsManager.GetActiveEvent();

            if(maybeEvent == null)
            {
                Finish();
                return;
            }

			if(saveService.playerData.currentStreakEventId == maybeEvent.Value.Id)
            {
                // A null TimeRemaining counts as an ended event, the same as zero or negative
                // seconds.
                if(maybeEvent.Value.TimeRemaining == null || maybeEvent.Value.TimeRemaining.Value.TotalSeconds <= 0f)
                {
                        hud.StreakEventEndedPopupCloseAction += OnStreakEventEndedPopupCloseAction;
                        hud.OpenStreakEventEndedPopup();
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                // The id is stored before any popup decision. An event first seen with no time
                // left is still recorded, so the next entry takes the ended-popup path.
                saveService.playerData.currentStreakEventId = maybeEvent.Value.Id;
                saveService.Save(false);

                if (maybeEvent.Value.TimeRemaining != null && maybeEvent.Value.TimeRemaining.Value.TotalSeconds > 0f)
                {
                    hud.StreakEventPopupCloseAction += OnStreakEventPopupCloseAction;
                    hud.OpenStreakEventPopup(true);
                }
                else
                {
                    Finish();
                }
            }
        }

        private void OnStreakEventEndedPopupCloseAction()
        {
            // Removing the handler before Finish stops handlers from piling up across repeated
            // entries.
            hud.StreakEventEndedPopupCloseAction -= OnStreakEventEndedPopupCloseAction;
            Finish();
        }

        private void OnStreakEventPopupCloseAction()
        {
            hud.StreakEventPopupCloseAction -= OnStreakEventPopupCloseAction;
            Finish();
        }
    }
}
