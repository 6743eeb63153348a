using System;

namespace QuameVio
{
	/// <summary>
	/// One boss counter attack: at healthPercent of boss health it places numberOfAttacks bubbles
	/// picked by the weights, each covered with a chance of coverPercent. Sorted from the highest
	/// health threshold down, the order in which falling health reaches them.
	/// </summary>
	[Serializable]
	public struct CounterAttackSetting : IComparable
	{
		public bool enabled;
		public int healthPercent;
		public int numberOfAttacks;
		public int coverPercent;
		public int redWeight;
		public int blueWeight;
		public int yellowWeight;
		public int greenWeight;
		public int tealWeight;
		public int purpleWeight;
		public int stoneWeight;
		public int chompyWeight;
		public int dragonFlyWeight;

		public int CompareTo(object other)
		{
			return other is CounterAttackSetting ? ((CounterAttackSetting)other).healthPercent.CompareTo(healthPercent) : -1;
		}
	}
}
