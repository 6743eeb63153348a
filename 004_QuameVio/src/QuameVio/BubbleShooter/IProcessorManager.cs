/*
 * Accepts IProcessor instances for registration; each one carries a float Priority.
 */
namespace QuameVio.BubbleShooter
{
    public interface IProcessorManager
    {
        void RegisterProcessor(IProcessor processorToRegister);
    }
}
