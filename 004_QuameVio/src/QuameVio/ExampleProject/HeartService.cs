using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// The heart timer over the player's saved hearts; grants are also reported to analytics.
	/// </summary>
	public class HeartService : BaseHeartReplenishTimerService<SmurfsPlayerData>
	{
		public bool AddExtraHeart(int count, LifeEffector effector, string skuId = "")
		{
			bool added = AddExtraHeart(count);
			Sony.Analytics.Lives_Event(effector, count, skuId);
			return added;
		}

		public void GrantUnlimitedHeartsBooster(TimeSpan duration, LifeEffector effector, string skuId = "")
		{
			GrantUnlimitedHeartsBooster(duration);
			Sony.Analytics.Lives_Event(effector, (int)duration.TotalHours, skuId);
		}
	}
}
