/*
 * Undo history: take a snapshot of the state, then step back or forward.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface IUndo
	{
		void TakeSnapshot();

		void Undo();

		void Redo();
	}
}
