/*
 * Values match the two-bit DEFLATE block type field: stored, fixed Huffman codes, dynamic Huffman
 * codes.
 */
namespace Unity.IO.Compression
{
	internal enum BlockType
	{
		Uncompressed = 0,
		Static = 1,
		Dynamic = 2
	}
}
