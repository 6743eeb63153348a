/*
 * Names two pool growth modes: by increment or by doubling.
 */
namespace SG
{
    public enum PoolInflationType
    {
        INCREMENT = 0,
        DOUBLE = 1
    }
}
