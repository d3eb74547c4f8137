using System.Xml.Serialization;

/// <summary>
/// The index of an asset bundle: the names of the assets it holds.
/// </summary>
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent
{
	/// <summary>
	/// Null when the Names element is absent.
	/// </summary>
	[XmlArray, XmlArrayItem("Name")]
	public string[] Names;
}
