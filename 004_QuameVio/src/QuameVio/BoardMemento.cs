/*
 * A board snapshot: IBoard.CreateMemento returns it and LoadMemento restores it, holding the
 * bubbles and a color randomizer for each random type.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio
{
    public struct BoardMemento
    {
        public List<BubbleTypeBubbleDataPair> Bubbles;
        public Dictionary<RandomType, QuameVio.BubbleShooter.ColorRandomizer> ColorRandomizers;
    }
}
