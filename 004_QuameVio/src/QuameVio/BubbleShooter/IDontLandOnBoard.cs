/*
 * For thrown objects that don't land: FinishedTrajectory, with isDone reporting completion.
 */
namespace QuameVio.BubbleShooter
{
    public interface IDontLandOnBoard
    {
    	bool isDone { get; }

        void FinishedTrajectory ();
    }
}
