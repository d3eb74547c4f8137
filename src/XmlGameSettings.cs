/*
 * Extends the base settings with string IDs, keys and a restricted-country string, each an XML
 * attribute and a numbered protobuf member.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlDynamicType]
[XmlType("GameSettings")]
public class XmlGameSettings : XmlGameSettingsBase
{
    [ProtoMember(4)]
    [XmlAttribute]
    public String HasOffersAdvertiserId;

    [ProtoMember(5)]
    [XmlAttribute]
    public String HasOffersKey;

    [ProtoMember(6)]
    [XmlAttribute]
    public String InAppBillingId;

    /// <summary>
    /// The fields from here on default to the empty string, while the three fields above default to
    /// null.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public String AdMobId = string.Empty;

    [ProtoMember(2)]
    [XmlAttribute]
    public String FbAppId = string.Empty;

    [ProtoMember(3)]
    [XmlAttribute]
    public String FlurryId = string.Empty;

    [ProtoMember(7)]
    [XmlAttribute]
    public String PushMessageId = string.Empty;

    [ProtoMember(8)]
    [XmlAttribute]
    public String RestrictedCountries = string.Empty;
}
