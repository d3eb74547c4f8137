using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// A scene of a package or scene bundle: its id, and the path of the scene resource it loads.
/// </summary>
[ProtoContract, XmlType("Scene")]
public class XmlAppSceneImport
{
	[XmlAttribute, ProtoMember(1)]
	public string SceneId;

	[XmlAttribute, ProtoMember(2)]
	public string ResourcePath;

	/// <summary>
	/// The scene's id; a scene without one is known by its resource path.
	/// </summary>
	public string GetSceneId()
	{
		return string.IsNullOrEmpty(this.SceneId) ? this.GetResourceId() : this.SceneId;
	}

	/// <summary>
	/// The level name of the scene: its resource path without folders and extension.
	/// </summary>
	public string GetResourceId()
	{
		string id = this.ResourcePath ?? string.Empty;
		// With no slash or backslash, LastIndexOfAny gives -1 and the whole path stays.
		id = id.Substring(id.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
		int dot = id.LastIndexOf('.');
		// A leading dot is kept: ".scene" stays as it is, while "Levels/Intro.unity" gives
		// "Intro".
		return dot > 0 ? id.Remove(dot) : id;
	}
}
