/*
 * Animation played once through Play, with start and end events and an isPlaying flag.
 */
using System;

namespace QuameVio.BubbleShooter
{
    public interface IOneShotAnimation
    {
        event Action<IOneShotAnimation> StartEvent;
        event Action<IOneShotAnimation> EndEvent;
        void Play();

        bool isPlaying { get; }
    }
}
