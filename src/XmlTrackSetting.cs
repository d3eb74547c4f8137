using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// What an edition sets for one of its tracks (see XmlTrackSpecifics).
/// </summary>
[XmlType("TrackSetting")]
[ProtoContract]
public class XmlTrackSetting
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Name = string.Empty;
}
