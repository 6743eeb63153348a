/*
 * Contract for objects in this namespace that expose a parameterless Light action.
 */
namespace QuameVio.BubbleShooter
{
    public interface ILightable
    {
        void Light();
    }
}
