using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The shirt texture a dress variation wears.
/// </summary>
[XmlType("Shirt"), ProtoContract]
public class XmlGameShirt
{
	/// <summary>
	/// Links a dress variation, by DressId, to its shirt texture.
	/// </summary>
	[XmlAttribute, ProtoMember(1)] public int DressId;

	[XmlAttribute, ProtoMember(2)] public string TextureId;
}
