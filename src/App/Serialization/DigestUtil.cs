using System.Security.Cryptography;

namespace App.Serialization
{
	/// <summary>
	/// MD5 digests of byte data.
	/// </summary>
	public class DigestUtil
	{
		/// <summary>
		/// Hashes the first length bytes of data. The digest is always 16 bytes.
		/// </summary>
		public static void ComputeDigestAlt(out byte[] digest, byte[] data, int length)
		{
			using (MD5 md5 = MD5.Create())
			{
				digest = md5.ComputeHash(data, 0, length);
			}
		}
	}
}
