/*
 * Plain data read from XML or protobuf. Each field is an XML attribute under its own name and also
 * a protobuf member, whose number is its wire tag, so changing a number breaks data already
 * stored. A count whose attribute is absent stays 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// How many variations of each avatar feature an edition gives away, and the shirts its dresses wear.
/// </summary>
[XmlType("FreeAvatarItems"), ProtoContract]
public class XmlGameFreeAvatarItems
{
	[XmlAttribute, ProtoMember(1)] public int DressCount;

	[XmlAttribute, ProtoMember(2)] public int HelmetCount;

	[XmlAttribute, ProtoMember(3)] public int BootsCount;

	[XmlAttribute, ProtoMember(4)] public int GlovesCount;

	[XmlAttribute, ProtoMember(5)] public int SkisCount;

	[XmlAttribute, ProtoMember(6)] public int BindingsCount;

	[XmlAttribute, ProtoMember(7)] public int GenderCount;

	[XmlAttribute, ProtoMember(8)] public int SkinToneCount;

	[XmlAttribute, ProtoMember(9)] public int SkiSticksBindingsCount;

	[XmlAttribute, ProtoMember(10)] public int GogglesCount;

	[XmlAttribute, ProtoMember(11)] public string DefaultShirtTextureId;

	/// <summary>
	/// Starts as an empty list, so a document without this array gives an empty list rather than
	/// null.
	/// </summary>
	[XmlArray, XmlArrayItem("Shirt"), ProtoMember(12)]
	public List<XmlGameShirt> Shirts = new List<XmlGameShirt>();
}
