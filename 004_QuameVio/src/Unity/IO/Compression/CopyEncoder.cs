/*
 * Writes deflate stored blocks: a header, then LEN and NLEN, then raw input bytes copied to the
 * output. With null input it still emits an empty block.
 */
using System;

namespace Unity.IO.Compression
{
	internal class CopyEncoder
	{
		public CopyEncoder()
		{
		}

		public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
		{
			int inAvail = 0;
			if (input != null)
			{
				inAvail = Math.Min(input.Count, output.FreeBytes - 5 - output.BitsInBuffer);
				// Caps the length, e.g. 90000 available gives 65531.
				inAvail = ((inAvail > 65531) ? 65531 : inAvail);
			}

			if (isFinal)
			{
				output.WriteBits(3, 1);
			}
			else
			{
				output.WriteBits(3, 0);
			}

			// Stored-block lengths must start on a byte boundary.
			output.FlushBits();
			WriteLenNLen((ushort)inAvail, output);

			if (input != null && inAvail > 0)
			{
				output.WriteBytes(input.Buffer, input.StartIndex, inAvail);
				input.ConsumeBytes(inAvail);
			}
		}

		private void WriteLenNLen(ushort len, OutputBuffer output)
		{
			output.WriteUInt16(len);
			// NLEN is the complement, e.g. len 5 gives 0xFFFA.
			ushort notLen = (ushort)~len;
			output.WriteUInt16(notLen);
		}

		private const int PaddingSize = 5;
		private const int MaxUncompressedBlockSize = 65536;
	}
}
