using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// A DLC bundle that a package offers.
/// </summary>
[ProtoContract, XmlType("DlcBundle")]
public class XmlAppDlcBundleImport
{
	/// <summary>
	/// Only the id is kept for an offered DLC bundle.
	/// </summary>
	[XmlAttribute, ProtoMember(1)]
	public string Id;
}
