using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Kinds of server a package knows (selected by XmlLocalSettingsApp.GsServer).
/// </summary>
public enum ServerType
{
    /// <summary>
    /// XML stores these names and protobuf stores their numbers, so renaming or reordering breaks
    /// stored data.
    /// </summary>
    LIVE,
    TEST,
    DEV
}

/// <summary>
/// A server of a package: its kind and its URLs, separated by spaces.
/// </summary>
[XmlType("Server")]
[ProtoContract]
public class XmlAppServer
{
    [XmlAttribute]
    [ProtoMember(1)]
    public ServerType Type;

    [XmlAttribute]
    [ProtoMember(2)]
    public string UrlList;
}
