/*
 * Holds one spline control point: two tangent handles stored in the local space of its transform,
 * a mode linking them, and the segments before and after it. Setting a handle through the setters
 * applies the mode's constraint to the opposite handle, then runs OnTransformChanged. That refresh
 * caches world-space handle positions, resubdivides the attached segments, rebuilds the parent
 * spline's length and global t data, and updates segment custom data. Transform moves are picked
 * up by polling in Update, which also runs in edit mode.
 */
using UnityEngine;

namespace Runtime.Splines {

    [ExecuteInEditMode]
    [AddComponentMenu("Bratenor/Splines/ControlPointSetup")]
    public class ControlPointSetup : MonoBehaviour {

        /// <summary>
        /// FREE leaves the opposite handle alone, ALIGNED points it the other way but keeps its own
        /// length, and MIRRORED makes it the exact negation.
        /// </summary>
        public enum ControlPointMode { FREE, ALIGNED, MIRRORED }

        public const float DEFAULT_HANDLE_LENGTH = 3f;
        public const int NUM_HANDLES = 2;
        public const int NUM_SEGMENTS = 2;
        public const int HANDLE_A = 0;
        public const int HANDLE_B = 1;
        /// <summary>
        /// The pre segment (the one ending here) is shaped by handle A and the post segment (the
        /// one starting here) by handle B, so segment and handle indices coincide.
        /// </summary>
        public const int PRE_SEGMENT = 0;
        public const int POST_SEGMENT = 1;

        public const float HANDLE_SIZE = 0.2f;
        public static readonly Vector3 HANDLE_SIZE_VEC3 = new Vector3 (HANDLE_SIZE, HANDLE_SIZE, HANDLE_SIZE);

        public Vector3 HandleA {
            get { return mHandles[HANDLE_A]; }
            set {
                mHandles[HANDLE_A] = value;
                OnChangedHandle (HANDLE_A);
            }
        }

        public Vector3 HandleB {
            get { return mHandles[HANDLE_B]; }
            set {
                mHandles[HANDLE_B] = value;
                OnChangedHandle (HANDLE_B);
            }
        }

        public SegmentSetup PreSegment {
            get { return Segments[PRE_SEGMENT]; }
            set { SetSegment (PRE_SEGMENT, value); }
        }

        public SegmentSetup PostSegment {
            get { return Segments[POST_SEGMENT]; }
            set { SetSegment (POST_SEGMENT, value); }
        }

        public ControlPointMode Mode = ControlPointMode.FREE;

        [SerializeField]
        private Vector3[] mHandles = new Vector3[NUM_HANDLES] { new Vector3 (-DEFAULT_HANDLE_LENGTH, 0, 0), new Vector3 (DEFAULT_HANDLE_LENGTH, 0, 0) };

        /// <summary>
        /// World-space copy of mHandles, refreshed only by UpdateHandleWorldTransforms and read for
        /// gizmo lines.
        /// </summary>
        [SerializeField]
        private Vector3[] mHandlesWorld = new Vector3[NUM_HANDLES] { new Vector3 (-DEFAULT_HANDLE_LENGTH, 0, 0), new Vector3 (DEFAULT_HANDLE_LENGTH, 0, 0) };

        [SerializeField]
        private SegmentSetup[] Segments = new SegmentSetup[NUM_SEGMENTS];

        public Vector3 GetHandle (int handleIndex) { return mHandles[handleIndex]; }
        public void SetHandle (int handleIndex, Vector3 handlePos) {
            mHandles[handleIndex] = handlePos;
            OnChangedHandle (handleIndex);
        }

        public SegmentSetup GetSegment (int segIndex) { return Segments[segIndex]; }
        public void SetSegment (int segIndex, SegmentSetup segment) {
            Segments[segIndex] = segment;
        }

        public void SetHandlesAndMode (Vector3 a, Vector3 b, ControlPointMode mode) {
            mHandles[0] = a;
            mHandles[1] = b;
            Mode = mode;
            OnTransformChanged ();
        }

        public void OnDrawGizmos () {
            Gizmos.color = Color.yellow;
            Gizmos.DrawCube (transform.position, HANDLE_SIZE_VEC3);

            // A handle line is drawn only when its segment exists and has both control points.
            for (int i = 0; i < NUM_SEGMENTS; i++) {
                var segmentComponent = Segments[i] != null ? Segments[i].GetComponent<SegmentSetup> () : null;
                if (segmentComponent != null && segmentComponent.IsDefined ())
                    Gizmos.DrawLine (transform.position, mHandlesWorld[i]);
            }
        }

        /// <summary>
        /// (handleIndex + 1) % 2 picks the other handle. Example in ALIGNED mode: with B at
        /// (3,0,0), setting A to (0,2,0) moves B to (0,-3,0), so B keeps its length 3 and points
        /// opposite A.
        /// </summary>
        public void OnChangedHandle (int handleIndex) {
            int modHandle = (handleIndex + 1) % NUM_HANDLES;

            Vector3 value = mHandles[handleIndex];
            Vector3 valueAlt = mHandles[modHandle];

            if (Mode == ControlPointMode.MIRRORED) {
                mHandles[modHandle] = -value;
            } else if (Mode == ControlPointMode.ALIGNED) {
                mHandles[modHandle] = (-value).normalized * valueAlt.magnitude;
            }

            OnTransformChanged ();
        }

        public void UpdateHandleWorldTransforms () {
            for (int i = 0; i < NUM_HANDLES; i++) {
                mHandlesWorld[i] = transform.TransformPoint (mHandles[i]);
            }
        }

        /// <summary>
        /// Reshapes existing handles to fit a newly chosen mode. oneSideOrigin averages A and the
        /// negated B; e.g. A=(-3,0,0), B=(1,1,0) gives (-2,-0.5,0), so MIRRORED sets A to that and
        /// B to (2,0.5,0). Each property assignment runs OnChangedHandle, so the full refresh runs
        /// once per handle.
        /// </summary>
        public void OnChangedMode () {
            if (Mode == ControlPointMode.FREE)
                return;

            Vector3 oneSideOrigin = (mHandles[HANDLE_A] + -mHandles[HANDLE_B]) * 0.5f;

            if (Mode == ControlPointMode.ALIGNED) {
                var lengthA = HandleA.magnitude;
                var lengthB = HandleB.magnitude;
                HandleA = oneSideOrigin.normalized * lengthA;
                HandleB = -oneSideOrigin.normalized * lengthB;
            } else if (Mode == ControlPointMode.MIRRORED) {
                HandleA = oneSideOrigin;
                HandleB = -oneSideOrigin;
            }

        }

        public void OnTransformChanged () {
            UpdateHandleWorldTransforms ();
            UpdateSegmentSubdivide ();
            UpdateCustomData ();
        }

        public void UpdateCustomData () {
            foreach (var item in Segments) {
                if (item != null)
                    item.UpdateCustomData ();
            }
        }

        /// <summary>
        /// Resubdividing comes first because each segment's ArcLength is derived from its
        /// subdivision points, which RecalculateLengthInfo and UpdateGlobalT then read.
        /// </summary>
        public void UpdateSegmentSubdivide () {
            foreach (var item in Segments) {
                if (item == null) {
                    continue;
                }
                item.Subdivide ();
            }
            var splineSetup = GetComponentInParent<SplineSetup> ();
            if (splineSetup) {
                splineSetup.RecalculateLengthInfo ();
                splineSetup.UpdateGlobalT ();
            }

        }

        /// <summary>
        /// hasChanged is cleared after handling so the refresh runs once per transform change
        /// rather than every frame.
        /// </summary>
        public void Update () {
            if (transform.hasChanged) {
                OnTransformChanged ();
                transform.hasChanged = false;
            }
        }

    }
}
