/*
 * Callback hook for reacting once a bubble action has popped everything.
 */
namespace QuameVio.Lannodex {
	public interface IHandleBubbleActionAfterPoppingAll {
		void OnBubbleActionAfterPoppingAll();
	}
}
