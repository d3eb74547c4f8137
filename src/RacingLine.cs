/*
 * Draws a coloured racing line as a chain of decal stripes on the scene's DecalMesh named
 * "RacingLines (DecalMesh)", which Start looks up. SetTargets pushes new start and end points into
 * two interpolators, and UpdateEndpoints samples both at the same alpha and passes them to
 * ExtendStripe. ExtendStripe grows the newest stripe or opens a continuation stripe. Until the
 * mesh is found, AddStripe and ExtendStripe return early, and Reset only clears the list.
 */
using System.Collections.Generic;
using Geometry;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class RacingLine : MonoBehaviour
{
	public Material Material = null;
	public Color    LineColor = new Color(1f, 0f, 0f, 0.5f);
	public float LineWidth = 0.1f;

	private List<DecalStripe> stripes = new List<DecalStripe>();
	private Interpolator      startInterpolator = new Interpolator(true);
	private Interpolator      endInterpolator = new Interpolator(true);

	private DecalMesh         decalMesh = null;

	public void                      AddStripe(bool isLocked = false, bool isContinuation = false) {
		if (decalMesh == null) return;

		int  width    = 50;
		int  length   = 50;
		var  interval = 0.5f;
		var  skiWidth = 10f;
		var  distAway = 2f;
		var  height   = 1f;
		bool flipUVs  = false;
		bool shiftUV  = true;
		bool swapUVs  = false;
		bool wrapUVs  = false;
		var  item     = new DecalStripe(width, length, LineWidth, interval, skiWidth, distAway, height, isContinuation, flipUVs, shiftUV, swapUVs, false, wrapUVs);
		// hasBounds marks a locked stripe, which Reset keeps in the mesh unless resetLocked is
		// true.
		item.hasBounds = isLocked;
		stripes.Add(item);

		decalMesh.AddDecal(item);
	}

	public void                      OnDestroy() {
		Reset();

		decalMesh = null;
	}

	public void                      UpdateEndpoints(float alpha) {
		Vector3 wp_1 = startInterpolator.SamplePosition(alpha).ToVector3();
		Vector3 wp_2 = endInterpolator.SamplePosition(alpha).ToVector3();
		ExtendStripe(wp_1, wp_2);
	}

	public void                      Reset(bool resetLocked = false) {
		if ((decalMesh != null)) {
			using (List<DecalStripe>.Enumerator enumerator = stripes.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					DecalStripe current = enumerator.Current;
					// Locked stripes are left drawn in the mesh, but the Clear below still drops
					// them from the list, so later calls no longer track them.
					if (!current.hasBounds || resetLocked)
						decalMesh.RemoveDecal(current);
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
					// The first DecalMesh with exactly this object name wins; if there is none,
					// decalMesh stays null.
					if (item.gameObject.name.Equals("RacingLines (DecalMesh)")) {
						decalMesh = item;
						break;
					}
				}
			}

			if (decalMesh != null) {
				decalMesh.GetComponent<Renderer>().material = Material;
			}
		}
	}

	public void                      SetTargets(Vector3D start,
	                                   Vector3D end) {
		// Only positions are interpolated, so the rotation is left at its default value.
		DoubleQuaternion rotation = default(DoubleQuaternion);
		startInterpolator.PushPose(start, rotation);
		endInterpolator.PushPose(end, rotation);
	}

	public void                      ExtendStripe(Vector3 start,
	                                   Vector3 end) {
		if (decalMesh == null) return;
		if (stripes.Count == 0)
			AddStripe();
		else if (stripes[stripes.Count - 1].GetVertices()) {
			// The continuation stripe inherits the locked flag of the stripe it follows.
			AddStripe(stripes[stripes.Count - 1].hasBounds, true);
			DecalStripe item  = stripes[stripes.Count - 2];
			DecalStripe item2 = stripes[stripes.Count - 1];
			// The last two vertices of the previous stripe form its end edge; copying them makes
			// the new stripe start where the old one stopped.
			item2.CopyVertex(item, item.vertexCount - 2);
			item2.CopyVertex(item, item.vertexCount - 1);
		}
		DecalStripe              item3 = stripes[stripes.Count - 1];
		item3.Update(start, end);
		Color32 color = LineColor;
		// Only the newest vertex pair, which Update has just placed, gets LineColor.
		item3.SetVertexColor(item3.vertexCount - 2, color);
		item3.SetVertexColor(item3.vertexCount - 1, color);
	}

}
