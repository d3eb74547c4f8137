/*
 * On Awake, stores the resource path of the currently loaded scene and a slash-separated hierarchy
 * path that identifies this object.
 */
using Core;
using UnityEngine;

public class PlaymodePersistScript : MonoBehaviour
{
    public string ObjectIdentifier;
    public string ScenePath;

    public void Awake()
    {
        XmlAppSceneImport scene = State.EnsureRoot<AssetBundleManager>().CurrentlyLoadedScene;
        if (scene == null)
        {
            Globals.ReportError("AssetBundleManager.CurrentlyLoadedScene is NULL", null);
            return;
        }

        ScenePath = scene.ResourcePath;
        Transform transform = this.transform;
        string name = transform.name;
        var identifier = name;

        // Walks up to the root, putting each parent's name in front, e.g. Root/Child/This.
        while (transform.parent != null)
        {
            transform = transform.parent;
            identifier = transform.name + "/" + identifier;
        }

        ObjectIdentifier = identifier;
    }
}
