using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The section listing the tracks, per edition (Tracks.xml).
/// </summary>
[XmlType("AppSectionTracks")]
[ProtoContract]
public class XmlAppSectionTracks : XmlSection
{
    [XmlArray]
    [ProtoMember(1)]
    public XmlAppTracksEdition[] EditionTracks = new XmlAppTracksEdition[0];
}
