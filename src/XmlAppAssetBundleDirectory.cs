using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// A directory below Assets/ whose files go into an asset bundle.
/// </summary>
[ProtoContract, XmlType("Directory")]
public class XmlAppAssetBundleDirectory
{
	/// <summary>
	/// Serialized as the element text, with NoSubdirectories as an attribute on the same Directory
	/// element.
	/// </summary>
	[XmlText, ProtoMember(1)]
	public string Directory;

	[XmlAttribute, ProtoMember(2)]
	public bool NoSubdirectories;
}
