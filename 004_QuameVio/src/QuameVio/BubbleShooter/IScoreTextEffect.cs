/*
 * Score text effect: set a score, call Play, and be told when the animation ends.
 */
using System;

namespace QuameVio.BubbleShooter
{
    public interface IScoreTextEffect
    {
        event Action<IScoreTextEffect> AnimationEndEvent;

        int score { get; set; }

        void Play();
    }
}
