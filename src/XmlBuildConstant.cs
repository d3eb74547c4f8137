using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A named constant that the build of a package defines.
/// </summary>
[XmlType("BuildConstant")]
[ProtoContract]
public class XmlBuildConstant
{
    /// <summary>
    /// The value is kept as plain text; nothing here checks its form.
    /// </summary>
    [XmlAttribute]
    [ProtoMember(1)]
    public string Name;

    [XmlAttribute]
    [ProtoMember(2)]
    public string Value;
}
