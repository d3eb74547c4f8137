/*
 * Represents one cubic Bezier segment between two control points and approximates it with an
 * adaptively subdivided polyline. Subdivide samples the curve, whose points come from the control
 * points' transforms and local handles, and records ordered points with their curve parameter and
 * accumulated length. ArcLength, the constant-speed mapping, custom data interpolation and
 * closest-point search all read that list. SetControlPoint and Update keep the two-way link with
 * ControlPointSetup, where control point A sees this segment as its post segment and B as its pre
 * segment.
 */
using System.Collections.Generic;
using Runtime.Splines.CustomData;
using UnityEngine;

namespace Runtime.Splines {

    [AddComponentMenu("Bratenor/Splines/SegmentSetup")]
    [ExecuteInEditMode]
    public class SegmentSetup : MonoBehaviour {

        public const int NUM_CONTROL_POINTS = 2;
        public const int CONTROL_POINT_A = 0;
        public const int CONTROL_POINT_B = 1;

        /// <summary>
        /// Number of equal parameter steps Subdivide uses to test whether an interval is straight
        /// enough.
        /// </summary>
        public const int SUBDIV_STEPS = 3;
        public const float DEFAULT_SUBDIV_ERROR = 0.002f;

        public const float SUBDIV_POINT_SIZE = 0.05f;
        public static readonly Color SPLINE_COLOR = new Color (0.7f, 0.7f, 0.8f);
        public static readonly Vector3 SUBDIV_POINT_SIZE_VEC3 = new Vector3 (SUBDIV_POINT_SIZE, SUBDIV_POINT_SIZE, SUBDIV_POINT_SIZE);

        public ControlPointSetup ControlPointA {
            get { return mControlPoints[CONTROL_POINT_A]; }
            set { SetControlPoint (CONTROL_POINT_A, value); }
        }

        public ControlPointSetup ControlPointB {
            get { return mControlPoints[CONTROL_POINT_B]; }
            set { SetControlPoint (CONTROL_POINT_B, value); }
        }

        /// <summary>
        /// Length accumulated up to the last subdivision point, i.e. the polyline length; 0 until
        /// Subdivide has produced points.
        /// </summary>
        public float ArcLength {
            get {
                if (SubdivPositions.Count == 0) return 0.0f;
                return SubdivPositions[SubdivPositions.Count - 1].LengthTillPoint;
            }
        }

        [SerializeField]
        private ControlPointSetup[] mControlPoints = new ControlPointSetup[NUM_CONTROL_POINTS];
        public Material SubDivPreviewMaterial;
        public float SubDivisionErrorMultiplier = 1.0f;

        /// <summary>
        /// Ordered by increasing T and LengthTillPoint, with the first entry at t=0 and length 0;
        /// rebuilt from scratch by each Subdivide.
        /// </summary>
        public List<SubdivPosition> SubdivPositions = new List<SubdivPosition> ();
        public SegmentCustomDataContainer CustomData { get; private set; }
        private Mesh mCubeMesh;

        /// <summary>
        /// modCp maps this segment's slot to the opposite slot on the control point: slot A (0)
        /// becomes the point's post segment (1), slot B (1) its pre segment (0). Mismatched links
        /// only log a warning; the old point is still detached and the new one still attached,
        /// overwriting any segment it already held.
        /// </summary>
        public void SetControlPoint (int whichCp, ControlPointSetup controlPoint) {
            var oldCp = mControlPoints[whichCp];
            var newCp = controlPoint;

            mControlPoints[whichCp] = controlPoint;

            var modCp = (whichCp + 1) % NUM_CONTROL_POINTS;

            if (oldCp != null) {
                if (oldCp.GetSegment (modCp) != this)
                    Debug.LogWarning ("ControlPoint '" + oldCp.name + "' has different associated segment '" + oldCp.GetSegment (modCp) + "'! Possible inconsistency in ControlPointSetup<->SegmentSetup connection!");
                oldCp.SetSegment (modCp, null);
            }

            if (newCp != null) {
                if (newCp.GetSegment (modCp) != null)
                    Debug.LogWarning ("ControlPoint '" + newCp.name + "' already has a segment (" + newCp.GetSegment (modCp).name + ") attached! Possible inconsistency in ControlPointSetup<->SegmentSetup connection!");
                newCp.SetSegment (modCp, this);
            }

        }

        public ControlPointSetup GetControlPoint (int whichCp) { return mControlPoints[whichCp]; }

        public void OnDrawGizmos () {
            if (!IsDefined ()) return;

            Gizmos.color = SPLINE_COLOR;

            // Subdivides lazily so the drawing below has at least the start point at index 0.
            if (SubdivPositions.Count == 0)
                Subdivide ();

            Gizmos.DrawCube (SubdivPositions[0].Point, SUBDIV_POINT_SIZE_VEC3);

            for (int i = 1; i < SubdivPositions.Count; i++) {
                var pointA = SubdivPositions[i - 1].Point;
                var pointB = SubdivPositions[i].Point;

                Gizmos.DrawLine (pointA, pointB);
                // With a preview material, the cube mesh made in Awake is drawn at each point
                // through the immediate-mode API; otherwise a gizmo cube is drawn.
                if (SubDivPreviewMaterial != null) {
                    SubDivPreviewMaterial.SetPass (0);
                    Graphics.DrawMeshNow (mCubeMesh, SubdivPositions[i].Point, Quaternion.identity);
                } else {
                    Gizmos.DrawCube (SubdivPositions[i].Point, SUBDIV_POINT_SIZE_VEC3);
                }
            }

            if (CustomData != null) CustomData.DrawGizmos ();
        }

        public bool IsDefined () {
            return ControlPointA != null && ControlPointB != null;
        }

        /// <summary>
        /// Control point A's position and its handle B, then control point B's handle A and
        /// position, form the cubic; handles are local offsets turned into world points by each
        /// point's transform.
        /// </summary>
        public Vector3 GetPosition (float t) {
            var p0 = ControlPointA.transform.position;
            var p1 = ControlPointA.transform.TransformPoint (mControlPoints[CONTROL_POINT_A].HandleB);
            var p2 = ControlPointB.transform.TransformPoint (mControlPoints[CONTROL_POINT_B].HandleA);
            var p3 = ControlPointB.transform.position;

            return Bezier.CubicInterpolation (p0, p1, p2, p3, t);
        }

        public Vector3 GetVelocity (float t) {
            var p0 = ControlPointA.transform.position;
            var p1 = ControlPointA.transform.TransformPoint (mControlPoints[CONTROL_POINT_A].HandleB);
            var p2 = ControlPointB.transform.TransformPoint (mControlPoints[CONTROL_POINT_B].HandleA);
            var p3 = ControlPointB.transform.position;

            return Bezier.CubicFirstDerivative (p0, p1, p2, p3, t);
        }

        /// <summary>
        /// Moves along the subdivision polyline rather than the exact curve. t is turned into a
        /// piece index and fraction by arc length, and the result is linearly interpolated between
        /// that piece's endpoints. Returns zero when no piece is found, e.g. before subdivision or
        /// when t exceeds 1.
        /// </summary>
        public Vector3 GetPositionConstantSpeed (float t) {
            int subDivIndex;
            float subdivT;
            MapParametricToConstantSpeed (out subDivIndex, out subdivT, t);
            if (subDivIndex <= 0)
                return Vector3.zero;

            var vec = SubdivPositions[subDivIndex].Point - SubdivPositions[subDivIndex - 1].Point;

            return SubdivPositions[subDivIndex - 1].Point + vec * subdivT;
        }

        /// <summary>
        /// Converts the arc-length fraction to a Bezier parameter and returns the curve derivative
        /// there, so its magnitude still varies along the segment.
        /// </summary>
        public Vector3 GetVelocityConstantSpeed (float t) {
            var parametricT = MapParametricToConstantSpeed (t);
            return GetVelocity (parametricT);
        }

        /// <summary>
        /// Uses the same piece index and fraction as GetPositionConstantSpeed and blends the values
        /// stored for the piece's two end points through the category's PointA entry.
        /// </summary>
        public BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed (System.Type type, float t, SplineSetup ownerSpline) {
            int subDivIndex;
            float subdivT;
            MapParametricToConstantSpeed (out subDivIndex, out subdivT, t);
            if (subDivIndex <= 0)
                return null;

            if (CustomData.DataCategories.ContainsKey (type))
                return CustomData.DataCategories[type].PointA.GetInterpolated (subdivT, CustomData.DataCategories[type].Values[subDivIndex - 1], CustomData.DataCategories[type].Values[subDivIndex], ownerSpline, this);

            return null;
        }

        /// <summary>
        /// Finds the first subdivision point whose accumulated length reaches t times the arc
        /// length, then derives the fraction inside the piece ending there and the matching Bezier
        /// parameter. Example: points at lengths 0, 4, 10 with T 0, 0.3, 1 and t=0.7 give remapped
        /// 7 and first match i=2, so subDivT = 1-(10-7)/6 = 0.5 and the result is 0.3+0.5*0.7 =
        /// 0.65. No match gives index -1, fraction 0 and result 0.
        /// </summary>
        public float MapParametricToConstantSpeed (out int subDivIndex, out float subDivT, float t) {
            // param curve to subdiv
            float remappedT = t * ArcLength;

            for (int i = 1; i < SubdivPositions.Count; i++) {
                if (SubdivPositions[i].LengthTillPoint >= remappedT) {

                    subDivT = 1f - (SubdivPositions[i].LengthTillPoint - remappedT) / SubdivPositions[i].SubDivLength;

                    var tDiff = SubdivPositions[i].T - SubdivPositions[i - 1].T;

                    subDivIndex = i;

                    return SubdivPositions[i - 1].T + (subDivT * tDiff);
                }
            }

            subDivIndex = -1;
            subDivT = 0f;

            return 0f;
        }

        public float MapParametricToConstantSpeed (float t) {
            int subDivIndex;
            float subdivT;

            return MapParametricToConstantSpeed (out subDivIndex, out subdivT, t);
        }

        /// <summary>
        /// Adaptive subdivision with an explicit stack: an interval is accepted when its three
        /// sub-chords sum to within the error of its single chord, otherwise it is halved. The
        /// error is the parent spline's SubdivisionError when one exists, else
        /// DEFAULT_SUBDIV_ERROR, times SubDivisionErrorMultiplier; e.g. 0.002 * 2 = 0.004.
        /// </summary>
        public void Subdivide () {
            SubdivPositions.Clear ();
            // An undefined segment ends with an empty list, so ArcLength reports 0.
            if (!IsDefined ()) {
                return;
            }
            float subDivError = DEFAULT_SUBDIV_ERROR;
            SplineSetup splineSetup = GetComponentInParent<SplineSetup> ();
            if (splineSetup != null)
                subDivError = splineSetup.SubdivisionError;

            subDivError *= SubDivisionErrorMultiplier;

            var subSegments = new Stack<SubSegment> ();

            // push first spine to stack
            SubdivPositions.Add (new SubdivPosition (GetPosition (0), 0, 0, 0));
            float currAccLength = 0;

            subSegments.Push (new SubSegment (0.0f, 1.0f));

            while (subSegments.Count > 0) {
                SubSegment cur = subSegments.Pop (); // SubSegment in [0; 1] parameter space 

                float refLength = GetLinearLength (cur.StartT, cur.EndT); // total dist
                float tDiff = cur.EndT - cur.StartT; // param distance

                // check interrim point errors
                float subDivLength = 0;
                for (int i = 1; i <= SUBDIV_STEPS; i++) {
                    float t0 = (i - 1f) / SUBDIV_STEPS;
                    float t1 = ((float) i) / SUBDIV_STEPS;

                    subDivLength += GetLinearLength (cur.StartT + t0 * tDiff, cur.StartT + t1 * tDiff);
                }

                if (Mathf.Abs (subDivLength - refLength) > subDivError) { // spine doesn't fit good
                    // The second half is pushed before the first so the first half is popped next;
                    // accepted intervals therefore arrive in increasing t, keeping SubdivPositions
                    // sorted.
                    subSegments.Push (new SubSegment (cur.StartT + tDiff / 2f, cur.EndT)); // first update end point of subdiv_segment to mid point
                    subSegments.Push (new SubSegment (cur.StartT, cur.StartT + tDiff / 2f)); // insert new subdiv_segment in front to process next
                } else {
                    // The three-step length is recorded rather than the single chord, because an
                    // inscribed polyline with more vertices is never shorter and lies closer to
                    // the curve length.
                    currAccLength += subDivLength;

                    SubdivPositions.Add (new SubdivPosition (GetPosition (cur.EndT), cur.EndT, currAccLength, subDivLength));
                }
            }
        }

        public struct SubSegment {
            public SubSegment (float start, float end, float length = -1.0f) {
                StartT = start;
                EndT = end;
                Length = length;
            }

            public float StartT;
            public float EndT;
            public float Length;
        }

        /// <summary>
        /// One polyline vertex: its world point, its Bezier parameter T, the length from the
        /// segment start, the length of the piece ending here, and GlobalT, which stays -1 until
        /// SplineSetup.UpdateGlobalT sets it.
        /// </summary>
        public class SubdivPosition {
            public SubdivPosition (Vector3 p, float t, float length, float subDivLength) {
                Point = p;
                T = t;
                LengthTillPoint = length;
                SubDivLength = subDivLength;
                GlobalT = -1f;
            }

            public Vector3 Point;
            public float GlobalT;
            public float T;
            public float LengthTillPoint;
            public float SubDivLength;
        }

        /// <summary>
        /// Straight-line distance between the curve points at two parameters; Subdivide uses it as
        /// chord length.
        /// </summary>
        public float GetLinearLength (float t1, float t2) {
            var p1 = GetPosition (t1);
            var p2 = GetPosition (t2);

            return (p2 - p1).magnitude;
        }

        public void UpdateCustomData () {
            if (CustomData == null)
                CustomData = new SegmentCustomDataContainer (this);

            CustomData.CollectData ();
        }

        /// <summary>
        /// Any previous cube is destroyed before a new one is made, then custom data is gathered
        /// and a preview material loaded from Resources if none is assigned.
        /// </summary>
        public void Awake () {
            if (mCubeMesh != null)
                Destroy (mCubeMesh);
            mCubeMesh = CreateCube (SUBDIV_POINT_SIZE); // create optimized cube once
            UpdateCustomData ();
            if (SubDivPreviewMaterial == null)
                SubDivPreviewMaterial = Resources.Load ("SubDiv.mat", typeof (Material)) as Material;
        }

        public void OnDestroy () {
            if (mCubeMesh != null) {
                Destroy (mCubeMesh);
                mCubeMesh = null;
            }
        }

        /// <summary>
        /// Runs in edit mode too and re-links each control point to this segment whenever its post
        /// or pre slot points elsewhere, without the warnings or unlinking done by SetControlPoint.
        /// </summary>
        public void Update () {
            if (mControlPoints[0] != null && mControlPoints[0].PostSegment != this) {
                // adjust CP-OneSide-Segment connection
                mControlPoints[0].SetSegment (1, this);
            }

            if (mControlPoints[1] != null && mControlPoints[1].PreSegment != this) {
                // adjust CP-OtherSide-Segment connection
                mControlPoints[1].SetSegment (0, this);
            }
        }

        /// <summary>
        /// Builds a cube of the given edge length centred on the origin with 24 vertices, four per
        /// face, so each face gets its own normal and UVs; face k's two triangles use indices 4k to
        /// 4k+3. DontSave keeps the mesh out of saved scenes.
        /// </summary>
        public static Mesh CreateCube (float size) {
            var m = new Mesh ();
            var w = size;
            var h = size;
            var l = size;

            var p0 = new Vector3 (-w * 0.5f, -h * 0.5f, l * 0.5f);
            var p1 = new Vector3 (w * 0.5f, -h * 0.5f, l * 0.5f);
            var p2 = new Vector3 (w * 0.5f, -h * 0.5f, -l * 0.5f);
            var p3 = new Vector3 (-w * 0.5f, -h * 0.5f, -l * 0.5f);
            var p4 = new Vector3 (-w * 0.5f, h * 0.5f, l * 0.5f);
            var p5 = new Vector3 (w * 0.5f, h * 0.5f, l * 0.5f);
            var p6 = new Vector3 (w * 0.5f, h * 0.5f, -l * 0.5f);
            var p7 = new Vector3 (-w * 0.5f, h * 0.5f, -l * 0.5f);

            var vertices = new Vector3[] { p0, p1, p2, p3, p7, p4, p0, p3, p4, p5, p1, p0,
                p6, p7, p3, p2, p5, p6, p2, p1, p7, p6, p5, p4
            };

            var down = Vector3.down;
            var forward = Vector3.forward;
            var back = Vector3.back;
            var left = Vector3.left;
            var right = Vector3.right;
            var up = Vector3.up;

            var normales = new Vector3[] { down, down, down, down, left, left, left, left,
                forward, forward, forward, forward, back, back, back, back, right,
                right, right, right, up, up, up, up
            };

            var uv0 = new Vector2 (0, 0);
            var uv1 = new Vector2 (1, 0);
            var uv2 = new Vector2 (0, 1);
            var uv3 = new Vector2 (1, 1);

            var uvs = new Vector2[] { uv3, uv2, uv0, uv1, uv3, uv2,
                uv0, uv1, uv3, uv2, uv0, uv1, uv3, uv2, uv0, uv1, uv3, uv2,
                uv0, uv1, uv3, uv2, uv0, uv1
            };

            var triangles = new int[] { 3, 1, 0,
                3, 2, 1,
                7, 5, 4,
                7, 6, 5,
                11, 9, 8,
                11, 10, 9,
                15, 13, 12,
                15, 14, 13,
                19, 17, 16,
                19, 18, 17,
                23, 21, 20,
                23, 22, 21
            };

            m.vertices = vertices;
            m.normals = normales;
            m.uv = uvs;
            m.triangles = triangles;
            m.RecalculateBounds ();
            m.Optimize ();
            m.hideFlags = HideFlags.DontSave;
            return m;
        }

        /// <summary>
        /// Checks every polyline piece and keeps the projection with the smallest squared distance.
        /// Its local fraction becomes a Bezier parameter by interpolating the neighbouring T
        /// values. With fewer than two points it returns zero and t=0.
        /// </summary>
        public Vector3 FindClosestPoint (out float t, Vector3 p) {
            var minDist = float.MaxValue;
            var minEntry = Vector3.zero;
            var globalT = 0f;
            for (int i = 1; i < SubdivPositions.Count; i++) {
                float localT;
                var pointOnLine = FindClosestPointOnLine (out localT, p, SubdivPositions[i - 1].Point, SubdivPositions[i].Point);
                var dist = (pointOnLine - p).sqrMagnitude;
                if (dist < minDist) {
                    minDist = dist;
                    minEntry = pointOnLine;
                    var t1 = SubdivPositions[i - 1].T;
                    var t2 = SubdivPositions[i].T;
                    globalT = t1 + ((t2 - t1) * localT);
                }
            }
            t = globalT;

            return minEntry;
        }

        /// <summary>
        /// Projects p onto segment AB and clamps the fraction to [0,1]; e.g. A=(0,0,0), B=(2,0,0),
        /// p=(1,1,0) gives dot 2 / 4 = 0.5 and the point (1,0,0).
        /// </summary>
        public Vector3 FindClosestPointOnLine (out float t, Vector3 p, Vector3 lineA, Vector3 lineB) {
            var relSpaceP = (p - lineA);
            var lineAB = (lineB - lineA);
            var lineABSqrMagnitude = lineAB.sqrMagnitude;
            var dot = Vector3.Dot (relSpaceP, lineAB);
            var clamped = Mathf.Clamp01 (dot / lineABSqrMagnitude);

            t = clamped;
            return lineA + lineAB * clamped;
        }
    }
}
