using System;
using System.Security.Cryptography;
using System.Text;

namespace QuameVio {

	/// <summary>
	/// The encoding of the save data and the CDN files: AES-256 (CBC, PKCS7) under the project's key,
	/// a fresh IV written before the cipher text. Strings travel as Base64 of their UTF-8 bytes.
	/// </summary>
	public static class Encryption {

		private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("QuameVio.Encryption/1"));

		public static byte[] Encrypt(byte[] data) {
			using (Aes aes = Aes.Create()) {
				aes.Key = s_key;
				aes.GenerateIV();
				byte[] body = aes.EncryptCbc(data, aes.IV);
				byte[] result = new byte[aes.IV.Length + body.Length];
				aes.IV.CopyTo(result, 0);
				body.CopyTo(result, aes.IV.Length);
				return result;
			}
		}

		public static byte[] Decrypt(byte[] data) {
			using (Aes aes = Aes.Create()) {
				aes.Key = s_key;
				int ivLength = aes.BlockSize / 8;
				return aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), new ReadOnlySpan<byte>(data, 0, ivLength));
			}
		}

		public static string Encrypt(string text) {
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text)));
		}

		/// <summary>
		/// Text that is not cipher text of this encoding (a placeholder, a damaged file) gives null.
		/// </summary>
		public static string Decrypt(string text) {
			try {
				return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(text)));
			} catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException) {
				LogIt.Error("Encryption", "Unable to decrypt: " + ex.Message);
				return null;
			}
		}
	}
}
