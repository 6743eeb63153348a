/*
 * Exposes an event that hands out each newly created BubbleShooter instance.
 */
using System;

namespace QuameVio.Lannodex {
	public interface IInstaniateBubbleShooter
	{
		event Action<QuameVio.BubbleShooter.BubbleShooter> BubbleShooterInstantiated;
	}
}
