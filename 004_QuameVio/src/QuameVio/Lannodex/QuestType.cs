/*
 * Quest kinds numbered in bands of a thousand. Dividing a value by 1000 gives the QuestGroup
 * member's index. For example, smurfRequest is 2002, 2002 / 1000 is 2, and index 2 is decoration.
 */
namespace QuameVio.Lannodex
{
	public enum QuestType
	{
		//gameplay(0-999)
		collectItem = 0,
		useSuper = 1,
		beatLevel = 2,
		popAnyBubble = 3,
		popRedBubble = 4,
		popBlueBubble = 5,
		popGreenBubble = 6,
		useStarShower = 7,
		useExtraBubbles = 8,
		useSuperFill = 9,
		useRainbowBubble = 10,
		useVerticalClear = 11,
		useHorizontalZap = 12,
		usePaintBucket = 13,
		backToBack = 14,
		beatBossLevel = 15,

		//social(1000-1999)
		giveHearts = 1000,
		connectToFacebook = 1001,
		visitFriend = 1002,

		//decoration(2000-2999)
		placeDecoration = 2000,
		openChest = 2001,
		smurfRequest = 2002,

		// ads(3000-3999)
		watchAd = 3000
	}
}
