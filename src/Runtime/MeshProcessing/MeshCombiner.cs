/*
 * Merges the meshes of the renderers under a transform into one new GameObject, optionally first
 * grouping the renderers into slices along a spline. CombineScene picks the path. CombineSlices
 * puts renderers into buckets by where their bounds centre falls on the spline and calls
 * CombineRendererList once per bucket. CombineRenderers keeps only mesh and skinned renderers and
 * passes them all at once. CombineRendererList builds one mesh per material name and, when there
 * are several, stacks them as submeshes whose order matches the material array. OnDrawGizmos
 * previews the same slice assignment in the scene view.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Runtime.MeshProcessing
{
	[AddComponentMenu("Bratenor/MeshProcessing/MeshCombiner")]
    [ObfuscatorSkipMonoBehaviour]
	public class MeshCombiner : MonoBehaviour
	{
	    /// <summary>
	    /// Also the default SliceSegmentLength, and the half-width of each red slice marker drawn
	    /// by DrawSliceMarker.
	    /// </summary>
	    public const float SLICE_VIS_LENGTH = 10f;
		
		[Tooltip("Name of generated object")]
		public string GeneratedName = "NewCombinedMesh";
		[Tooltip("Execute script when scene is loading at runtime")]
		public bool ExecuteOnSceneLoad = false;
		[Tooltip("Delete source game object")]
		public bool DeleteSource = false;
		[Tooltip("Slice the generated geometry along a specified spline")]
		public bool SliceGeometry = false;
		[Tooltip("Spline used for slicing")]
		public Runtime.Splines.SplineSetup SlicingGuideSpline;
		[Tooltip("Length of slice segment along spline")]
		[Range(1, 300)]
		public float SliceSegmentLength = SLICE_VIS_LENGTH;
		[Tooltip("Check if you want UVs for lightmapping - only works in Editor Mode")]
		public bool GenerateSecondaryUvSet = false;
		
		public void Awake()
		{
			// The returned object is not kept here; it stays in the scene as a new root
			// GameObject.
			if ( ExecuteOnSceneLoad ) CombineScene();
		}
		
		public GameObject CombineScene()
		{
			// Slicing needs both the flag and an assigned spline; otherwise every renderer ends up
			// in a single combined object.
			if (SliceGeometry && SlicingGuideSpline != null)
			{
			    return CombineSlices();
			}
			return CombineRenderers();
		}
		
		public GameObject CombineSlices(Transform target = null)
		{
			GameObject go = new GameObject();
		    go.name = GeneratedName;

			//split up the mesh before combining. We just use the main renderer to calculate which parts should be assigned to the different segments
			var combineGroups = new Dictionary<int, List<Renderer>>();
			// No renderer-type filter is applied here; CombineRendererList only takes geometry
			// from renderers that have a MeshFilter or a SkinnedMeshRenderer.
			Renderer[] rendererArr = (target ?? transform).GetComponentsInChildren<Renderer>();
			int splitOffset = 0;
			//This whole procedure is of course extremly lame since we just take the center vert to determine the dividing.

			float length;
			int segment;
			foreach (Renderer rend in rendererArr)
			{
				SlicingGuideSpline.FindClosestPointOnSpline(out length, out segment, rend.bounds.center, splitOffset);
				// The formula treats length as a fraction of the arc, as the gizmo loop does with
				// t over 0..1. Example: ArcLength 100 and SliceSegmentLength 10 give a ratio of
				// 0.1, so length 0.37 gives 3.7, which floors to group 3.
				int splitIndex = (int)(Mathf.Floor(length / (SliceSegmentLength / SlicingGuideSpline.ArcLength)));
				if (!combineGroups.ContainsKey(splitIndex))
				{
					combineGroups.Add(splitIndex, new List<Renderer>());
				}
				combineGroups[splitIndex].Add(rend);
			}

			// Dictionary enumeration order is not tied to splitIndex, so the children need not be
			// ordered along the spline.
			foreach (var group in combineGroups.Values)
			{
				GameObject subObj =  CombineRendererList(group);
				subObj.name = "Sub";
				// Child vertices are already in world space and the child sits at the origin, so
				// parenting under go, also at the origin, leaves them in place.
				subObj.transform.parent = go.transform;
			}

  			return go;
		}

        public GameObject CombineRenderers(Transform target = null)
		{
			Debug.Log("Combining Meshes (all)...");

			Renderer[] rendererArr = (target ?? transform).GetComponentsInChildren<Renderer>();

			// Only these two renderer types can supply geometry further on; other renderers are
			// dropped here.
			var filteredArr = new System.Func<Renderer, bool>(
                r =>
                    (r is MeshRenderer || r is SkinnedMeshRenderer)
                );

			

			var filteredRendererArr = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(rendererArr, filteredArr));
			return CombineRendererList(filteredRendererArr);
		}

		public GameObject CombineRendererList(List<Renderer> rendererList)
		{
			GameObject go = new GameObject();
			go.name = GeneratedName;
			
			// Both dictionaries are keyed by material name, so different materials that share a
			// name collapse into one entry, and the first one seen supplies the material.
			Dictionary<string, List<CombineInstance>> combineInstances = new Dictionary<string, List<CombineInstance>>();
			Dictionary<string, Material> materials = new Dictionary<string, Material>();

			//Create our sorting container
			foreach (Renderer rend in rendererList)
			{

				if (rend is MeshRenderer || rend is SkinnedMeshRenderer)
				{
					// Every non-null slot is registered, including later submesh slots. A material
					// that appears only on later slots gets a key but no instances, which gives it
					// an empty mesh and an empty submesh.
					foreach (Material m in rend.sharedMaterials)
					{
						if (m != null && (!combineInstances.ContainsKey(m.name)))
						{
							combineInstances.Add(m.name, new List<CombineInstance>());
							materials.Add(m.name, m);
						}
					}
				}
			}

			foreach (Renderer rend in rendererList)
			{
				MeshFilter filter = rend.GetComponent<MeshFilter>();
				if (filter == null)
				{
					continue;

				}
				if (filter.sharedMesh == null)
				{
					continue;
				}

                // Only the first material is consulted, so a multi-material mesh is merged whole
                // under that single material's entry.
                if (filter.renderer.sharedMaterial == null)
                {
                    continue;
                }
                CombineInstance ci = new CombineInstance();
                ci.mesh = filter.sharedMesh;
                // The world matrix bakes placement into the vertices, which is why the result
                // object needs no transform of its own.
                ci.transform = filter.transform.localToWorldMatrix;
                combineInstances[filter.renderer.sharedMaterial.name].Add(ci);

			}

			var mlist = new List<Mesh>();
			foreach (var r in rendererList)
			{

				// Skinned renderers have no MeshFilter, so they reach this loop instead of the
				// previous one.
				SkinnedMeshRenderer skinnedMeshRenderer = r.GetComponent<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer == null)
				{
					continue;
				}
				if (skinnedMeshRenderer.sharedMesh == null)
				{
					continue;
				}
				if (skinnedMeshRenderer.sharedMaterial == null)
				{
					continue;
				}

				CombineInstance ci = new CombineInstance();
				// BakeMesh snapshots the current pose into a temporary mesh, which is tracked in
				// mlist so it can be destroyed after combining.
				ci.mesh = new Mesh();
				ci.mesh.name = "Baked_" + r.name;
				mlist.Add(ci.mesh);
				skinnedMeshRenderer.BakeMesh(ci.mesh);
				ci.transform = skinnedMeshRenderer.transform.localToWorldMatrix;
				combineInstances[skinnedMeshRenderer.sharedMaterial.name].Add(ci);
			}

			
			var materialArray = new List<Material>();
			var meshes = new List<Mesh>();

			foreach(string key in combineInstances.Keys)
			{			
				materialArray.Add(materials[key]);
				var mesh = new Mesh();

				// With mergeSubMeshes true, all instances collapse into one submesh; useMatrices
				// true applies each instance's world matrix.
				mesh.CombineMeshes(combineInstances[key].ToArray(), true, true);
				mesh.name = key;
				meshes.Add(mesh);

			}

			Mesh finalMesh = null;
			// With one material, that mesh is used directly. Otherwise MergeMeshes stacks the
			// meshes in key order, the same order as materialArray, so submesh i renders with
			// material i.
			if (meshes.Count == 1)
				finalMesh = meshes[0];
			else
				finalMesh = MergeMeshes(meshes, go.transform);

			MeshRenderer gompiRenderer = go.AddComponent<MeshRenderer>();
			gompiRenderer.sharedMaterials = materialArray.ToArray();
			var finalFilter = go.AddComponent<MeshFilter>();
			finalFilter.sharedMesh = finalMesh;

			// CombineMeshes has already copied this data into new meshes, so the baked and
			// per-material meshes can be released; finalMesh is kept because the filter uses it.
			foreach (var baked in mlist)
			{
				Destroy(baked);
			}
			foreach (var oldMesh in meshes)
			{
				if (oldMesh != finalMesh) Destroy(oldMesh);
			}
			return go;
		}

	    /// <summary>
	    /// With mergeSubMeshes false, each input mesh becomes its own submesh; with useMatrices
	    /// false, the world-space vertices are left unchanged.
	    /// </summary>
	    public Mesh MergeMeshes(List<Mesh> meshes, Transform t)
	    {
	        var submeshList = new List<CombineInstance>();
	        for (int i = 0; i < meshes.Count; i++)
	        {
	            var m = meshes[i];
	            var s = new CombineInstance();
	            s.mesh = m;
	            // Each per-material mesh has only submesh 0, because it was built with
	            // mergeSubMeshes true.
	            s.subMeshIndex = 0;
                submeshList.Add(s);
	        }

	        var newmesh = new Mesh();
            newmesh.CombineMeshes(submeshList.ToArray(), false, false);
	        return newmesh;
	    }

	    public void OnDrawGizmos()
		{
			if (SliceGeometry && SlicingGuideSpline != null)
			{
			    float splineArcLen = SlicingGuideSpline.ArcLength;
				// The step is the segment's share of the arc; for example, ArcLength 100 and
				// length 10 step t by 0.1, drawing a marker about every tenth of the spline.
				for (float f = 0.0f; f < 1.0f; f += SliceSegmentLength / splineArcLen)
				{
					DrawSliceMarker(f);
				}

				Renderer[] rendererArr = (transform).GetComponentsInChildren<Renderer>();
				
				int splitOffset = 0;
				foreach (Renderer rend in rendererArr)
				{
				    float length;
				    int segment;
					Vector3 point = SlicingGuideSpline.FindClosestPointOnSpline(out length, out segment, rend.bounds.center, splitOffset);
					// Same grouping formula as CombineSlices, so alternating green and blue lines
					// show which slice each renderer will land in.
					int splitIndex = (int)(Mathf.Floor(length / (SliceSegmentLength / SlicingGuideSpline.ArcLength)));

					if (splitIndex % 2 == 0)	Gizmos.color = Color.green;
					else 										Gizmos.color = Color.blue;
					Gizmos.DrawLine(rend.bounds.center, point);
				}
			}
		}

	    public void DrawSliceMarker(float t)
	    {
            Vector3 point = SlicingGuideSpline.GetPositionConstantSpeed(t);
            Vector3 forward = SlicingGuideSpline.GetVelocityConstantSpeed(t).normalized;
            // The cross product with world up gives a horizontal line across the spline, reaching
            // SLICE_VIS_LENGTH to each side of the point.
            Vector3 left = Vector3.Cross(forward, Vector3.up) * SLICE_VIS_LENGTH;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(point - left, point + left);
	    }
	}
}
