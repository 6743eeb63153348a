/*
 * Three ways spacing can be given: as a length, fixed, or as a percent.
 */
namespace Spine {
	public enum SpacingMode {
		Length, Fixed, Percent
	}
}
