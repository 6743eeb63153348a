/*
 * A single hook, taking no arguments, for z-ordering an object on the board.
 */
namespace QuameVio.BubbleShooter
{
    public interface IHandleZOrderOnBoard
    {
        void HandleZOrderingOnBoard();
    }
}
