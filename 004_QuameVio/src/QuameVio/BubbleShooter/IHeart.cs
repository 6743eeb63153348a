/*
 * Heart counts plus two timestamps: when replenishing started and when unlimited hearts end.
 */
using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Interface for Hearts.
	/// </summary>
	public interface IHeart 
	{
		int hearts {get;set;}

		int extraHearts {get;set;}

		DateTimeOffset heartReplenishStartTime {get;set;}

		DateTimeOffset unlimitedHeartsEndTime {get;set;}
	}
}
