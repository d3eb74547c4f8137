using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The bundles and scenes that ship with the build in Resources, so they need no download.
/// </summary>
[XmlType("PrecachedBundles")]
public class XmlPrecachedBundles
{
	/// <summary>
	/// Bundles are listed by name only; scenes also carry their resource paths.
	/// </summary>
	[XmlArray, XmlArrayItem("AssetBundle")]
	public List<string> AssetBundles = new List<string>();

	[XmlArray, XmlArrayItem("Scene")]
	public XmlAppSceneImport[] Scenes = new XmlAppSceneImport[0];
}
