/*
 * Six directions, four diagonal plus left and right; as enum values they run 0 to 5 in the
 * declared order.
 */
namespace QuameVio.BubbleShooter {

	public enum HexDirection {
		topLeft,
		topRight,
		bottomLeft,
		bottomRight,
		left,
		right
	}

}
