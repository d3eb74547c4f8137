/*
 * Places a square shadow decal under Source on the shared DecalMesh named "ShadowBlobs
 * (DecalMesh)". In automatic mode, LateUpdate casts a ray straight down against colliders gathered
 * by CollectColliders. In manual mode, SetManualTargets feeds interpolators that UpdateManual
 * samples. Both modes call ApplyBlob. ApplyBlob hides this object's own renderer, finds the decal
 * mesh on first use, and scales the quad down as the distance to the ground grows. OnEnable and
 * OnDisable add the quad to the mesh and remove it again.
 */
using System.Collections.Generic;
using Core;
using Geometry;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class ShadowBlobCaster : MonoBehaviour
{
	public float DistanceMax   = 10.0f;
	public float DistanceMin   = 0.5f;
	public bool  ManualMode    = false;
	public Transform Source;

	private float                    currentDistance;
	private float                    previousDistance;
	private Interpolator             positionInterpolator = new Interpolator(true);
	private Interpolator             normalInterpolator = new Interpolator(true);
	private DecalMesh2               blob = null;
	private DecalMesh                decalMesh = null;
	private List<Collider>           colliders;
	private Renderer                 blobRenderer;
	private bool                     stopped;

	public bool                      Stop      {
		get { return stopped; }
		set { stopped = value; }
	}

	/// <summary>
	/// A non-null list replaces any earlier collider list, and null entries are skipped; a null
	/// argument leaves the previous list unchanged.
	/// </summary>
	public void CollectColliders(List<GameObject> trackObjects) {
		if (trackObjects != null) {
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "ShadowBlobCaster: found TrackSetup", null);
			colliders = new List<Collider>();
			foreach (GameObject item in trackObjects) {
				if (item != null) {
					Collider[] componentsInChildren = item.GetComponentsInChildren<Collider>();
					if (componentsInChildren != null && componentsInChildren.Length > 0) {
						colliders.AddRange(componentsInChildren);
						foreach (Collider collider in componentsInChildren)
							Globals.TraceCategoryMessage(LogCat.PHYSICS, "add collider: " + collider.name, null);
					}
				}
			}
		} else
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "ShadowBlobCaster: TrackSetup == null", null);
	}

	public void                      LateUpdate() {
		// Needs colliders, Source and the renderer cached by Start, and an empty collider list
		// also stops it.
		if (ManualMode || Stop || colliders == null || Source == null || colliders.Count <= 0 || blobRenderer == null) return;
		var  origin    = new Ray(Source.position, new Vector3(0f, -1f, 0f));
		RaycastHit     position2 = new RaycastHit();
		bool   flag = false;
		// Stops at the first collider, in list order, whose ray hits within 100 units; this is not
		// necessarily the nearest hit. position2 holds that hit.
		for (var j = 0; j < colliders.Count && !flag; j++) flag |= colliders[j].Raycast(origin, out position2, 100f);
		if (flag) ApplyBlob(position2.point, position2.normal, position2.distance);
	}

	public void                      OnDisable() {
		if (decalMesh == null) return;
		// Clearing blob makes the next OnEnable build a fresh quad.
		decalMesh.RemoveDecal(blob);
		blob = null;
	}

	public void                      OnEnable() {
		CreateBlob();
		// On the first enable, decalMesh is still null, so the quad is registered later by
		// ApplyBlob once it finds the mesh.
		if (decalMesh != null) decalMesh.AddDecal(blob);
	}

	private void                     CreateBlob() {
		if (blob != null) return;
		// The quad has four vertices and two triangles; the triangles share the diagonal from 0 to
		// 2.
		blob = new DecalMesh2(4, 2, false, true, true, false);
		blob.AddTriangle(1, 0, 2);
		blob.AddTriangle(2, 3, 0);
		// The corners span -1 to 1 in x and z, and each corner gets its own corner of UV space.
		blob.AddVertex(new Vector3(-1f, 0f, -1f), new Vector3?(), new Color32(255, 255, 255, 255), new Vector2(0f, 0f), null);
		blob.AddVertex(new Vector3(1f, 0f, -1f), new Vector3?(), new Color32(255, 255, 255, 255), new Vector2(1f, 0f), null);
		blob.AddVertex(new Vector3(1f, 0f, 1f), new Vector3?(), new Color32(255, 255, 255, 255), new Vector2(1f, 1f), null);
		blob.AddVertex(new Vector3(-1f, 0f, 1f), new Vector3?(), new Color32(255, 255, 255, 255), new Vector2(0f, 1f), null);
	}

	public void                      UpdateManual(float alpha) {
		if (!ManualMode || Stop || colliders == null || Source == null || colliders.Count <= 0 || blobRenderer == null) return;
		Vector3 position2 = positionInterpolator.SamplePosition(alpha).ToVector3();
		Vector3 normal    = normalInterpolator.SamplePosition(alpha).ToVector3();
		// Alpha 0 gives the previous target distance and alpha 1 gives the latest one.
		float            distance  = Mathf.Lerp(previousDistance, currentDistance, alpha);
		ApplyBlob(position2, normal, distance);
	}

	public void                      Start() {
		Stop = false;
		blobRenderer = GetComponent<Renderer>();
		CreateBlob();
	}

	public void                      SetManualTargets(Vector3D position,
	                                   Vector3D normal,
	                                   float distance) {
		DoubleQuaternion rotation = default(DoubleQuaternion);
		positionInterpolator.PushPose(position, rotation);
		normalInterpolator.PushPose(normal, rotation);
		// Shifting the old value into previousDistance keeps the distance blend in step with the
		// interpolators, which also hold the last two poses.
		previousDistance = currentDistance;
		currentDistance  = distance;
	}

	private void                     ApplyBlob(Vector3 point,
	                                   Vector3 normal,
	                                   float hitDistance) {
		// The quad is drawn through the shared decal mesh, so this renderer is hidden; its
		// sharedMaterial still supplies the decal material and the vertex colour.
		if (blobRenderer.enabled) blobRenderer.enabled = false;
		// First tilts world up onto the ground normal, then turns about that normal by Source's
		// yaw.
		var       rotation  = Quaternion.AngleAxis(Source.rotation.eulerAngles.y, normal) * Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), normal);
		Vector3 position2 = point + new Vector3(0f, 0.1f, 0f);
		// Mathf.Lerp clamps t, so with DistanceMin 0.5 and DistanceMax 10, a hit at 0.5 or closer
		// gives full size 1, 5.5 gives 0.5, and 10.5 or farther gives 0.
		float once = Mathf.Lerp(1f, 0.0f, (hitDistance - DistanceMin) / DistanceMax);
		if (blob == null) return;
		if (decalMesh == null) {
			var eArray = Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (eArray != null) {
				foreach (DecalMesh item in eArray) {
					if (item.gameObject.name.Equals("ShadowBlobs (DecalMesh)")) {
						decalMesh = item;
						break;
					}
				}
			}

			if (decalMesh != null) {
				decalMesh.AddDecal(blob);
				// The mesh gets a copy of the blob's material, set to white; the tint comes from
				// the vertex colour read below.
				decalMesh.GetComponent<Renderer>().material = new Material(blobRenderer.sharedMaterial);
				decalMesh.GetComponent<Renderer>().material.SetColor("_Color", Color.white);
			} else
				Globals.WarnMessage("Could not find 'ShadowBlobs (DecalMesh)'", null);
		}
		Color32 color = blobRenderer.sharedMaterial.GetColor("_Color");
		// The corners are set in the same order and local positions as in CreateBlob, then scaled,
		// rotated and moved to the raised hit point.
		blob.SetVertex(0, position2 + rotation * (new Vector3(-1f, 0f, -1f) * once), color, null);
		blob.SetVertex(1, position2 + rotation * (new Vector3(1f, 0f, -1f) * once), color, null);
		blob.SetVertex(2, position2 + rotation * (new Vector3(1f, 0f, 1f) * once), color, null);
		blob.SetVertex(3, position2 + rotation * (new Vector3(-1f, 0f, 1f) * once), color, null);
	}

}
