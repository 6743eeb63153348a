/*
 * Declares flat buffer basics: four-byte identifier and size-prefix lengths, an object interface
 * set up from a position and a buffer, and a position-and-buffer struct.
 */
namespace FlatBuffers
{
    public static class FlatBufferConstants
    {
        public const int FileIdentifierLength = 4;
        public const int SizePrefixLength = 4;
    }

    public interface IFlatbufferObject
    {
        void __init(int _i, ByteBuffer _bb);
        ByteBuffer ByteBuffer { get; }
    }

    public struct Struct
    {
        public int bb_pos;
        public ByteBuffer bb;
    }
}
