using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

namespace QuameVio.Bubbles.Managers
{
	/// <summary>
	/// The managers a bubble shooter tells about landings and updates; holds the color clear
	/// booster's manager.
	/// </summary>
	public class BubbleManagerCollection : List<IBubbleManager>
	{
		public BubbleManagerCollection()
		{
			Add(new ColorClearBoosterBubbleManager());
		}
	}
}
