using ProtoBuf;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// The section listing every bundle of the app (Bundles.xml).
/// </summary>
[ProtoContract, XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection
{
	/// <summary>
	/// A bundle subclass must be listed here to be read from XML.
	/// </summary>
	[XmlArray, XmlArrayItem(typeof(XmlAppAssetBundle)), XmlArrayItem(typeof(XmlAppSceneBundle)), XmlArrayItem(typeof(XmlAppDlcBundle)), ProtoMember(1)]
	public XmlAppBundle[] Bundles = new XmlAppBundle[0];

	/// <summary>
	/// The bundle of that id that the platform supports, null if there is none.
	/// </summary>
	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string bundleId)
	{
		// The first match wins; a bundle with the same id but another platform is skipped.
		return this.Bundles.FirstOrDefault(bundle => bundle.Id == bundleId && bundle.IsPlatformSupported(buildTarget));
	}
}
