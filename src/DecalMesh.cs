/*
 * Merges the geometry of every registered DecalMesh2 into the single mesh on this object and
 * rebuilds it each LateUpdate. CullDecals runs first: it drops expired and over-budget decals,
 * keeps those within cull distance and inside the camera frustum, and totals their vertex and
 * index counts and which vertex attributes any of them has. CreateDecalMesh then sizes its arrays
 * from those totals, which are kept in fields shared by the two methods, so it must follow
 * CullDecals in the same frame. Decal vertices are copied unchanged, so this object must have an
 * identity transform.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

// Renders decals. Decals can be added to and removed from the pipeline dynamically.
// Must not have non-default transformation.
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class DecalMesh : MonoBehaviour {
	/// <summary>
	/// Both totals are filled in by CullDecals. m_triangleCount sums indexCount, three per
	/// triangle, and it sizes the index array.
	/// </summary>
	private int m_vertexCount;
	private int m_triangleCount;
	private Mesh m_mesh;
	private MeshRenderer m_renderer;
	private Transform m_transform;
	private LinkedList<DecalMesh2> m_decals;
	/// <summary>
	/// Each flag is set when any kept decal has a non-empty array of that attribute. The matching
	/// mesh array is then allocated for every vertex.
	/// </summary>
	private bool m_hasNormals;
	private bool m_hasTangents;
	private bool m_hasAlpha;
	private bool m_hasUV0;

	public int MaxVertexCount = 1000;

	public int MaxTriangles = 1000;

	public float DecalCullDistance = 100f;

	public float DecalFadeDistance = 80f;

	/// <summary>
	/// Once the running totals pass this fraction of the budget, further decals are marked to fade
	/// out, for example past 700 vertices with the defaults.
	/// </summary>
	public float DecalRemovalFactor = 0.7f;
	public static float DefaultFov = 60f; // This is the fov at which the above constants work properly.
	private static float m_fov;
	/// <summary>
	/// These fields are static and shared by all instances. With a 90 degree field of view the
	/// factor is 90 / 60 = 1.5.
	/// </summary>
	private static float m_fov_factor = 1f; // 1f when current fov is DefaultFov, larger when fov is larger, smaller when fov is smaller.

	public void OnDestroy() {
		// The mesh is the per-object instance returned by MeshFilter.mesh, so it is destroyed here
		// with this component.
		Object.Destroy(m_mesh);
	} // ~OnDestroy

	public void Awake() {
		var meshFilter = GetComponent<MeshFilter>();
		m_mesh = meshFilter.mesh;
		m_transform = GetComponent<Transform>();
		m_renderer = GetComponent<MeshRenderer>();
	} // ~Awake

	public void AddDecal(DecalMesh2 decal) {
		if (m_decals == null) {
			m_decals = new LinkedList<DecalMesh2>();
		}

		// A decal already in the list is not added again. New decals go to the front.
		if (!m_decals.Contains(decal)) { m_decals.AddFirst(decal); }
	} // ~AddDecal

	public void RemoveDecal(DecalMesh2 decal) { m_decals.Remove(decal); } // ~RemoveDecal

	public void RemoveDecals(bool immediate = false) {
		LinkedListNode<DecalMesh2> decal = m_decals.First;
		while (decal != null) {
			LinkedListNode<DecalMesh2> next = decal.Next;
			// The next node is saved before removal so the walk can continue. Unless the removal
			// is immediate, only decals without hasBounds are removed.
			if (immediate || !decal.Value.hasBounds) { m_decals.Remove(decal); }

			decal = next;
		}

	} // ~RemoveDecals

	public void LateUpdate() {
		// The mesh is emptied so that stale decals do not keep drawing when there is nothing to
		// show or the renderer is off.
		if (m_decals == null || m_decals.Count == 0 || !m_renderer.enabled) {
			m_mesh.Clear();
			return;
		}

		// Returning here leaves the previous frame's mesh in place.
		if (m_transform.position != Vector3.zero ||
			m_transform.rotation != Quaternion.identity ||
			m_transform.lossyScale != Vector3.one) {
			Globals.ReportError("'" + gameObject.name +"' must have identity transformation", gameObject);
			return;
		}

		Camera currentCamera = Camera.main; // Camera.main is the camera tagged main.
		if (currentCamera == null) { return; }

		// The factor is recomputed only when the field of view changes.
		if (m_fov != currentCamera.fieldOfView) {
			m_fov = currentCamera.fieldOfView;
			m_fov_factor = m_fov / DefaultFov;
		}

		// Cull decals based on frustum, distance, etc. And collect visible decals.
		List<DecalMesh2> usedDecals = CullDecals(currentCamera);

		// Create culled mesh.
		CreateDecalMesh(usedDecals, currentCamera.transform.position);
	} // ~LateUpdate

	private List<DecalMesh2> CullDecals(Camera camera) {
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
		var retval = new List<DecalMesh2>(m_decals.Count);
		m_vertexCount = 0;
		m_triangleCount = 0;
		m_hasNormals = m_hasTangents = m_hasAlpha = m_hasUV0 = false;

		LinkedListNode<DecalMesh2> d = m_decals.First;
		float dt = Time.deltaTime;
		while (d != null) {
			DecalMesh2 decal = d.Value;
			// A decal marked this way loses deltaTime from its scale each frame, so a scale of 1
			// lasts about one second before the decal is removed.
			if (decal.hasColors) {
				decal.scale -= dt;
				if (decal.scale <= 0f) {
					LinkedListNode<DecalMesh2> next = d.Next;
					m_decals.Remove(d);
					d = next;
					continue;
				}
			}

			// Comparing squared distances avoids a square root. SqrDistance is 0 when the camera
			// is inside the bounds.
			float cull = DecalCullDistance * DecalCullDistance;
			float d_sqr = decal.bounds.SqrDistance(camera.transform.position);
			if (d_sqr > cull) {
				decal.hasNormals = false;
				d = d.Next;
			} else {
				if (GeometryUtility.TestPlanesAABB(planes, decal.bounds)) {
					int vertexCount = m_vertexCount + decal.vertexCount;
					int indexCount = m_triangleCount + decal.indexCount;
					// A decal that would exceed either hard budget is removed from the list, not
					// only skipped this frame.
					if (vertexCount > MaxVertexCount || indexCount > MaxTriangles * 3) {
						LinkedListNode<DecalMesh2> next = d.Next;
						m_decals.Remove(d);
						d = next;
						continue;
					}
					if (vertexCount > DecalRemovalFactor * MaxVertexCount ||
						indexCount > DecalRemovalFactor * MaxTriangles * 3) {
						decal.hasColors = true;
					}

					retval.Add(decal);
					decal.hasNormals = true;
					m_vertexCount += decal.vertexCount;
					m_triangleCount += decal.indexCount;
					// The attribute flags are ORed together, so a single decal with normals makes
					// every vertex get a normal slot.
					m_hasNormals |= decal.GetNormals() != null && decal.GetNormals().Length > 0;
					m_hasTangents |= decal.GetTangents() != null && decal.GetTangents().Length > 0;
					m_hasAlpha |= decal.GetColors() != null && decal.GetColors().Length > 0;
					m_hasUV0 |= decal.GetUvs() != null && decal.GetUvs().Length > 0;
				} else {
					decal.hasNormals = false;
				}

				d = d.Next;
			}
		}

		return retval;
	} // ~CullDecals

	public void UpdateBounds(List<DecalMesh2> used) {
		// With an empty list the mesh bounds are left unchanged. Otherwise they become the union
		// of all the decals' bounds.
		if (used.Count == 0) { return; }

		Bounds bounds = used[0].bounds;
		for (int i = 1; i < used.Count; ++i) { bounds.Encapsulate(used[i].bounds); }

		// Avoid Unity's bounds checking.
		m_mesh.bounds = bounds;
	} // ~UpdateBounds

	// Used decals can be fewer than m_decals, as some decals may be outside the frustum, etc.
	private void CreateDecalMesh(IEnumerable<DecalMesh2> used, Vector3 camera_pos) {
		// The arrays are sized from the totals CullDecals computed this frame.
		Vector3[] vertices = new Vector3[m_vertexCount];
		int[] indices = new int[m_triangleCount];
		Vector3[] normals = m_hasNormals ? new Vector3[m_vertexCount] : null;
		Color32[] colors = m_hasAlpha ? new Color32[m_vertexCount] : null;
		Vector2[] uv0 = m_hasUV0 ? new Vector2[m_vertexCount] : null;
		Vector4[] tangents = m_hasTangents ? new Vector4[m_vertexCount] : null;

		int currentVertexCount = 0;
		int currentTriangleCount = 0;
		foreach (DecalMesh2 decal in used) {
			// This should not be possible.
			if (currentVertexCount + decal.vertexCount > MaxVertexCount ||
				currentTriangleCount + decal.indexCount > MaxTriangles * 3) {
				// A skipped decal leaves zero-filled slots at the end of the arrays.
				continue;
			}

			// Copy positions.
			System.Array.Copy(decal.GetVertices(), 0, vertices, currentVertexCount, decal.vertexCount);

			// Copy triangles (indices).
			for (int tri = 0; tri < decal.indexCount; ++tri) {
				// Indices are shifted past the vertices already written. After a first decal with
				// 4 vertices, the second decal's index 0 becomes 4.
				indices[currentTriangleCount + tri] = decal.GetTriangles()[tri] + currentVertexCount;
			}

			// Copy normals.
			if (normals != null) {
				if (decal.GetNormals() != null && decal.GetNormals().Length > 0) {
					System.Array.Copy(decal.GetNormals(), 0, normals, currentVertexCount, decal.vertexCount);
				} else { Globals.ReportError("Decal requires normals", null); }
			}

			// Copy tangents.
			if (tangents != null) {
				if (decal.GetTangents() != null && decal.GetTangents().Length > 0) {
					System.Array.Copy(decal.GetTangents(), 0, tangents, currentVertexCount, decal.vertexCount);
				} else { Globals.ReportError("Decal requires tangents", null); }
			}

			// Copy colors.
			if (colors != null) {
				if (decal.GetColors() != null && decal.GetColors().Length > 0) {
					float fade = 1f;
					float fadeStart = DecalFadeDistance * DecalFadeDistance * m_fov_factor;
					// With the defaults and a factor of 1, the fade starts at a squared distance
					// of 6400 and ends at 10000. A squared distance of 8200 gives 1 - 1800 / 3600
					// = 0.5. The fade is linear in squared distance.
					float d_squared = decal.bounds.SqrDistance(camera_pos) * m_fov_factor;
					if (d_squared > fadeStart) {
						if (d_squared < fadeStart)
							Globals.ReportError("Decal fade distance must be smaller than Decal cull distance.",
								gameObject);
						float fadeEnd = DecalCullDistance * DecalCullDistance * m_fov_factor;
						fade = d_squared - fadeStart;
						fade = 1f - fade / (fadeEnd - fadeStart);
					}

					// Decals counting down their scale fade in step with it.
					if (decal.scale != 1f) { fade *= decal.scale; }

					// At full opacity the colors are copied as is. Otherwise each alpha is scaled
					// and truncated, so 200 at a fade of 0.5 becomes 100.
					if (fade == 1f) { System.Array.Copy(decal.GetColors(), 0, colors, currentVertexCount, decal.vertexCount); } else {
						for (int vert = 0; vert < decal.vertexCount; ++vert) {
							Color32 newAlpha = decal.GetColors()[vert];
							newAlpha.a = (byte)(newAlpha.a * fade);
							colors[currentVertexCount + vert] = newAlpha;
						}
					}
				} else { Globals.ReportError("Decal requires colors", null); }
			}

			// Copy UVs.
			if (uv0 != null) {
				if (decal.GetUvs() != null && decal.GetUvs().Length > 0) { System.Array.Copy(decal.GetUvs(), 0, uv0, currentVertexCount, decal.vertexCount); } else { Globals.ReportError("Decal requires UVs", null); }
			}

			// Track what our current index is.
			currentVertexCount += decal.vertexCount;
			currentTriangleCount += decal.indexCount;
		}

		// Copy arrays to mesh.
		m_mesh.Clear();
		m_mesh.vertices = vertices;
		if (m_hasNormals) { m_mesh.normals = normals; }

		if (m_hasAlpha) { m_mesh.colors32 = colors; }

		if (m_hasUV0) { m_mesh.uv = uv0; }

		if (m_hasTangents) { m_mesh.tangents = tangents; }

		m_mesh.triangles = indices;
	} // ~CreateDecalMesh
} // ~class DecalMesh
