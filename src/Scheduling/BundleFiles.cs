/*
 * Static helpers that read a file's bytes and encrypt or decrypt byte arrays, all through one
 * shared Cipher at offset 0. LoadFileStream returns the raw file bytes in a MemoryStream without
 * passing them through Decrypt.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Core;

namespace Scheduling
{
	public class BundleFiles
	{
		public BundleFiles()
		{
		}

		// [ enyrption encoding ]

		static Cipher _encrypter = new Cipher(new byte[24]); // key placeholder

		public static Stream LoadFileStream(string fileName)
		{
			var fi = new FileInfo(fileName);
			var bytes = ReadFileBytes(fi);

			return new MemoryStream(bytes);
		}

		public static byte[] Decrypt(byte[] bytes)
		{
			var encrypter = _encrypter;
			var decryptedBytes = encrypter.DecryptBytes(bytes, 0);
			return decryptedBytes;
		}

		public static byte[] ReadFileBytes(FileInfo fi)
		{
			var encryptedBytes = Globals.ReadAllBytes(fi);
			return encryptedBytes;
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled in only where
		/// UNITY_EDITOR is defined.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		public static void SerializeDocument(XmlDocument xmlDoc, string path)
		{
			var sb = new StringBuilder();
			var sw = new StringWriter(sb);
		
			xmlDoc.Save(sw);
			sw.Close();
			
			var plainText = sb.ToString();
			var encoding = new System.Text.UTF8Encoding();
			var plainBytes = encoding.GetBytes(plainText);
		}

		/// <summary>
		/// Also editor-only. It encrypts the given bytes with the shared cipher and writes the
		/// result to the file's full path.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		public static void WriteEncryptedFile(byte[] encryptedBytes, FileInfo fi)
		{
			var bytes = _encrypter.EncryptBytes(encryptedBytes, 0);
			Globals.WriteFile2(fi.FullName, bytes);
		}

		public static byte[] Encrypt(byte[] plainBytes)
		{
			return _encrypter.EncryptBytes(plainBytes, 0);
		}
	}
}
