using System;
using System.Text;

namespace BubbleCore {

	/// <summary>
	/// A light reversible encoding for short strings: UTF-8 bytes XOR-ed with a running key stream,
	/// then Base64. Text that is not of this encoding gives null.
	/// </summary>
	public static class StringEncryption {

		private static readonly byte[] s_key = Encoding.UTF8.GetBytes("QuameVio.StringEncryption/1");

		public static string Encrypt(string text) {
			return Convert.ToBase64String(Mask(Encoding.UTF8.GetBytes(text)));
		}

		public static string Decrypt(string text) {
			try {
				return Encoding.UTF8.GetString(Mask(Convert.FromBase64String(text)));
			} catch (FormatException ex) {
				LogIt.Error("StringEncryption", "Unable to decrypt: " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Its own inverse: each byte is XOR-ed with the key byte and its position.
		/// </summary>
		private static byte[] Mask(byte[] data) {
			for (int i = 0; i < data.Length; i++) {
				data[i] ^= (byte)(s_key[i % s_key.Length] + i);
			}
			return data;
		}
	}
}
