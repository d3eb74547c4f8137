using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Air friction of a track from a distance on (until the next entry).
/// </summary>
[XmlType("Airfriction")]
[ProtoContract]
public class XmlAppTrackAirfriction
{
    [XmlAttribute]
    [ProtoMember(1)]
    public double Position;

    [XmlAttribute]
    [ProtoMember(2)]
    public double Friction = 1.0;
}
