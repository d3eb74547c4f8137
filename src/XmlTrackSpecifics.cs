using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The track settings of an edition.
/// </summary>
[XmlType("TrackSpecifics")]
[ProtoContract]
public class XmlTrackSpecifics
{
    [XmlArray]
    [ProtoMember(1)]
    public List<XmlTrackSetting> TrackSettings = new List<XmlTrackSetting>();
}
