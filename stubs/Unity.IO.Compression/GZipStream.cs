// Stands in for Unity.IO.Compression (GZipStream handed on to System.IO.Compression; DeflateInput and OutputBuffer for the repo's CopyEncoder).
using System;
using System.IO;

namespace Unity.IO.Compression
{
	public class GZipStream : System.IO.Compression.GZipStream
	{
		// Both CompressionMode enums number Decompress 0 and Compress 1.
		public GZipStream(Stream stream, CompressionMode mode) : base(stream, (System.IO.Compression.CompressionMode)mode) { }
	}

	internal class DeflateInput
	{
		public byte[] Buffer;
		public int StartIndex;
		public int Count;

		public void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}

	// Writes bits least significant first, as DEFLATE stores them, into a caller's byte array.
	internal class OutputBuffer
	{
		private readonly byte[] m_buffer;
		private int m_pos;
		private uint m_bitBuf;
		private int m_bitCount;

		public OutputBuffer(byte[] buffer) { m_buffer = buffer; }

		public int FreeBytes { get { return m_buffer.Length - m_pos; } }
		public int BitsInBuffer { get { return (m_bitCount + 7) / 8; } }

		public void WriteBits(int n, uint bits)
		{
			m_bitBuf |= bits << m_bitCount;
			m_bitCount += n;
			while (m_bitCount >= 8)
			{
				m_buffer[m_pos++] = (byte)m_bitBuf;
				m_bitBuf >>= 8;
				m_bitCount -= 8;
			}
		}

		public void FlushBits()
		{
			if (m_bitCount > 0)
				m_buffer[m_pos++] = (byte)m_bitBuf;
			m_bitBuf = 0;
			m_bitCount = 0;
		}

		public void WriteUInt16(ushort value)
		{
			m_buffer[m_pos++] = (byte)value;
			m_buffer[m_pos++] = (byte)(value >> 8);
		}

		public void WriteBytes(byte[] bytes, int start, int count)
		{
			Array.Copy(bytes, start, m_buffer, m_pos, count);
			m_pos += count;
		}
	}
}
