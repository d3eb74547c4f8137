/*
 * Config section listing IgaItem entries, each an id plus a location id, serializable as XML or
 * protobuf; GetIgaItem returns the first entry matching both, or null when the array is null or
 * nothing matches.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

[XmlType("XmlAppSectionIgaAds")]
[ProtoBuf.ProtoContract(Name = "z")]
public class XmlAppSectionIgaAds : XmlSection
{
	[XmlArray]
	[ProtoBuf.ProtoMember(1)]
	public XmlIgaItem[] IgaItems;

	public XmlIgaItem GetIgaItem(string id, int locationId)
	{
		if (IgaItems != null)
		{
			return IgaItems.FirstOrDefault(a => a.Id.Equals(id) && a.LocationId == locationId);
		}
		return null;
	}
}

[ProtoBuf.ProtoContract]
[XmlType("IgaItem")]
public class XmlIgaItem
{
	[XmlAttribute]
	[ProtoBuf.ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoBuf.ProtoMember(2)]
	public int LocationId;
}
