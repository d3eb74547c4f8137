using System;
using System.Xml.Serialization;
using ProtoBuf;
using Object = UnityEngine.Object;
[ProtoContract]
public class XmlGameSettingsBase
{
    [ProtoMember(1)]
    [XmlArray]
    [XmlArrayItem("Edition")]
    public String[] Editions;

    [ProtoMember(2)]
    [XmlAttribute]
    public String PackageId;

    [ProtoMember(3)]
    [XmlAttribute]
    public string GameId;

    /// <summary>
    /// Returns the Id of the default edition, 
    /// or null if none is defined or if several editions are defined.
    /// </summary>
    public String GetDefaultEdition()
    {
        // Only a single-entry list yields a default; two editions return null, not the first.
        if (Editions == null || Editions.Length != 1)
        {
            return null;
        }
        return Editions[0];
    }
}
