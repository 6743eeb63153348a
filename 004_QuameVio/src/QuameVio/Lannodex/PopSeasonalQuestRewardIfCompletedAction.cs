using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopSeasonalQuestRewardIfCompletedAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            if (SeasonalEventManager.HasCompletedSeasonalEvent)
            {
                // CloseRewards is the popup's close callback, so the sequence waits until the
                // seasonal rewards are dismissed.
                hud.seasonalEventHud.OpenRewardSequencePopup(CloseRewards);
            }
            else
            {
                Finish();
            }
        }

        void CloseRewards()
        {
            Finish();
        }
    }
}
