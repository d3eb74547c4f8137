/*
 * Builds ski-lift ropes and gondolas from the tower configs found under this object's children.
 * CollectTowers, run in Awake, fixes the tower order that every other method walks. Each rope span
 * runs from one tower's end handles to the next tower's start handles as a cubic Bezier curve that
 * CalculateControlHandlePositions sags. RebuildRopes turns each span into a triangular tube mesh,
 * and gizmos preview the same curves. PlaceGondolas measures the whole path before spawning
 * gondolas at fixed spacing, because the distance lookups read the span lengths that the measuring
 * step stores.
 */
using System.Collections.Generic;
using Runtime;
using Runtime.Splines;
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLift")]
[ExecuteInEditMode]
[ObfuscatorSkipMonoBehaviour]
public class SkiLift : MonoBehaviour
{
	/// <summary>
	/// One tower in lift order: Tower is the scanned direct child and Config the first tower config
	/// on it or below it. LeftLength and RightLength hold the length of the span to the next tower;
	/// they are filled when lengths are accumulated, and they stay 0 on the last tower.
	/// </summary>
	public class TowerEntry {
		public Transform Tower;
		public SkiLiftTowerConfig Config;

		public float LeftLength;
		public float RightLength;
	}

	public bool AutoUpdateMesh;
	
	/// <summary>
	/// Scales how far the control handles drop: 0 gives a straight rope, larger values more sag,
	/// negative values lift the rope.
	/// </summary>
	public float LeftRopeLooseness = 1;
	public float RightRopeLooseness = 1;

	public float RopeRadius = 0.1f;
	/// <summary>
	/// Each span gets StepsPerCurve + 1 mesh rings and is measured with StepsPerCurve chords.
	/// </summary>
	public int StepsPerCurve = 10;

	public GameObject GondolaRef;
	public float GondolaDistance = 10;

	public Material RopeMaterial;
	
	/// <summary>
	/// Null until CollectTowers runs; the gizmo, rebuild and gondola methods return early on null.
	/// </summary>
	private TowerEntry[] m_towerConfigs;
	private GameObject[] m_ropeMeshes;

	public void Awake()
	{
		CollectTowers();
	}

	public void Update()
	{
	}

	void OnDrawGizmos()
	{
		if (m_towerConfigs == null) return;

		// Pairs tower i-1 with tower i; fewer than two towers draw nothing.
		for (int i = 1; i < m_towerConfigs.Length; i++)
		{
			Vector3 leftEnd = m_towerConfigs[i-1].Config.LeftEndRopeHandleWorld;
			Vector3 rightEnd = m_towerConfigs[i-1].Config.RightEndRopeHandleWorld;
			Vector3 leftStart = m_towerConfigs[i].Config.LeftStartRopeHandleWorld;
			Vector3 rightStart = m_towerConfigs[i].Config.RightStartRopeHandleWorld;
			
			DrawRopeCurve(leftEnd, leftStart, LeftRopeLooseness);
			DrawRopeCurve(rightEnd, rightStart, RightRopeLooseness);
		}
	}

	/// <summary>
	/// Draws the span as yellow gizmo lines, sampling the curve in 0.1 steps.
	/// </summary>
	public void DrawRopeCurve(Vector3 start, Vector3 end, float ropeLoose)
	{
		Vector3 startC, endC;
		CalculateControlHandlePositions(start, end, out startC, out endC, ropeLoose);

		//draw preview line
		float step = 0.1f;
		float pos = 0;

		Vector3 prevPoint = Bezier.CubicInterpolation(start, startC, endC, end, 0);
		while (pos <= 1)
		{
			pos += step;


			//draw parabola
			Vector3 point = Bezier.CubicInterpolation(start, startC, endC, end, Mathf.Clamp01(pos));

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(prevPoint, point);
			prevPoint = point;
			
			// Accumulated 0.1 steps need not land exactly on 1. Clamp01 pins an overshooting
			// sample to the end point, and this return stops after the first sample taken past 1.
			if (pos > 1) return;
		}
	}


	/// <summary>
	/// Puts both inner control points a third of the way in from each end, then lowers them by a
	/// third of the span length times looseness times 0.1. Example: ends 30 apart with looseness 1
	/// give an offset of 10, so each handle drops 1 unit.
	/// </summary>
	private void CalculateControlHandlePositions(Vector3 start, Vector3 end, out Vector3 startC, out Vector3 endC, float ropeLoose)
	{

		Vector3 diff = end - start;

		//calculate original positions for looseness
		startC = start + diff * 0.33f;
		endC = end - diff * 0.33f;

		//move apart
		if (ropeLoose != 0)
		{

			//vertical offset
			//calculate control handle offset 
			float offset = diff.magnitude / 3;

			//apply offset
			//adjust with looseness
			startC.y -= offset * (ropeLoose*0.1f); 
			endC.y -= offset * (ropeLoose*0.1f); 
		}
	}

	/// <summary>
	/// Scans direct children only, in sibling order, and that order becomes the tower order.
	/// GetComponentInChildren also checks the child itself, so a child with no config is skipped
	/// and a child with several configs gives one entry.
	/// </summary>
	public void CollectTowers()
	{
		List<TowerEntry> towerConfigList = new List<TowerEntry>();

		//iterate all child objects
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);

			//find SkiLiftTowerConfig and save it to the list
			SkiLiftTowerConfig config = child.gameObject.GetComponentInChildren<SkiLiftTowerConfig>();
			if (config == null) continue;

			towerConfigList.Add(new TowerEntry(){Tower = child,Config = config});
		}

		m_towerConfigs = towerConfigList.ToArray();
	}
	
	/// <summary>
	/// Builds a new mesh from the lists and destroys the previously assigned shared mesh. A
	/// MeshFilter and a MeshRenderer are added when missing.
	/// </summary>
	public void ApplyRopeMesh(string name, GameObject go, List<Vector3> vertices, List<Vector3> normals, List<Vector2> UVs, List<int> triangles) {
		Mesh mesh = new Mesh();
		mesh.name = name;

		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		if (meshFilter == null) meshFilter = go.AddComponent<MeshFilter>();
		
		if (meshFilter.sharedMesh != null)
		{
			Destroy(meshFilter.sharedMesh);
		}

		meshFilter.sharedMesh = mesh;

		// Vertices are set first because Unity rejects uv and normal arrays whose length differs
		// from the vertex count, and triangle indices past it.
		mesh.vertices = vertices.ToArray();
		mesh.uv = UVs.ToArray();
		mesh.normals = normals.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
		mesh.Optimize();

		MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
		if (meshRenderer == null) meshRenderer = go.AddComponent<MeshRenderer>();

		meshRenderer.sharedMaterial = RopeMaterial;
	}

	/// <summary>
	/// Joins consecutive three-vertex rings into a triangular tube: ring k uses indices
	/// startIndex+3k to startIndex+3k+2, and each adjacent pair of rings gets six triangles, two
	/// per side. Example: 36 vertices give 12 rings, 11 pairs and 66 triangles. The tube ends stay
	/// open.
	/// </summary>
	public void AddRopeTriangles(List<int> triangles, int numVertices, int startIndex = 0)
	{
		// numVertices / 3 - 1 is the number of ring pairs; fewer than six vertices add nothing.
		for (int i = 0; i < numVertices / 3 - 1; i++)
		{
			int vertexIndex = i * 3 + startIndex;

			triangles.Add(vertexIndex);
			triangles.Add(vertexIndex + 3);
			triangles.Add(vertexIndex + 1);

			triangles.Add(vertexIndex + 1);
			triangles.Add(vertexIndex + 3);
			triangles.Add(vertexIndex + 4);

			triangles.Add(vertexIndex + 2);
			triangles.Add(vertexIndex + 1);
			triangles.Add(vertexIndex + 5);

			triangles.Add(vertexIndex + 5);
			triangles.Add(vertexIndex + 1);
			triangles.Add(vertexIndex + 4);

			triangles.Add(vertexIndex);
			triangles.Add(vertexIndex + 2);
			triangles.Add(vertexIndex + 3);

			triangles.Add(vertexIndex + 3);
			triangles.Add(vertexIndex + 2);
			triangles.Add(vertexIndex + 5);
		}
	}

	/// <summary>
	/// Adds three vertices around pos at 0, 120 and 240 degrees, in the plane perpendicular to dir,
	/// using dir × up and its cross with dir as the basis. The normals are those outward offsets.
	/// When dir is parallel to up, all three vertices land on pos.
	/// </summary>
	public void AddRingVertices(float radius, Vector3 pos, Vector3 dir, List<Vector3> vertices, List<Vector3> normals)
	{
		Vector3 temp = Vector3.Cross(dir, Vector3.up);
		Vector3 right = Vector3.Cross(temp, dir);
		Vector3 up = right * Mathf.Cos(0 * Mathf.PI * 2 / 3f) + temp * Mathf.Sin(0 * Mathf.PI * 2 / 3f);
		Vector3 left = right * Mathf.Cos(1 * Mathf.PI * 2 / 3f) + temp * Mathf.Sin(1 * Mathf.PI * 2 / 3f);
		Vector3 out_ = right * Mathf.Cos(2 * Mathf.PI * 2 / 3f) + temp * Mathf.Sin(2 * Mathf.PI * 2 / 3f);

		Vector3 upPos = pos + up * radius;
		Vector3 leftPos = pos + left * radius;
		Vector3 downPos = pos + out_ * radius;

		vertices.Add(upPos);
		vertices.Add(leftPos);
		vertices.Add(downPos);

		normals.Add(up);
		normals.Add(left);
		normals.Add(out_);
	}

	/// <summary>
	/// Adds one extra ring at endExtended, facing along end to endExtended, so the tube continues
	/// past end. Each call adds StepsPerCurve + 2 rings, which is 36 vertices at the default 10
	/// steps.
	/// </summary>
	public void AddRopeSegmentWithEndCap(Vector3 start, Vector3 end, float ropeLoose, List<Vector3> vertices, List<Vector2> uvCoords, List<Vector3> normals, Vector3 endExtended)
	{
		AddRopeCurveSegment(start, end, ropeLoose, vertices, uvCoords, normals);

		Vector3 extDir = endExtended - end;
		AddRingVertices(RopeRadius, endExtended, extDir.normalized, vertices, normals);

		uvCoords.Add(new Vector2(0.5f, 0));
		uvCoords.Add(new Vector2(0.5f, 0.33f));
		uvCoords.Add(new Vector2(0.5f, 0.66f));
	}
	
	/// <summary>
	/// Samples t from 0 to 1 inclusive and orients each ring by the curve's first derivative, so
	/// the rings stay perpendicular to the rope.
	/// </summary>
	public void AddRopeCurveSegment(Vector3 start, Vector3 end, float ropeLoose, List<Vector3> vertices, List<Vector2> uvCoords, List<Vector3> normals)
	{
		Vector3 startC, endC;
		CalculateControlHandlePositions(start, end, out startC, out endC, ropeLoose);

		//draw rope below coords
		float step = 1f / StepsPerCurve;
		for (int i = 0; i < StepsPerCurve + 1; i++)
		{
			float pos = i * step;

			Vector3 point = Bezier.CubicInterpolation(start, startC, endC, end, Mathf.Clamp01(pos));
			Vector3 derivative = Bezier.CubicFirstDerivative(start, startC, endC, end, Mathf.Clamp01(pos));

			AddRingVertices(RopeRadius, point, derivative.normalized, vertices, normals);

			//add uv coordinates
			if (i % 2 == 0)
			{
				// Rings alternate u = 0 and u = 1, so the texture runs forward across one ring
				// pair and back across the next. v steps around each ring in vertex order.
				uvCoords.Add(new Vector2(0, 0));
				uvCoords.Add(new Vector2(0, 0.33f));
				uvCoords.Add(new Vector2(0, 0.66f));
			}
			else
			{
				uvCoords.Add(new Vector2(1, 0));
				uvCoords.Add(new Vector2(1, 0.33f));
				uvCoords.Add(new Vector2(1, 0.66f));
			}
		}
	}

	/// <summary>
	/// Removes the first direct child named RopeMeshes together with its children.
	/// </summary>
	public void ClearRopeMeshes()
	{
		Transform ropeMeshParent = transform.Find("RopeMeshes");
		if (ropeMeshParent != null)
		{
			DestroyChildren(ropeMeshParent);

			Destroy(ropeMeshParent.gameObject);
		}
	}

	/// <summary>
	/// A parent is removed only if a SkiLiftGondolaConfig is on it or below it, as PlaceGondolas
	/// adds. A same-named object without one is kept.
	/// </summary>
	public void ClearGondolas()
	{
		Transform leftGondolaParent = transform.Find("LeftGondolas");
		if (leftGondolaParent != null && leftGondolaParent.GetComponentInChildren<SkiLiftGondolaConfig>())
		{
			DestroyChildren(leftGondolaParent);

			Destroy(leftGondolaParent.gameObject);
		}

		Transform rightGondolaParent = transform.Find("RightGondolas");
		if (rightGondolaParent != null && rightGondolaParent.GetComponentInChildren<SkiLiftGondolaConfig>())
		{
			DestroyChildren(rightGondolaParent);

			Destroy(rightGondolaParent.gameObject);
		}
	}

	/// <summary>
	/// Clears sharedMesh on every MeshFilter, the parent's included, before destroying the
	/// children; the meshes are only detached, not destroyed.
	/// </summary>
	public void DestroyChildren(Transform parent)
	{
		//detach meshes first
		foreach (MeshFilter mf in parent.GetComponentsInChildren<MeshFilter>())
			mf.sharedMesh = null;
		
		//start from the last to cause less reindexing
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);

			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Makes one mesh object per span, named after the later tower and holding both ropes, under a
	/// fresh RopeMeshes parent.
	/// </summary>
	public void RebuildRopes()
	{
		if (m_towerConfigs == null) return;

		ClearRopeMeshes();
		GameObject ropeMeshParent = new GameObject();
		ropeMeshParent.name = "RopeMeshes";

		ropeMeshParent.transform.parent = transform;
		ropeMeshParent.transform.position = transform.position;
		ropeMeshParent.transform.rotation = transform.rotation;
		
		for (int i = 1; i < m_towerConfigs.Length; i++)
		{
			GameObject meshGo = new GameObject();
			meshGo.name = m_towerConfigs[i].Tower.name + "Mesh";

			meshGo.transform.parent = ropeMeshParent.transform;
			// Each mesh object takes this object's pose, and the handles are converted into its
			// local space, so the vertices are local.
			meshGo.transform.position = transform.position;
			meshGo.transform.rotation = transform.rotation;
			
			//save positions in mesh local space
			Vector3 LeftEndRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i - 1].Config.LeftEndRopeHandleWorld);
			Vector3 LeftStartRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i].Config.LeftStartRopeHandleWorld);
			Vector3 RightEndRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i - 1].Config.RightEndRopeHandleWorld);
			Vector3 RightStartRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i].Config.RightStartRopeHandleWorld);
			// The extended handles are tower i's own end handles, so each rope also runs through
			// tower i.
			Vector3 LeftExtendedRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i].Config.LeftEndRopeHandleWorld);
			Vector3 RightExtendedRopeHandle = meshGo.transform.InverseTransformPoint(m_towerConfigs[i].Config.RightEndRopeHandleWorld);

			//create ropes
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvCoords = new List<Vector2>();
			List<Vector3> vertexNormals = new List<Vector3>();

			AddRopeSegmentWithEndCap(LeftEndRopeHandle, LeftStartRopeHandle, LeftRopeLooseness,
				vertices, uvCoords, vertexNormals, LeftExtendedRopeHandle);
			AddRopeSegmentWithEndCap(RightEndRopeHandle, RightStartRopeHandle, RightRopeLooseness,
				vertices, uvCoords, vertexNormals, RightExtendedRopeHandle);

			//add triangles
			List<int> triangles = new List<int>();
			// Both ropes add the same number of vertices, so the list splits in half. With 10
			// steps, the left rope takes indices 0 to 35 and the right rope 36 to 71.
			AddRopeTriangles(triangles, vertices.Count/2, 0);
			AddRopeTriangles(triangles, vertices.Count/2, vertices.Count/2);

			//combine meshes
			string name = m_towerConfigs[i].Tower.name + "Mesh";
			ApplyRopeMesh(name, meshGo, vertices, vertexNormals, uvCoords, triangles);
		}
	}
	
	/// <summary>
	/// Needs CollectTowers to have run and a GondolaRef to be set. Lengths are measured first
	/// because the lookups below read the stored span lengths.
	/// </summary>
	public void PlaceGondolas()
	{
		if (m_towerConfigs == null) return;
		if (GondolaRef == null) return;
		
	    float leftDist = 0;
		float rightDist = 0;
		
		//calculate total distances
		AccumulateRopeLengths(ref leftDist, ref rightDist);

		ClearGondolas();

		float pos = 0;

		GameObject leftGondolaParent = new GameObject();
		leftGondolaParent.transform.parent = transform;

		leftGondolaParent.name = "LeftGondolas";
		leftGondolaParent.AddComponent<SkiLiftGondolaConfig>();


		GameObject rightGondolaParent = new GameObject();
		rightGondolaParent.transform.parent = transform;

		rightGondolaParent.name = "RightGondolas";
		rightGondolaParent.AddComponent<SkiLiftGondolaConfig>();


		int i = 0;
		// Both sides use the same distances, bounded by the left total. Example: leftDist 95 with
		// spacing 10 places gondolas at 0, 10, …, 90, ten per side.
		while (pos < leftDist)
		{
			Vector3 dir = Vector3.zero;
			Vector3 pos3d = GetLeftPointAtDistance(pos, ref dir);
			// The reversed direction makes the two sides face opposite ways.
			SpawnGondola("LeftGondola", pos3d, -dir, leftGondolaParent.transform);

			pos3d = GetRightPointAtDistance(pos, ref dir);
			SpawnGondola("RightGondola", pos3d, dir, rightGondolaParent.transform);
			i++;

			pos += GondolaDistance;
		}
	}

	/// <summary>
	/// Faces up × (dir × up), which is dir with its vertical part removed, so the gondola follows
	/// the rope's horizontal heading and stays upright.
	/// </summary>
	public void SpawnGondola(string name, Vector3 pos, Vector3 dir, Transform parent)
	{
		GameObject gondola = Instantiate(GondolaRef) as GameObject;
		if (gondola != null)
		{
			gondola.name = name;
			gondola.transform.parent = parent;
			gondola.transform.position = pos;

			Vector3 temp = Vector3.Cross(dir, Vector3.up);
			gondola.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, temp));
		}
	}

	/// <summary>
	/// Walks tower 0's straight section, then the span to tower 1, and so on, until pos falls
	/// inside one piece. Example: a 0.7 tower section and a 20-unit span with pos 10 give span
	/// fraction (10 - 0.7) / 20 = 0.465, which is used as the curve parameter.
	/// </summary>
	public Vector3 GetLeftPointAtDistance(float pos, ref Vector3 dir)
	{
		float prevDist = 0;
		for (int i = 0; i < m_towerConfigs.Length - 1; i++)
		{
			Vector3 posA = m_towerConfigs[i].Config.LeftEndRopeHandleWorld;
			Vector3 posB = m_towerConfigs[i + 1].Config.LeftStartRopeHandleWorld;
			float towerDistance = m_towerConfigs[i].Config.LeftRopeLength();
			float ropeDistance = m_towerConfigs[i].LeftLength;

			if (prevDist + towerDistance >= pos)
			{
				return m_towerConfigs[i].Config.GetLeftPointAtDistance(pos - prevDist, ref dir);
			}

			prevDist += towerDistance;

			if (prevDist + ropeDistance >= pos)
			{
				return EvaluateRopeCurve(posA, posB, LeftRopeLooseness, (pos - prevDist) / ropeDistance, ref dir);
			}

			prevDist += ropeDistance;
		}

		// Past the path's end, or with a single tower, returns the last tower's left start handle
		// and leaves dir unchanged.
		return m_towerConfigs[m_towerConfigs.Length - 1].Config.LeftStartRopeHandleWorld;
	}

	/// <summary>
	/// Mirrors the left lookup using the right handles and RightLength.
	/// </summary>
	public Vector3 GetRightPointAtDistance(float pos, ref Vector3 dir)
	{
		float prevDist = 0;
		for (int i = 0; i < m_towerConfigs.Length - 1; i++)
		{
			Vector3 posA = m_towerConfigs[i].Config.RightEndRopeHandleWorld;
			Vector3 posB = m_towerConfigs[i + 1].Config.RightStartRopeHandleWorld;
			float towerDistance = m_towerConfigs[i].Config.RightRopeLength();
			float ropeDistance = m_towerConfigs[i].RightLength;

			if (prevDist + towerDistance >= pos)
			{
				return m_towerConfigs[i].Config.GetRightPointAtDistance(pos - prevDist, ref dir);
			}

			prevDist += towerDistance;

			if (prevDist + ropeDistance >= pos)
			{
				return EvaluateRopeCurve(posA, posB, RightRopeLooseness, (pos - prevDist) / ropeDistance, ref dir);
			}

			prevDist += ropeDistance;
		}

		return m_towerConfigs[m_towerConfigs.Length - 1].Config.RightStartRopeHandleWorld;
	}
	
	/// <summary>
	/// Samples the curve used for meshes and gizmos; dir receives the unnormalized derivative
	/// there.
	/// </summary>
	public Vector3 EvaluateRopeCurve(Vector3 start, Vector3 end, float ropeLoose, float pos, ref Vector3 dir)
	{
		Vector3 startC, endC;
		CalculateControlHandlePositions(start, end, out startC, out endC, ropeLoose);

		dir = Bezier.CubicFirstDerivative(start, startC, endC, end, Mathf.Clamp01(pos));
		
		return Bezier.CubicInterpolation(start, startC, endC, end, Mathf.Clamp01(pos));
	}

	/// <summary>
	/// Adds to the values passed in, so callers start them at zero. For every tower except the
	/// last, it stores the next span's length and adds the tower's section plus that span, in the
	/// order the lookups walk.
	/// </summary>
	public void AccumulateRopeLengths(ref float leftDist, ref float rightDist)
	{
		for (int i = 1; i < m_towerConfigs.Length; i++)
		{
			Vector3 leftEnd = m_towerConfigs[i - 1].Config.LeftEndRopeHandleWorld;
			Vector3 leftStart = m_towerConfigs[i].Config.LeftStartRopeHandleWorld;
			Vector3 rightEnd = m_towerConfigs[i - 1].Config.RightEndRopeHandleWorld;
			Vector3 rightStart = m_towerConfigs[i].Config.RightStartRopeHandleWorld;

			//calculate SkiLift dimensions
			m_towerConfigs[i - 1].LeftLength = MeasureCurveLength(leftEnd, leftStart, LeftRopeLooseness);
			m_towerConfigs[i - 1].RightLength = MeasureCurveLength(rightEnd, rightStart, RightRopeLooseness);

			leftDist += m_towerConfigs[i-1].Config.LeftRopeLength();
			rightDist += m_towerConfigs[i-1].Config.RightRopeLength();

			leftDist += m_towerConfigs[i - 1].LeftLength;
			rightDist += m_towerConfigs[i - 1].RightLength;
		}
	}

	/// <summary>
	/// Sums StepsPerCurve chord lengths; the sum never exceeds the true curve length and nears it
	/// as steps grow.
	/// </summary>
	public float MeasureCurveLength(Vector3 start, Vector3 end, float ropeLoose)
	{
		Vector3 startC, endC;
		CalculateControlHandlePositions(start, end, out startC, out endC, ropeLoose);

		//estimate rope length
		float ropeLength = 0;

		float step = 1f / StepsPerCurve;


		Vector3 prevPoint = Bezier.CubicInterpolation(start, startC, endC, end, Mathf.Clamp01(0));

		for (int i = 1; i < StepsPerCurve + 1; i++)
		{
			float pos = i * step;

			Vector3 point = Bezier.CubicInterpolation(start, startC, endC, end, Mathf.Clamp01(pos));

			//estimate distance
			ropeLength += (point - prevPoint).magnitude;
			prevPoint = point;
		}

		return ropeLength;
	}
}
