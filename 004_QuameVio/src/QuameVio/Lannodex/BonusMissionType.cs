/*
 * None is the zero value, so an unset BonusMissionType reads as None.
 */
namespace QuameVio.Lannodex {
	public enum BonusMissionType {
		None,
		CollectAnyColor,
		CollectRedBubbles,
		CollectBlueBubbles,
		CollectGreenBubbles,
		CollectOrangeBubbles,
		CollectPurpleBubbles,
		CollectYellowBubbles,
		UseSuperAbility,
		CollectMissionItems
	};

}
