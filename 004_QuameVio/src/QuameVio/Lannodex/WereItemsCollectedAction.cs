using HutongGames.PlayMaker;

using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Checks if the player collected one of the available items for the mission during the game play.
    /// which can mean that there were zero, one, or multiple.
    /// </summary>
    [ActionCategory("Collection")]
    public class WereItemsCollectedAction : CollectionAction
    {
        #region Fields
        /// <summary>
        /// Gets fired for a yes answer.
        /// </summary>
        public FsmEvent yesEvent;

        /// <summary>
        /// Gets fired for a no answer.
        /// </summary>
        public FsmEvent noEvent;
        #endregion Fields

        #region FsmState Overrides
        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            // Checks only whether items were collected just now, not whether the goal is met,
            // which WereAllItemsCollectedAction covers. Exactly one event fires.
            if (missionService.GetItemsWereJustCollected())
            {
                Fsm.Event(yesEvent);
            }
            else
            {
                Fsm.Event(noEvent);
            }
        }
        #endregion FsmState Overrides
    }
}
