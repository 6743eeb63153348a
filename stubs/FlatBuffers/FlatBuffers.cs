// Stands in for the FlatBuffers runtime under the `FlatBuffers` namespace the code writes: thin types handing on to the Google.FlatBuffers package.
namespace FlatBuffers
{
    public class ByteBuffer : Google.FlatBuffers.ByteBuffer
    {
        public ByteBuffer(byte[] buffer) : base(buffer) { }
    }

    public class FlatBufferBuilder : Google.FlatBuffers.FlatBufferBuilder
    {
        public FlatBufferBuilder(int initialSize) : base(initialSize) { }
    }

    public struct Offset<T> where T : struct
    {
        public int Value;
        public Offset(int value) { Value = value; }
    }
}
