using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// An ad setting that an edition overrides.
/// </summary>
[XmlType("AdOverride"), ProtoContract]
public class XmlAppAdOverride
{
}
