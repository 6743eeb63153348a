using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Checks if all items have been collected from the mission.
    /// </summary>
    [ActionCategory("Collection")]
    public class WereAllItemsCollectedAction : CollectionAction
    {
        #region Fields
        /// <summary>
        /// Gets fired for a yes answer.
        /// </summary>
        public FsmEvent yesEvent;

        /// <summary>
        /// Gets fired for no answer.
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
            // Fires exactly one of the two events. Finish is not called, so the state has to
            // transition on them.
            if (missionService.GetAllItemsAreCollected())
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
