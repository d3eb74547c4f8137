/*
 * Spawns a cube for each distinct material used by any renderer in this object's whole hierarchy.
 * The cubes are parented to the single camera tagged MainCamera and set one behind another in
 * front of it. ShowMaterialPreviews checks that exactly one such camera exists and is enabled
 * before creating anything. ClearPreviews destroys the cubes from the last call.
 */
using Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class ShaderDatabase : MonoBehaviour {
    /// <summary>
    /// This holds the cubes from the latest call. A new call replaces the array without destroying
    /// the cubes it held.
    /// </summary>
    GameObject[] buildableHolder;

    public void ClearPreviews() {
        if (buildableHolder != null) {
            foreach (GameObject t in buildableHolder) { Object.Destroy(t); }
        }
    }

    public void ShowMaterialPreviews() {
        GameObject root = gameObject;
        // The search climbs to the topmost ancestor so that renderers elsewhere in the same
        // hierarchy are included.
        while (root.transform.parent != null) { root = root.transform.parent.gameObject; }

        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
        if (renderers == null || renderers.Length == 0) {
            Globals.ReportError(
                "There are no Renderers in/below " + gameObject.name,
                gameObject);
            return;
        }

        var materials = new System.Collections.Generic.List<Material>();
        foreach (var t in renderers) {
            foreach (Material mat in t.sharedMaterials) {
                // The list keeps first-seen order and no duplicates, so each material gets one
                // cube even when many renderers share it.
                if (!materials.Contains(mat)) { materials.Add(mat); }
            }
        }

        if (materials.Count == 0) { return; }

        var mainCameraObjs = GameObject.FindGameObjectsWithTag("MainCamera");
        if (mainCameraObjs == null || mainCameraObjs.Length == 0) {
            Globals.ReportError("No MainCamera found", null);
            return;
        }

        // More than one tagged camera is treated as an error, so no previews are created.
        if (mainCameraObjs.Length > 1) {
            Globals.ReportError("More than one MainCamera found!", null);
            return;
        }

        Camera cam = mainCameraObjs[0].GetComponent<Camera>();
        if (cam == null) {
            Globals.ReportError("GameObject tagged as MainCamera has no camera",
                mainCameraObjs[0]);
            return;
        }

        if (!cam.enabled) {
            Globals.ReportError("MainCamera is disabled",
                mainCameraObjs[0]);
            return;
        }

        buildableHolder = new GameObject[materials.Count];
        for (var i = 0; i < materials.Count; i++) {
            buildableHolder[i] =
             GameObject.CreatePrimitive(PrimitiveType.Cube);
            buildableHolder[i].transform.parent = mainCameraObjs[0].transform;
            buildableHolder[i].transform.localPosition = Vector3.zero;
            Vector3 pos = buildableHolder[i].transform.localPosition;
            // Cubes start 4 units ahead of the camera and step back 0.5 each, so the third cube
            // sits at 5.
            pos.z += 4f + i * 0.5f;
            buildableHolder[i].transform.localPosition = pos;
            buildableHolder[i].GetComponent<Renderer>().material = materials[i];
        }
    }
}
