using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The settings of the mini modes (AppConfig section GameMiniModes): the time attack's bonus times per track,
/// one per checkpoint after the start time, and how much less each further lap gives.
/// </summary>
[XmlType("GameMiniModes")]
[ProtoContract]
public class XmlGameMiniModes : XmlSection
{
    [XmlAttribute]
    [ProtoMember(1)]
    public double TimeAttackPenaltyFactor;

    /// <summary>
    /// The arrays start empty, so a section without entries needs no null checks.
    /// </summary>
    [XmlArray]
    [ProtoMember(2)]
    public TimeAttackInfo[] TimeAttack = new TimeAttackInfo[0];

    /// <summary>
    /// The XML uses the names TimeAttackTrack and TimeAttackItem, not the class names.
    /// </summary>
    [XmlType("TimeAttackTrack")]
    [ProtoContract]
    public class TimeAttackInfo
    {
        [XmlAttribute]
        [ProtoMember(1)]
        public string TrackName;

        [XmlArray]
        [ProtoMember(2)]
        public TimeAttackItem[] TimeAttackItems = new TimeAttackItem[0];
    }

    [XmlType("TimeAttackItem")]
    [ProtoContract]
    public class TimeAttackItem
    {
        [XmlAttribute]
        [ProtoMember(1)]
        public float BonusTime;
    }
}
