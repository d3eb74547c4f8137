/*
 * Holds string attribute sets and string tables in protobuf-serializable form, plus helpers for
 * file logging and checksums. A StringTableData keeps a list of StringTableBlocks, and each block
 * pairs a StringAttributes set with key/value strings. MergeBlocks folds incoming blocks into
 * existing ones whose attribute sets match by SameAttributes, and IsCompatible tests an attribute
 * set against a filter dictionary. FileLogger writes through one static writer that Open sets and
 * Close releases, so its logging calls do nothing until Open has run. Crc32 builds its lookup
 * table once per instance and reuses it for every hash.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.IO;
using System.Linq;
using ProtoBuf;
using Core;

namespace App.Serialization { 
[ProtoContract] public class StringAttributes  
   {
	 [ProtoContract] public class StringAttribute  
   {
  [ProtoMember(1)] public string Name;
  [ProtoMember(2)] public string Value;
       public StringAttribute() { }
		}
	[ProtoMember(1)] public List<StringAttribute> attributes = new List<StringAttribute>();
       public StringAttributes() { }
	public void Add(string name, string value)
		{
			List<StringAttribute> list = this.attributes;
			StringAttribute attribute = new StringAttribute();
			attribute.Name = name;
			attribute.Value = value;
			list.Add(attribute);
		}
	/// <summary>
	/// Stops with false at the first attribute whose name is in the filter but whose filter value
	/// differs. Names absent from the filter are ignored, and an attribute valued "*" accepts any
	/// filter value, so an empty list or empty filter yields true. Example: {lang=en, platform=*}
	/// against filter {lang=en, platform=ios} is compatible, but against {lang=de} it is not.
	/// </summary>
	public bool IsCompatible(Dictionary<string, string> filter)
		{
			foreach (StringAttribute current in this.attributes)
			{
				string b;
				if (!filter.TryGetValue(current.Name, out b))
				{
				}
				else
				{
					if (current.Value.Equals("*"))
					{
						continue;
					}
					// An empty or null filter value is reported and counts as a mismatch, unless
					// the attribute is "*", which was checked just above.
					if (string.IsNullOrEmpty(b))
					{
						Globals.ReportError("StringAttributes.IsCompatible: filterValue is empty for " + current.Name);
						return false;
					}
					if (!b.Equals(current.Value))
					{
						return false;
					}
				}
			}
			return true;
		}
	/// <summary>
	/// Requires equal counts and ignores order. For every attribute of other it runs one lookup for
	/// a name match and a separate lookup for a value match in this list. Comparison is ordinal and
	/// case-sensitive.
	/// </summary>
	public bool SameAttributes(StringAttributes other)
		{
			if (other.attributes.Count != this.attributes.Count)
			{
				return false;
			}
			AttributeMatcher matcher = new AttributeMatcher();
			foreach (StringAttribute current in other.attributes)
			{
				matcher.target = current;
				if (this.attributes.Find(new Predicate<StringAttribute>(matcher.MatchName)) == null)
				{
					return false;
				}
				if (this.attributes.Find(new Predicate<StringAttribute>(matcher.MatchValue)) == null)
				{
					return false;
				}
			}
			return true;
		}
	/// <summary>
	/// Carries the attribute being looked up so its methods can serve as Predicate delegates for
	/// List.Find; target is overwritten on each loop pass.
	/// </summary>
	private sealed class AttributeMatcher
		{
			internal StringAttributes.StringAttribute target;
			internal bool MatchName(StringAttributes.StringAttribute attribute)
			{
				return attribute.Name.Equals(this.target.Name);
			}
			internal bool MatchValue(StringAttributes.StringAttribute attribute)
			{
				return attribute.Value.Equals(this.target.Value);
			}
		}
	}
}

namespace Core { 
[ProtoContract] 
public class StringTableBlock
   	{
	[ProtoMember(1)] public App.Serialization.StringAttributes Attributes = new App.Serialization.StringAttributes();
	[ProtoMember(2)] public Dictionary<string, string> Values = new Dictionary<string, string>();
		}
}

namespace App.Serialization { 
[ProtoContract] public class StringTableData  
   {
	[ProtoMember(1)] 

      public List<Core.StringTableBlock> Blocks = new List<Core.StringTableBlock>();
       public StringTableData() { }
	/// <summary>
	/// Each new block is merged into the first existing block with the same attributes. Its keys
	/// are added or overwrite existing values, and keys found only in the existing block stay. A
	/// block with no match is reported and dropped; no new block is appended.
	/// </summary>
	public void MergeBlocks(List<Core.StringTableBlock> newBlocks)
		{
			foreach (Core.StringTableBlock current in newBlocks)
			{
				bool flag = false;
				foreach (Core.StringTableBlock current2 in this.Blocks)
				{
					if (current2.Attributes.SameAttributes(current.Attributes))
					{
						foreach (string current3 in current.Values.Keys)
						{
							current2.Values[current3] = current.Values[current3];
						}
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					Globals.ReportError("StringTableData: can't merge new block to existing, because attributes where not found");
				}
			}
		}
	}
}

namespace App.Serialization { 
/// <summary>
/// All state is static, so one log file is shared process-wide. The logging methods flush after
/// every line, so each line reaches the file before the call returns, and they do nothing when no
/// file is open.
/// </summary>
public class FileLogger
   {
  private static TextWriter writer;
  public FileLogger() { }
  /// <summary>
  /// When true, each line is prefixed with the seconds elapsed since the previous timestamped line
  /// (or since Open), not the clock time, and Close also writes a finish line.
  /// </summary>
  public static bool Timestamps = false;
 private static DateTime lastTime = new DateTime();
	/// <summary>
	/// Escapes with a '|' prefix: it prefixes the quote and the brackets and maps CR, LF and the
	/// Unicode line separators to letter codes; null stays null. The pipe is doubled first so that
	/// pipes added later are not escaped again. Example: "a'b\n" becomes "a|'b|n".
	/// </summary>
	public static string Escape(string str)
		{
			if (str == null)
			{
				return null;
			}
			string str2 = str;
			str2 = str2.Replace("|", "||");
			str2 = str2.Replace("'", "|'");
			str2 = str2.Replace("\r", "|r");
			str2 = str2.Replace("\n", "|n");
			str2 = str2.Replace("[", "|[");
			str2 = str2.Replace("]", "|]");
			str2 = str2.Replace("\u0085", "|x");
			str2 = str2.Replace("\u2028", "|l");
			str2 = str2.Replace("\u2029", "|p");
			return str2;
		}
	public static void Close()
		{
			if (FileLogger.writer != null)
			{
				if (FileLogger.Timestamps)
				{
					FileLogger.writer.WriteLine("finished at: " + DateTime.Now);
				}
				FileLogger.writer.Close();
				FileLogger.writer = null;
			}
		}
        public static void LogError(string str)
		{
			if (FileLogger.writer != null)
			{
				if (FileLogger.Timestamps)
				{
					string text = (DateTime.Now - FileLogger.lastTime).TotalSeconds.ToString();
						FileLogger.lastTime = DateTime.Now;
					FileLogger.writer.WriteLine(text + ": (Error)" + str);
				}
				else
				{
					FileLogger.writer.WriteLine("(Error)" + str);
				}
				FileLogger.writer.Flush();
			}
		}
	public static void Log(string str)
		{
			if (FileLogger.writer != null)
			{
				if (FileLogger.Timestamps)
				{
					string text = (DateTime.Now - FileLogger.lastTime).TotalSeconds.ToString();
						FileLogger.lastTime = DateTime.Now;
					FileLogger.writer.WriteLine(text + ": " + str);
				}
				else
				{
					FileLogger.writer.WriteLine(str);
				}
				FileLogger.writer.Flush();
			}
		}
    public static void LogWarning(string str)
		{
			if (FileLogger.writer != null)
			{
				if (FileLogger.Timestamps)
				{
					string text = (DateTime.Now - FileLogger.lastTime).TotalSeconds.ToString();
						FileLogger.lastTime = DateTime.Now;
					FileLogger.writer.WriteLine(text + ": (Warning)" + str);
				}
				else
				{
					FileLogger.writer.WriteLine("(Warning)" + str);
				}
				FileLogger.writer.Flush();
			}
		}
	/// <summary>
	/// Creates or truncates the file unless append is set. Both paths write a start line and reset
	/// the elapsed-time reference.
	/// </summary>
	public static void Open(string path, bool append = false)
		{
            Core.Globals.TraceMessage("setting logfile path " + path);
			FileLogger.lastTime = DateTime.Now;
			if (!append)
			{
				FileLogger.writer = new StreamWriter(path);
				FileLogger.writer.WriteLine("started at: " + DateTime.Now);
				return;
			}
			// FileShare.Read lets other readers open the log while it is being appended to.
			FileStream fileStream = File.Open(path, FileMode.Append, FileAccess.Write, FileShare.Read);
			FileLogger.writer = new StreamWriter(fileStream);
			FileLogger.writer.WriteLine("started at: " + DateTime.Now);
		}
}
}

namespace App.Serialization { 
/// <summary>
/// Holds a 64-byte block buffer, a two-word count and a four-word state; the default constructor
/// seeds the state and zeroes the count.
/// </summary>
public class Md5Context
   {
  public byte[] buffer;
 public uint[] count;
 public uint[] state;
       public Md5Context() { this.buffer = new byte[64];this.count = new uint[2];this.state = new uint[4];this.state[0] = 1732584193u;this.state[1] = 4023233417u;this.state[2] = 2562383102u;this.state[3] = 271733878u;this.count[0] = (this.count[1] = 0u); }
 
/// <summary>
/// Builds fresh arrays through this() and copies other's contents element by element, so later
/// changes to either context do not affect the other.
/// </summary>
public Md5Context(Md5Context other): this()
		{
			int i = 0;
			while (i < this.buffer.Length)
			{
				this.buffer[i] = other.buffer[i];
				i++;
			}
			i = 0;
			while (i < this.state.Length)
			{
				this.state[i] = other.state[i];
				i++;
			}
			i = 0;
			while (i < this.count.Length)
			{
				this.count[i] = other.count[i];
				i++;
			}
		}
	}
}

namespace App.Serialization { 
public class Crc32
   {
  private uint[] table = new uint[256];
/// <summary>
/// Fills the 256-entry table. For each byte value it makes eight right shifts and XORs in the
/// constant whenever the shifted-out bit is 1.
/// </summary>
public Crc32() { for (int i = 0; i < 256; i++)
			{
				uint num = (uint)i;
				for (int j = 0; j < 8; j++)
				{
					if ((num & 1u) != 0u)
					{
						num = 3988292384u ^ num >> 1;
					}
					else
					{
						num >>= 1;
					}
				}
				this.table[i] = num;
			}
		 }
       
		/// <summary>
		/// Starts from all ones, folds every byte through UpdateCrc and inverts the result, so an
		/// empty array gives 0.
		/// </summary>
		public uint ComputeHash(byte[] data)
		{
			uint num = data.Aggregate(uint.MaxValue, new Func<uint, byte, uint>(this.UpdateCrc));
			return num ^ uint.MaxValue;
		}
	/// <summary>
	/// Same computation over only the first length bytes. A length beyond the array is clamped, and
	/// a zero or negative length returns 0.
	/// </summary>
	public uint ComputeHash(byte[] data, int length)
		{
			uint num = uint.MaxValue;
			if (length > data.Length)
			{
				length = data.Length;
			}
			for (int i = 0; i < length; i++)
			{
				num = (this.table[(int)((num ^ (uint)data[i]) & 255u)] ^ num >> 8);
			}
			return num ^ uint.MaxValue;
		}
	private uint UpdateCrc(uint crc, byte value)
		{
			return this.table[(int)((crc ^ (uint)value) & 255u)] ^ crc >> 8;
		}
    }
}
