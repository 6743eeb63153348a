/*
 * Mission kinds with explicit zero start: PopBubbles 0, UseSuper 1, WinLevels 2.
 */
namespace QuameVio.Lannodex {
	public enum PapaMissionType{
		PopBubbles=0,
		UseSuper,
		WinLevels
	}
}
