namespace Singletons {

	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// Keyed text cipher: the text's bytes are combined with a key stream made from the MD5 hash of the key
	/// (a hash of the previous block for each further block); the result is Base64 or hex text.
	/// </summary>
	public class CryptoHash2 {

		private byte[] keyHash;
		private bool base64;

		/// <summary>
		/// The MD5 of the UTF-8 key is the first 16 bytes of the key stream.
		/// </summary>
		public CryptoHash2(string key, bool base64) {
			using (MD5 md5 = MD5.Create()) {
				this.keyHash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
			this.base64 = base64;
		}

		public string Crypt(string text) {
			byte[] bytes = this.Apply(Encoding.UTF8.GetBytes(text));
			return this.base64 ? Convert.ToBase64String(bytes) : BitConverter.ToString(bytes).Replace("-", string.Empty);
		}

		public string Decrypt(string text) {
			byte[] bytes = this.base64 ? Convert.FromBase64String(text) : Core.Globals.HexToBytes(text);
			return Encoding.UTF8.GetString(this.Apply(bytes));
		}

		/// <summary>
		/// XOR with the same stream undoes itself, so Crypt and Decrypt share this; the array
		/// passed in is changed in place.
		/// </summary>
		private byte[] Apply(byte[] bytes) {
			byte[] block = this.keyHash;
			using (MD5 md5 = MD5.Create()) {
				for (int i = 0; i < bytes.Length; i++) {
					// Every 16 bytes the stream moves to the MD5 of the previous block, e.g. byte
					// 16 uses MD5(keyHash).
					if (i > 0 && i % block.Length == 0) block = md5.ComputeHash(block);
					bytes[i] ^= block[i % block.Length];
				}
			}
			return bytes;
		}
	}
}
