/*
 * A string-keyed dictionary that persists as one flat "key:value,key:value" string, encrypted with
 * Nickname as key when Nickname is non-empty. Protobuf carries it through ProtoValue, filled from
 * entries before serializing and parsed back after deserializing. XML stores the same string, the
 * nickname and an optional OnlineSaved flag as attributes. Values are parsed only as string or
 * int.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;
using System.Linq;
using ProtoBuf;

[ProtoContract]
public class XmlDictionary<TValue>:IXmlSerializable
{
    /// <summary>
    /// Parsing splits on both characters alike, so a key or value containing either shifts every
    /// later pair.
    /// </summary>
    private static char[] delimiters = new[] {',', ':'};
    
    [ProtoMember(1)]
    public string ProtoValue;

    [ProtoMember(2)]
    public Bitwise.NullableValue<bool> OnlineSaved;

    [ProtoMember(3)]
    public string Nickname;

    protected Dictionary<string, TValue> entries = new Dictionary<string, TValue>();

    public XmlDictionary(){Nickname = string.Empty;}
    public XmlDictionary(string nickname){this.Nickname = nickname;}

    public Dictionary<string, TValue> Dictionary
    {
        get { return entries; }
    }

    public TValue this[string key]
    {
        get { return entries[key]; }
        set { entries[key] = value; }
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    [OnDeserialized]
    void OnDeserialized() { LoadEntries(ProtoValue); }
    [OnSerialized]
    void OnSerialized() { }
    [OnSerializing]
    void BeforeSerialize() { ProtoValue = this.ToString(); }

    public void ReadXml(XmlReader reader) {
        // Nickname is read first because Decrypt in LoadEntries needs it.
        Nickname = reader.GetAttribute("nickname");
        string nodeValue = reader.GetAttribute("entries");
        LoadEntries(nodeValue);

        nodeValue = reader.GetAttribute("OnlineSaved");
        if (string.IsNullOrEmpty(nodeValue)) OnlineSaved.Clear();
        else OnlineSaved.SetValue(nodeValue != false.ToString());

        reader.Read();
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("entries", ToString());
        writer.WriteAttributeString("nickname", Nickname);
        if (OnlineSaved.HasValue()) writer.WriteAttributeString("OnlineSaved", OnlineSaved.GetValue().ToString());
    }

    public override string ToString()
    {
        return BuildEntryString();
    }

	public static XmlDictionary<TValue> Deserialize(string s, string nickname = null)
	{
		var dictionary = new XmlDictionary<TValue>(nickname);
		// Returns null for a null or empty string or one with an odd element count.
		if (!dictionary.LoadEntries(s)) return null;
		return dictionary;
	}

	protected bool LoadEntries(string s)
	{
		if (string.IsNullOrEmpty(s)) return false;

		s = Decrypt(s);

		bool success = true;

		string[] elements = s.Split(delimiters);
		int attrCount = elements.Length;

		// The split must give key/value pairs; "a:1,b:2" gives 4 elements, while "a:1,b" gives 3
		// and is rejected with entries left unchanged.
		if (attrCount%2 != 0)
		{
            Core.Globals.ReportError(GetType().Name + ": inconsistent attribute count, string = " + s, null);
			success = false;
		    return success;
		}

	    for (int i = 0; i < attrCount;)
		{
			string key = elements[i++];
			string sValue = elements[i++];
			object realValue = GetRealValue(sValue);
            // A repeated key overwrites the earlier value.
            entries[key] = (TValue)realValue;
		}
	    return success;
	}

	protected virtual string BuildEntryString()
	{
		// Pairs containing a delimiter are only traced and are still written, so they will not
		// read back as the same pairs.
		foreach (var key in entries.Keys.Where(HasDelimiter))
			Core.Globals.TraceMessage(string.Format("{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})", GetType().Name, key, entries[key]), null);

		// {a:1, b:2} becomes "a:1,b:2," and the trim below gives "a:1,b:2".
		string collected = entries.Keys.Aggregate(string.Empty, (current, key) => current + string.Format("{0}:{1},", key, entries[key]));

		collected = collected.Trim(',');

		return Encrypt(collected);
	}

    public bool TryGetValue(string key, out TValue value)
    {
        return entries.TryGetValue(key, out value);
    }

    object GetRealValue(string sValue)
	{
		if (typeof(TValue) == typeof(string)) return sValue;
		// int.Parse throws on a non-numeric value.
		if (typeof(TValue) == typeof(int)) return int.Parse(sValue);
        Core.Globals.AssertFail("XmlDictionary supports only string and int values");
		return null;
	}

	string Decrypt(string sValue)
	{
		// With no nickname the string is stored and read as plain text.
		if (string.IsNullOrEmpty(Nickname)) return sValue;

		Singletons.CryptoHash2 crypt = new Singletons.CryptoHash2(Nickname, true);
		return crypt.Decrypt(sValue);
	}

	string Encrypt(string sValue)
	{
		if(string.IsNullOrEmpty(Nickname)) return sValue;

		Singletons.CryptoHash2 crypt = new Singletons.CryptoHash2(Nickname, true);
		return crypt.Crypt(sValue);
	}

	bool HasDelimiter(string key)
	{
		return (key + entries[key]).Any(x => delimiters.Contains(x));
	}
}
