using ProtoBuf;
using System;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Represents a scene bundle. Can contain Unity scenes and resources.
/// </summary>
[ProtoContract, XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle
{
	/// <summary>
	/// Scenes included in this bundle.
	/// </summary>
	[XmlArray, XmlArrayItem(ElementName="Scene"), ProtoMember(1)]
	public XmlAppSceneImport[] Scenes;

    /// <summary>
    /// The XmlAppSceneImport for the scene with sceneId.
    /// </summary>
    /// <returns>XmlAppSceneImport for the scene, or null if the scene was not found in this bundle.</returns>
    /// <param name="sceneId">Scene identifier as specified in the scene's XML file.</param>
    public XmlAppSceneImport GetSceneImport(string sceneId)
    {
		// The first matching scene wins when ids repeat. If Scenes is null, Where throws instead
		// of returning null.
		return this.Scenes.Where(sceneData => sceneData.GetSceneId().Equals(sceneId)).FirstOrDefault();;
    }
}
