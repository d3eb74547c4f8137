using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// The section naming the bundles whose assets stand in for an asset that the bundle asked for lacks.
/// </summary>
[ProtoContract, XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection
{
	/// <summary>
	/// Holds only bundle ids, and is empty rather than null by default.
	/// </summary>
	[XmlArray, XmlArrayItem("Dependency"), ProtoMember(1)]
	public string[] Dependencies = new string[0];
}
