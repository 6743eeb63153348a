/*
 * Serializable level settings: boss counterattacks, which start as an empty array rather than
 * null, plus the super type, colour and required counts.
 */
using JetBrains.Annotations;

namespace QuameVio.BubbleShooter
{
	[System.Serializable]
	public class LannodexLevelData
	{
		[PublicAPI] public CounterAttackSetting[] BossCounterAttacks = new CounterAttackSetting[0];
		[PublicAPI] public string SuperType;
		[PublicAPI] public string SuperColor;
		[PublicAPI] public short SuperBubblesRequired;
		[PublicAPI] public short FreezeBallsRequired;

		[System.Obsolete]
		[PublicAPI] public string Location;

	}
}
