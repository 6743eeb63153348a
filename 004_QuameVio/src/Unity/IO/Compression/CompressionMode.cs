/*
 * Selects the stream direction; Decompress is 0 and the default.
 */
namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress,
		Compress
	}
}
