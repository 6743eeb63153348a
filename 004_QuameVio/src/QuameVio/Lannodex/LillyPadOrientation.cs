/*
 * Six orientations in order: upRight, right, downRight, downLeft, left, upLeft.
 */
namespace QuameVio.Lannodex
{
	public enum LillyPadOrientation {
		upRight,
		right,
		downRight,
		downLeft,
		left,
		upLeft
	}
}
