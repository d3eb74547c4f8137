using System.Text;

namespace App.Serialization
{
	/// <summary>
	/// Writes a digest as lower-case hex text.
	/// </summary>
	public class Digester
	{
		/// <summary>
		/// Two hex digits per byte, so a 16-byte digest becomes 32 characters.
		/// </summary>
		public static string A(byte[] digest)
		{
			StringBuilder text = new StringBuilder(digest.Length * 2);
			foreach (byte b in digest)
			{
				text.Append(b.ToString("x2"));
			}
			return text.ToString();
		}
	}
}
