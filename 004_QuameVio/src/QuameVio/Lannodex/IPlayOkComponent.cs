/*
 * One boolean check an object answers to report whether play may go on.
 */
namespace QuameVio.Lannodex {
	public interface IPlayOkComponent {
		bool IsPlayOk ();
	}
}
