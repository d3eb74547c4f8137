/*
 * Shows one of several detail levels of an object by enabling the renderers under one root
 * transform and disabling the others, chosen by camera distance. AddLodRoot keeps roots sorted by
 * triangle count, each with a matching Distances entry. Start gathers each root's renderers, and
 * RefreshLodBounds turns Distances into squared thresholds padded by the size of the bounds. Each
 * LateUpdate scales the squared camera distance by field of view and enables the first level whose
 * threshold exceeds it, writing only to renderers whose cached state differs.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[AddComponentMenu("LOD")]
public class Lod : MonoBehaviour {
    /// <summary>
    /// Thresholds per level, parallel to LodRoot. A value of zero or below is never padded and
    /// never selected, since squared distances are not negative.
    /// </summary>
    public List<float> Distances = new List<float>();
    public static bool Enabled = true;
    public static Camera CameraMain;
    public static Transform CameraTransform;

    public List<Transform> LodRoot = new List<Transform>();

    public static float DefaultFov = 60;

    /// <summary>
    /// These are shared by all instances, so the ratio is recomputed only when the camera's field
    /// of view changes.
    /// </summary>
    static float m_fov = DefaultFov;
    static float lod_scaling = 1.0f;

    /// <summary>
    /// Starts true so the first LateUpdate loads the renderers' real enabled state into the cache
    /// before toggling anything.
    /// </summary>
    bool mDirtyFlag = true;

    Bounds m_bounds;
    float[] m_DistancesArray;
    List<List<Renderer>> m_LodRenderers;
    List<bool[]> m_LodRenderersEnabled;
    bool m_isstatic;

    /// <summary>
    /// Skips null, duplicate and renderer-less roots. A new root goes before the first root with
    /// fewer triangles, keeping the most detail first: with roots of 1000 and 200, a 500-triangle
    /// root lands at index 1. A zero distance is added at the same index when Distances falls
    /// short. Roots added after Start are not collected.
    /// </summary>
    public void AddLodRoot(Transform lod) {
        if (lod == null || LodRoot.Contains(lod)) {
            return;
        }
        var renderers = GetRenderers(lod);
        if (renderers.Count == 0) {
            Core.Globals.ReportError("'" + lod.gameObject.name + "' has no Renderers.", null);
            return;
        }
        var size = GetSizeOfMesh(lod);
        var i = 0;
        for (; i < LodRoot.Count; i++) {
            if (GetSizeOfMesh(LodRoot[i]) < size) {
                LodRoot.Insert(i, lod);
                if (LodRoot.Count > Distances.Count) {
                    Distances.Insert(i, 0);
                }
                break;
            }
        }
        if (i == LodRoot.Count) {
            LodRoot.Add(lod);
        }
        if (i == Distances.Count) {
            Distances.Add(0);
        }
    }

    /// <summary>
    /// Distance from the camera to the sphere around root 0's combined bounds: a center 10 away
    /// with extents magnitude 2 gives 8. It is negative when the camera is inside, and negative
    /// infinity when root 0 has no renderers.
    /// </summary>
    public static float ComputeLodDistance(Lod lod, Transform cameraTranform) {
        float dist = float.NegativeInfinity;
        var cRenderers = GetRenderers(lod.LodRoot[0]);
        if (cRenderers.Count > 0) {
            Bounds b = cRenderers[0].bounds;
            for (int i = 1; i < cRenderers.Count; i++) {
                b.Encapsulate(cRenderers[i].bounds);
            }

            dist = (b.center - cameraTranform.position).magnitude - b.extents.magnitude;
        }
        return dist;
    }

    /// <summary>
    /// Static objects reuse the bounds cached by RefreshLodBounds; others recombine the level 0
    /// bounds on each call, so movement is tracked.
    /// </summary>
    public float GetSqrDistance(Transform cameraTranform) {
        if (m_isstatic) {
            return (m_bounds.center - cameraTranform.position).sqrMagnitude;
        }
        m_bounds = m_LodRenderers[0][0].bounds;
        for (int i = 1; i < m_LodRenderers[0].Count; i++) {
            m_bounds.Encapsulate(m_LodRenderers[0][i].bounds);
        }

        return (m_bounds.center - cameraTranform.position).sqrMagnitude;
    }

    public static List<Renderer> GetRenderers(Transform rootTransform) {
        return rootTransform == null ?
            new List<Renderer>() :
            rootTransform.GetComponentsInChildren<Renderer>().ToList();
    }

    public void RefreshLodBounds() {
        // Cache in array for speed
        m_DistancesArray = Distances.ToArray();
        
        // Bail out if there are no meshes available at all
        if (m_LodRenderers == null || m_LodRenderers.Count < 1)
            return;

        // The first renderer's static flag decides whether bounds are cached, and renderers with a
        // different flag are reported.
        if (m_LodRenderers[0].Count > 0) {
            m_isstatic = m_LodRenderers[0][0].gameObject.isStatic;
            foreach (var item in m_LodRenderers) {
                foreach (var r in item.Where(x => x.gameObject.isStatic != m_isstatic)) {
                    Core.Globals.ReportError(r.gameObject.name + " and " + m_LodRenderers[0][0].gameObject.name + " have different Static flags", item[0].gameObject);
                }
            }

            // calculate combined bounds
            m_bounds = m_LodRenderers[0][0].bounds;
            for (int i = 1; i < m_LodRenderers[0].Count; i++) {
                m_bounds.Encapsulate(m_LodRenderers[0][i].bounds);
            }
        }

        // Adjust distances according to bounds
        for (int i = 0; i < m_DistancesArray.Length; ++i) {
            // Adjust distances according to bounds
            if (m_DistancesArray[i] > 0) {
                // Pads by the bounds' half-diagonal, then squares: 20 with extents magnitude 5
                // becomes 25, then 625.
                m_DistancesArray[i] += m_bounds.extents.magnitude;

                // To improve performance when used frequently, we're going to store the distances squared
                m_DistancesArray[i] *= m_DistancesArray[i];
            }
        }
    }

    public void LateUpdate() {
        if (!Enabled || m_LodRenderers == null || m_LodRenderers.Count == 0 || m_LodRenderers[0].Count == 0) {
            return;
        }

        // Roots and thresholds must pair up one to one; otherwise nothing changes this frame.
        if (m_LodRenderers.Count != m_DistancesArray.Length) {
            Core.Globals.ReportError("Amount of Lods does not match amount of distances", this.gameObject);
            return;
        }

        if (CameraMain == null) {
            CameraMain = Camera.main;
        }

        if (CameraTransform == null) {
            if (CameraMain == null) {
                return;
            }

            CameraTransform = CameraMain.transform;
        }

        if (mDirtyFlag) {
            TrackChanges();
        }

        // Get distance to camera, squared
        var distance = GetSqrDistance(CameraTransform);

        // The squared distance is scaled by FOV / DefaultFov: at 90 degrees, 400 becomes 600,
        // which favours lower detail.
        if (m_fov != CameraMain.fieldOfView) {
            m_fov = CameraMain.fieldOfView;
            lod_scaling = m_fov / DefaultFov;
        }

        distance *= lod_scaling;

        int lodLevel = 0;

        // Disables each level whose threshold the distance reaches and enables the first level
        // with a larger threshold. If none matches, all levels end up hidden.
        for (; lodLevel < m_DistancesArray.Length; lodLevel++) {
            var lod = m_LodRenderers[lodLevel];
            var lodEnabled = m_LodRenderersEnabled[lodLevel];
            // Find suitable LOD group
            if (distance < m_DistancesArray[lodLevel]) {
                // Enable Renderers in this LOD group if needed
                for (int r = 0; r < lod.Count; r++) {
                    if (!lodEnabled[r]) {
                        lod[r].enabled = true;
                        lodEnabled[r] = true;
                    }
                }

                // Bump the counter to LOD level to highest value
                lodLevel += 1;

                // Remember the last LOD group we've activated
                break;
            } else {
                // Disable Renderers in this LOD group if needed
                for (int r = 0; r < lod.Count; r++) {
                    if (lodEnabled[r]) {
                        lod[r].enabled = false;
                        lodEnabled[r] = false;
                    }
                }
            }
        }

        // Continues after the chosen level, since the break skips the loop increment; all
        // remaining levels are hidden.
        for (; lodLevel < m_DistancesArray.Length; lodLevel++) {
            // Find suitable LOD group
            var lod = m_LodRenderers[lodLevel];
            var lodEnabled = m_LodRenderersEnabled[lodLevel];

            // Disable Renderers in this LOD group if needed
            for (int r = 0; r < lod.Count; r++) {
                if (lodEnabled[r]) {
                    lod[r].enabled = false ;
                    lodEnabled[r] = false;
                }
            }
        }
    }

    public void OnDisable() {
        mDirtyFlag = true;
    }

    /// <summary>
    /// Call after changing these renderers from outside, so TrackChanges resyncs the cache and no
    /// needed write is skipped.
    /// </summary>
    public void MarkDirty() {
        mDirtyFlag = true;
    }

    /// <summary>
    /// Cached flags start false until TrackChanges fills them.
    /// </summary>
    public void Start() {
        m_LodRenderers = new List<List<Renderer>>();
        m_LodRenderersEnabled = new List<bool[]>();

        foreach (var lod in LodRoot) {
            var renderers = GetRenderers(lod);
            m_LodRenderers.Add(renderers);
            bool[] lodEnabled = new bool[renderers.Count];
            m_LodRenderersEnabled.Add(lodEnabled);
        }

        // Cache distance in case it has been changed or object was moved
        RefreshLodBounds();
    }

    /// <summary>
    /// Sums the index counts (three per triangle) of the shared meshes, preferring a
    /// SkinnedMeshRenderer's mesh over a MeshFilter's. It is used only to order roots.
    /// </summary>
    int GetSizeOfMesh(Transform rootTransform) {
        var renderers = GetRenderers(rootTransform);
        if (renderers == null) {
            return 0;
        }

        var size = 0;
        foreach (var rend in renderers) {
            Mesh mesh = null;
            var skinnedMeshRenderer = rend.gameObject.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer) {
                mesh = skinnedMeshRenderer.sharedMesh;
            } else {
                var filter = rend.gameObject.GetComponent<MeshFilter>();
                if (filter) {
                    mesh = filter.sharedMesh;
                }
            }
            if (mesh != null) {
                size += mesh.triangles.Length;
            }
        }
        return size;
    }

    /// <summary>
    /// Copies each renderer's actual enabled flag into the cache.
    /// </summary>
    void TrackChanges() {
        // Remember the state of all renderes so we can restore it
        mDirtyFlag = false;

        if (m_LodRenderers == null) {
            return;
        }

        for (var i = 0; i < m_LodRenderers.Count; i++) {
            var lod = m_LodRenderers[i];
            var lodEnabled = m_LodRenderersEnabled[i];
            for (var j = 0; j < lod.Count; j++) {
                lodEnabled[j] = lod[j].enabled;
            }
        }
    }
}
