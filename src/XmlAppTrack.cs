/*
 * Track description that serializes both to XML, as a "Track" element with scalar fields as
 * attributes, and to protobuf through member numbers 1 to 9. Those numbers identify fields in
 * stored data and must not change. Setting has neither XML nor protobuf mapping, so it exists only
 * at runtime.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Track")]
[ProtoContract]
public class XmlAppTrack
{
    #region Fields

    [ProtoMember(1)]
    [XmlArray]
    public XmlAppTrackAirfriction[] Airfrictions;

    [XmlArrayItem("Checkpoint")]
    [ProtoMember(2)]
    [XmlArray]
    public int[] Checkpoints;

    [XmlAttribute]
    [ProtoMember(3)]
    public string Country;

    [ProtoMember(4)]
    [XmlAttribute]
    public int Id;

    [XmlAttribute]
    [ProtoMember(5)]
    public string Name;

    [ProtoMember(6)]
    [XmlAttribute]
    public bool QuadraticRadar;

    [XmlAttribute]
    [ProtoMember(7)]
    public double SplineStartPos;

    [ProtoMember(8)]
    [XmlAttribute]
    public double StartSpeed;

    /// <summary>
    /// Left empty, the loading screen falls back to Name when building the loading image path.
    /// </summary>
    [XmlAttribute]
    [ProtoMember(9)]
    public string UnityTrack = string.Empty;

    [XmlIgnore]
    public XmlTrackSetting Setting = new XmlTrackSetting();

    #endregion
}
