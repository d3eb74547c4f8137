using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Base class for all types of bundles.
/// </summary>
[ProtoContract(), ProtoInclude(4, typeof(XmlAppSceneBundle)), ProtoInclude(5, typeof(XmlAppAssetBundle))]
public abstract class XmlAppBundle
{
	/// <summary>
	/// Unique ID for this bundle.
	/// </summary>
	[XmlAttribute, ProtoMember(2)]
	public string Id;

	/// <summary>
	/// ID of the other bundle on which this bundle depends. <code>null</code> if this bundle doesn't depend on any other bundle.
	/// </summary>
	[XmlAttribute("Dependency"), ProtoMember(1)]
	public string Dependency;

	/// <summary>
	/// When building, this property will contain a list of all bundles which are dependent upon this bundle.
	/// </summary>
	[XmlIgnore]
	public List<XmlAppBundle> Dependents;

	/// <summary>
	/// Array of all supported platforms. Leave <code>null</code> if the bundle should be included in all builds.
	/// </summary>
	[XmlArray, XmlArrayItem("Platform"), ProtoMember(3)]
	public MagicBuildTarget[] Platforms;

	/// <summary>
	/// Returns true if the specified platform is a supported platform. This method will always return true
	/// if the <see cref="Platforms"/> property is <code>null</code>.
	/// </summary>
	public bool IsPlatformSupported(MagicBuildTarget buildTarget)
	{
		// Only null means every platform; an empty array goes to ContainsTarget like any other.
		if (this.Platforms == null)
		{
			return true;
		}
		return global::Core.ArrayExtensions.ContainsTarget(this.Platforms, buildTarget);
	}
}
