using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// Represents an asset bundle.
/// </summary>
[ProtoContract, ProtoIdForParent(IdForParent=1000), XmlType("AssetBundle")]
public class XmlAppAssetBundle : XmlAppBundle
{
	/// <summary>
	/// Directories to include in this bundle.
	/// </summary>
	[ProtoMember(1), XmlArray("Files"), XmlArrayItem("Directory")]
	public XmlAppAssetBundleDirectory[] Directories;
}
