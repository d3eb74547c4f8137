/*
 * Draws ski tracks as decal stripes on the DecalMesh named "SkierTracks (DecalMesh)". While Paused
 * is false, LateUpdate passes the transform's position, up axis and rotation to UpdateTrack every
 * frame. UpdateTrack extends the newest stripe, opening a continuation stripe when needed. The
 * stripe colour comes from a FeatureMapModulator and a GhostAlphaBlender, found in Start on this
 * object or its parents. TrimNewestSegments and Reset take geometry away again.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class SkierTracks : MonoBehaviour
{
	public float AlphaLeft  = 1f;
	public float AlphaRight = 1f;
	public bool  Paused     = true;
	public float SkiWidth   = 0.1f;
	public bool  WrapUVs    = true;

	public Material Material = null;

	private bool                     isGhostOffset = false;
	private List<DecalStripe>        stripes = new List<DecalStripe>();
	private GhostAlphaBlender        ghostAlphaBlender = null;
	private FeatureMapModulator      featureMapModulator = null;

	private DecalMesh                decalMesh = null;

	public void                      AddStripe(bool isLocked = false,
	                                   bool isContinuation = false) {
		if (decalMesh == null) return;
		int  width     = 50;
		int  length    = 50;
		var  interval  = 0.5f;
		var  skiWidth  = 10f;
		var  distAway  = 2f;
		var  height    = 1f;
		bool flipUVs   = true;
		bool shiftUV   = true;
		bool swapUVs   = true;
		bool wrapUVs   = WrapUVs;
		// Unlike the racing line, the UVs are flipped and swapped, and wrapping follows WrapUVs.
		var  item      = new DecalStripe(width, length, SkiWidth, interval, skiWidth, distAway, height, isContinuation, flipUVs, shiftUV, swapUVs, true, wrapUVs);
		item.hasBounds = isLocked;
		stripes.Add(item);

		decalMesh.AddDecal(item);
	}

	public void                      TrimNewestSegments(float maxLength) {
		if (stripes.Count < 1) return;
		// Compares squared values: the running total adds squared segment lengths. For maxLength
		// 2, the limit is 4, and two segments of 1.5 (2.25 each) stop the loop.
		float num   = maxLength * maxLength;
		float num2  = 0f;
		// Goes from the newest stripe to the oldest and removes at most one segment from each
		// stripe before moving on.
		for (int i = stripes.Count - 1; i >= 0 && num2 < num; i--) {
			DecalStripe item = stripes[i];
			num2 += RemoveLastSegment(item);
		}
	}

	public void                      LateUpdate() {
		if (Paused) return;
		Transform transform = base.transform;
		Matrix4x4 matrix    = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		// In a TRS matrix with unit scale, column 1 is the transform's rotated up axis, which is
		// used as the track normal.
		Vector3 normal = (Vector3) matrix.GetColumn(1);
		UpdateTrack(transform.position, normal, transform.rotation);
	}

	public void                      OnDestroy() {
		Reset();
		decalMesh = null;
	}

	/// <summary>
	/// Runs one LateUpdate with full intensity and alpha 1; it has no effect while Paused is true,
	/// because LateUpdate returns at once.
	/// </summary>
	public void                      doGhostOffset() {
		isGhostOffset = true;
		LateUpdate();
		isGhostOffset = false;
	}

	public void                      Reset(bool resetLocked = false) {
		if ((decalMesh != null)) {
			using (List<DecalStripe>.Enumerator enumerator = stripes.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					DecalStripe current = enumerator.Current;
					if (!current.hasBounds || resetLocked) decalMesh.RemoveDecal(current);
				}
			}
		}
		stripes.Clear();
	}

	public void                      Start() {
		if (decalMesh == null) {
			var eArray = Object.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			if (eArray != null) {
				foreach (DecalMesh item in eArray) {
					if (item.gameObject.name.Equals("SkierTracks (DecalMesh)")) {
						decalMesh = item;
						break;
					}
				}
			}
			if (decalMesh != null) decalMesh.GetComponent<Renderer>().material = Material;
		}
		Transform transform = base.transform;
		// The search starts at this object itself and keeps the first component found on the way
		// up.
		while (ghostAlphaBlender == null && transform != null) {
			ghostAlphaBlender = transform.gameObject.GetComponent<GhostAlphaBlender>();
			transform         = transform.parent;
		}
		transform = base.transform;
		while (featureMapModulator == null && transform != null) {
			featureMapModulator = transform.gameObject.GetComponent<FeatureMapModulator>();
			transform           = transform.parent;
		}
	}

	public void                      UpdateTrack(Vector3    position,
	                                   Vector3    normal,
	                                   Quaternion rotation) {
		if (decalMesh == null) return;
		if (stripes.Count == 0)
			AddStripe();
		else if (stripes[stripes.Count - 1].GetVertices()) {
			AddStripe(stripes[stripes.Count - 1].hasBounds, true);
			DecalStripe item  = stripes[stripes.Count - 2];
			DecalStripe item2 = stripes[stripes.Count - 1];
			item2.CopyVertex(item, item.vertexCount - 2);
			item2.CopyVertex(item, item.vertexCount - 1);
		}
		DecalStripe              item3 = stripes[stripes.Count - 1];
		item3.Update(position, normal, rotation);
		float num = 1f;
		if (!isGhostOffset && featureMapModulator != null) num = featureMapModulator.Intensity;
		float num2 = 1f;
		// The blender's alpha is used only when it has a Target; otherwise the tracks stay fully
		// opaque before the per-side factors.
		if (!isGhostOffset && ((bool)ghostAlphaBlender && ghostAlphaBlender.Target != null)) num2 = ghostAlphaBlender.Alpha;
		// Intensity 0.5 gives grey 127. An alpha of 0.5 with AlphaLeft 1 gives a left alpha of
		// 127.
		byte             num3= (byte) (255f * num);
		Color32 col = new Color32(num3, num3, num3, (byte) (num2 * AlphaLeft * 255f));
		Color32 color = new Color32(num3, num3, num3, (byte) (num2 * AlphaRight * 255f));
		item3.SetVertexColor(item3.vertexCount - 2, col);
		item3.SetVertexColor(item3.vertexCount - 1, color);
	}

	private float                    RemoveLastSegment(DecalMesh2 stripe) {
		// Each segment is two vertices and six indices. The check leaves at least one vertex pair,
		// so a stripe always keeps its start edge.
		if (stripe.vertexCount - 2 > 0 && stripe.indexCount - 6 > 0) {
			// The last vertex is read before and after shrinking the counts, so the return value
			// is the squared length of the removed segment.
			Vector3 v_1 = stripe.GetVertices()[stripe.vertexCount - 1];
			stripe.vertexCount -= 2;
			stripe.indexCount -= 6;
			Vector3 v_2 = stripe.GetVertices()[stripe.vertexCount - 1];
			return (v_2 - v_1).sqrMagnitude;
		}
		return 0f;
	}

}
