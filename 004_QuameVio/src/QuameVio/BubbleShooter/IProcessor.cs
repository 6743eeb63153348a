/*
 * Anything registered with a processor manager, exposing a float priority.
 */
namespace QuameVio.BubbleShooter
{
    public interface IProcessor
    {
        float Priority { get; }
    }
}
