using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// A bundle that a package uses, with the bundle level from which it is built and how it is deployed.
/// </summary>
[ProtoContract, XmlType("Bundle")]
public class XmlAppBundleImport
{
	public enum DeployType
	{
		Precached,
		OnDemand
	}

	[XmlAttribute, ProtoMember(1)]
	public string Id;

	[XmlAttribute, ProtoMember(2)]
	public int BundleLevel;

	[XmlAttribute, ProtoMember(3)]
	public DeployType Deploy;

	/// <summary>
	/// The build target is ignored, so every platform gets the same Deploy value.
	/// </summary>
	public DeployType GetDeployType(MagicBuildTarget buildTarget)
	{
		return this.Deploy;
	}
}
