/*
 * Declares skeletal animation enums for blending, mix direction and pose, and position and
 * rotation modes. It also declares interfaces for updatable objects, ordered constraints and
 * objects that expose a renderer object.
 */
namespace Spine
{
    public enum BlendMode
    {
        Normal = 0,
        Additive = 1,
        Multiply = 2,
        Screen = 3
    }

    public interface IUpdatable
    {
        void Update();
    }

    /// <summary>
    /// Each constraint takes Update from IUpdatable and adds an int Order.
    /// </summary>
    public interface IConstraint : IUpdatable
    {
        int Order { get; }
    }

    public interface IHasRendererObject
    {
        object RendererObject { get; }
    }

    public enum MixDirection
    {
        In = 0,
        Out = 1
    }

    public enum MixPose
    {
        Setup = 0,
        Current = 1,
        CurrentLayered = 2
    }

    public enum PositionMode
    {
        Fixed = 0,
        Percent = 1
    }

    public enum RotateMode
    {
        Tangent = 0,
        Chain = 1,
        ChainScale = 2
    }
}
