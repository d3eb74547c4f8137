/*
 * Pairs a location id with a flag string for XML and protobuf.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Location"), ProtoContract]
public class XmlAppLocation
{
	[XmlAttribute, ProtoMember(1)]
	public string Flag;

	[XmlAttribute, ProtoMember(2)]
	public int Id;
}
