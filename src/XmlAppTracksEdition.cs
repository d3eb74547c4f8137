using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The tracks of an edition; without an edition, the tracks of every edition.
/// </summary>
[XmlType("TracksEdition")]
[ProtoContract]
public class XmlAppTracksEdition
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Edition;

    [XmlArray]
    [ProtoMember(2)]
    public XmlAppTrack[] Tracks = new XmlAppTrack[0];
}
