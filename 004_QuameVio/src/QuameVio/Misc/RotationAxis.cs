/*
 * Rotation axes with explicit values: Z is 0, Y is 1 and X is 2.
 */
namespace QuameVio.Misc
{
  public enum RotationAxis
  {
    Z = 0,
    Y = 1,
    X = 2
  }
}
