/*
 * Stores strings and protobuf-serialized objects under string keys, always encrypted and then
 * Base64-encoded. The cipher key is the device's unique identifier on Android and a fixed ASCII
 * key on other platforms. On save, Serialize<T> or SaveString produce Base64 text and hand it to
 * the abstract Save(key, data). On load, the abstract Read(key) returns that text, and Load<T> or
 * LoadString reverse the steps. FileStorage persists each key as an ASCII text file under the
 * application data path.
 */
using Core;
using ProtoBuf;
using System;
using System.IO;
using System.Text;
using UnityEngine;
namespace App.Serialization
{
	public abstract class SecureStorage
	{
		private Cipher cipher = new Cipher(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));
		public abstract void Serialize(string key);
		public abstract string Read(string key);
		public abstract void Save(string key, string data);
		/// <summary>
		/// Platform decides the cipher key, so data encrypted on an Android device can only be read
		/// back on that same device, while other platforms share one key.
		/// </summary>
		protected SecureStorage()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				this.cipher = new Cipher(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));
				return;
			}
			this.cipher = new Cipher(Encoding.ASCII.GetBytes("REPLACE_WITH_STORAGE_KEY"));
		}
		/// <summary>
		/// Base64 decode, decrypt and protobuf parse run inside one try, so any failure is reported
		/// and becomes null; a null from Load&lt;T&gt; can therefore mean either no data or
		/// unreadable data.
		/// </summary>
		public T Deserialize<T>(string data) where T : class
		{
			T result;
			try
			{
				byte[] array = Convert.FromBase64String(data);
				this.cipher.DecryptBytes(array, 0);
				MemoryStream source = new MemoryStream(array);
				result = Serializer.Deserialize<T>(source);
			}
			catch (Exception ex)
			{
				Globals.ReportException("SecureStorage.Deserialize<" + typeof(T).Name + ">: deserialization failed:", ex, null);
				if (ex.InnerException != null)
				{
					Globals.ReportError("InnerException:\n" + ex.InnerException.Message, null);
				}
				result = null;
			}
			return result;
		}
		public T Load<T>(string key) where T : class
		{
			string text = this.Read(key);
			T result;
			if (text == null)
			{
				result = null;
			}
			else
			{
				result = this.Deserialize<T>(text);
			}
			return result;
		}
		/// <summary>
		/// A null or empty stored text yields null. Only FormatException, raised by bad Base64, is
		/// caught here; other exceptions from Read or decryption reach the caller.
		/// </summary>
		public string LoadString(string key)
		{
			string result;
			try
			{
				string text = this.Read(key);
				if (string.IsNullOrEmpty(text))
				{
					result = null;
				}
				else
				{
					byte[] array = Convert.FromBase64String(text);
					this.cipher.DecryptBytes(array, 0);
					result = Encoding.UTF8.GetString(array);
				}
			}
			catch (FormatException ex)
			{
				Globals.ReportException("LoadString failed", ex, null);
				result = null;
			}
			return result;
		}
		public void Save<T>(string key, T value)
		{
			string data = this.Serialize<T>(value);
			this.Save(key, data);
		}
		/// <summary>
		/// Mirror of LoadString: UTF-8 bytes, then encrypt, then Base64, so a value saved here must
		/// be read with LoadString rather than Load&lt;T&gt;.
		/// </summary>
		public void SaveString(string key, string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			byte[] array = this.cipher.EncryptBytes(bytes, 0);
			string data = Convert.ToBase64String(array);
			this.Save(key, data);
		}
		public string Serialize<T>(T value)
		{
			string result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				Serializer.Serialize<T>(memoryStream, value);
				byte[] array = memoryStream.ToArray();
				byte[] encrypted = this.cipher.EncryptBytes(array, 0);
				result = Convert.ToBase64String(encrypted);
			}
			return result;
		}
	}
	public class FileStorage : SecureStorage
	{
		/// <summary>
		/// Writes an empty byte array to the key's file.
		/// </summary>
		public override void Serialize(string key)
		{
			Globals.WriteFile2(this.Deserialize(key), new ASCIIEncoding().GetBytes(string.Empty));
		}
		public override string Read(string key)
		{
			FileInfo info = new FileInfo(this.Deserialize(key));
			byte[] array = Globals.ReadAllBytes(info);
			if (array != null)
			{
				// ASCII is enough because Save only ever writes Base64 text.
				return new ASCIIEncoding().GetString(array);
			}
			return null;
		}
		public override void Save(string key, string data)
		{
			byte[] bytes = new ASCIIEncoding().GetBytes(data);
			Globals.WriteFile2(this.Deserialize(key), bytes);
		}
		/// <summary>
		/// Turns a key into a file path, e.g. key "profile" becomes the data path plus "/profile";
		/// the key is used as is, so a key containing slashes points into subfolders.
		/// </summary>
		public string Deserialize(string key)
		{
			string text = Globals.GetDataPath();
			return text + "/" + key;
		}
	}
	public class NullStorage
	{
	}
}
