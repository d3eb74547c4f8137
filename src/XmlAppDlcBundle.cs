using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// Represents a DLC bundle.
/// </summary>
[ProtoContract, ProtoIdForParent(IdForParent = 1001), XmlType("DlcBundle")]
public class XmlAppDlcBundle : XmlAppBundle
{

}
