/*
 * Resets the input locker, pulses the play button and finishes at once; resetting first lifts any
 * earlier input restriction.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PulsePlayButtonAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            InputLocker.Reset();

            SendPulseEvent();

            Finish();
        }

        void SendPulseEvent()
        {
            PulsePlayButton.Pulse();
        }
    }
}
