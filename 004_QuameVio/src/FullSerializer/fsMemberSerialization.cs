/*
 * Lists member serialization modes: opt in, opt out or default.
 */
namespace FullSerializer
{
    public enum fsMemberSerialization
    {
        OptIn = 0,
        OptOut = 1,
        Default = 2
    }
}
