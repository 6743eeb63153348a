/*
 * Gives access to the board being edited and to its bubble database.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface ILevelEditor
    {
        IBoard board { get; }

        IBubbleDatabase bubbleDatabase { get; }
    }
}
