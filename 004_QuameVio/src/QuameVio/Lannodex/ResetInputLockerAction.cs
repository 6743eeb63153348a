/*
 * Resets the input locker before the base entry logic runs, then finishes in the same call.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class ResetInputLockerAction : CollectionAction
    {
        public override void OnEnter()
        {
            InputLocker.Reset();
            base.OnEnter();

            Finish();
        }
    }
}
