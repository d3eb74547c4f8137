/*
 * Chains SegmentSetup components into one spline and maps a spline-wide t in [0,1] onto a segment
 * by arc length. mSegmentAccumLength is a parallel list of running lengths, one entry per segment.
 * It is rebuilt when ControlPointSetup resubdivides or when a lookup finds the two lists differ in
 * size. Position, velocity and custom data queries pick a segment and local fraction, then
 * delegate to that segment's constant-speed methods. Closest-point queries and UpdateGlobalT
 * express segment positions in the same spline-wide t.
 */
using System.Collections.Generic;
using System.Linq;
using Runtime.Splines.CustomData;
using UnityEngine;

namespace Runtime.Splines {

    [AddComponentMenu("Bratenor/Splines/SplineSetup")]
    public class SplineSetup : MonoBehaviour {
        public List<SegmentSetup> Segments = new List<SegmentSetup> ();
        public GameObject ControlPointsGroup;
        [Range (0.0001f, 0.5f)]
        public float SubdivisionError = SegmentSetup.DEFAULT_SUBDIV_ERROR;
        public Material SubDivPreviewMaterial;
        /// <summary>
        /// Sum of current segment lengths, recomputed on each call; it is 0 while the length list
        /// is empty, even if segments exist.
        /// </summary>
        public float ArcLength {
            get {
                if (mSegmentAccumLength.Count == 0)
                    return 0.0f;
                return CalculateTotalArcLength ();
            }
        }
        private List<LengthInfo> mSegmentAccumLength = new List<LengthInfo> ();
        public void ClearSegments () {
            Segments.Clear ();
            mSegmentAccumLength.Clear ();
        }
        /// <summary>
        /// Reads the last running total before appending; while the lists are in step, index
        /// Segments.Count - 1 is that last entry. Example: totals [4] plus a segment of length 6
        /// append (10, 6).
        /// </summary>
        public void AddSegment (SegmentSetup segment) {
            float accumLength = 0f;
            if (mSegmentAccumLength.Count > 0) {
                // fetch last info
                accumLength = mSegmentAccumLength[Segments.Count - 1].AccumulatedLength;
            }
            Segments.Add (segment);
            accumLength += segment.ArcLength;
            mSegmentAccumLength.Add (new LengthInfo (accumLength, segment.ArcLength));
        }
        public float CalculateTotalArcLength () {
            return Segments.Sum (x => x.ArcLength);
        }
        public void RecalculateLengthInfo () {
            mSegmentAccumLength.Clear ();
            float accumLength = 0f;
            foreach (var segment in Segments) {
                accumLength += segment.ArcLength;
                mSegmentAccumLength.Add (new LengthInfo (accumLength, segment.ArcLength));
            }
        }
        /// <summary>
        /// Returns zero when t finds no segment, e.g. t above 1 or an empty spline.
        /// </summary>
        public Vector3 GetPositionConstantSpeed (float t) {
            var segIndex = -1;
            var segT = MapConstantSpeedToSegmentT (out segIndex, t);
            if (segIndex != -1) {
                return Segments[segIndex].GetPositionConstantSpeed (segT);
            }
            return Vector3.zero;
        }
        public Vector3 GetVelocityConstantSpeed (float t) {
            var segIndex = -1;
            var segT = MapConstantSpeedToSegmentT (out segIndex, t);
            if (segIndex != -1) {
                return Segments[segIndex].GetVelocityConstantSpeed (segT);
            }
            return Vector3.zero;
        }
        public BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed<T> (float t) where T : BaseCustomData {
            var segIndex = -1;
            var segT = MapConstantSpeedToSegmentT (out segIndex, t);
            if (segIndex != -1) {
                return Segments[segIndex].GetInterpolatedCustomDataConstantSpeed (typeof (T), segT, this);
            }
            return null;
        }
        public struct LengthInfo {
            public LengthInfo (float accumulatedLength, float segmentLength) {
                AccumulatedLength = accumulatedLength;
                SegmentLength = segmentLength;
            }
            public float AccumulatedLength;
            public float SegmentLength;
        }

        /// <summary>
        /// Example: segment lengths 4 and 6 give totals 4 and 10, and t=0.7 maps to length 7, which
        /// first fits segment 1 with segT = 1 - (10-7)/6 = 0.5. That fraction is again arc-length
        /// based; the segment maps it to its own Bezier parameter.
        /// </summary>
        public float MapConstantSpeedToSegmentT (out int segmentIndex, float t) {
            if (Segments.Count != mSegmentAccumLength.Count) {
                Debug.LogWarning ("Segments list and segment length info list are not same size, recalculating!");
                RecalculateLengthInfo ();
            }

            float remappedT = t * ArcLength;

            for (int i = 0; i < mSegmentAccumLength.Count; i++) {
                if (remappedT <= mSegmentAccumLength[i].AccumulatedLength) {
                    float dist = mSegmentAccumLength[i].AccumulatedLength - remappedT;
                    float segT = 1f - (dist / mSegmentAccumLength[i].SegmentLength);

                    segmentIndex = i;
                    return segT;
                }
            }

            segmentIndex = -1;
            return 0f;
        }

        public Vector3 FindClosestPointOnSpline (Vector3 p) {
            float dummyT;
            return FindClosestPointOnSpline (out dummyT, p);
        }

        public Vector3 FindClosestPointOnSpline (out float t, Vector3 p) {
            int whichSeg;
            return FindClosestPointOnSpline (out t, out whichSeg, p, 0, Segments.Count - 1);
        }

        public Vector3 FindClosestPointOnSpline (out float t, out int whichSeg, Vector3 p) {
            return FindClosestPointOnSpline (out t, out whichSeg, p, 0, Segments.Count - 1);
        }

        public Vector3 FindClosestPointOnSpline (out float t, out int whichSeg, Vector3 p, int searchStart) {
            return FindClosestPointOnSpline (out t, out whichSeg, p, searchStart, Segments.Count - 1);
        }

        /// <summary>
        /// Every overload ends here. The search range is clamped to valid segment indices, and each
        /// segment's polyline closest point is compared by squared distance. The winner's local
        /// Bezier parameter is placed inside that segment's share of spline length; e.g. lengths 4
        /// and 6, segment 1 and localT 0.5 give 0.4 + 0.6*0.5 = 0.7. With no segments, t is 0 and
        /// whichSeg is -1.
        /// </summary>
        public Vector3 FindClosestPointOnSpline (out float t, out int whichSeg, Vector3 p, int searchStart, int searchEnd) {
            if (Segments.Count != mSegmentAccumLength.Count) {
                Debug.LogWarning ("Segments list and segment length info list are not same size, recalculating!");
                RecalculateLengthInfo ();
            }

            searchStart = searchStart >= 0 ? searchStart : 0;
            searchEnd = searchEnd <= Segments.Count - 1 ? searchEnd : Segments.Count - 1;

            var minDist = float.MaxValue;
            var minEntry = Vector3.zero;
            var globalT = 0f;
            var segmentIndex = -1;

            for (var i = searchStart; i <= searchEnd; i++) {
                float localT;
                var pointOnLine = Segments[i].FindClosestPoint (out localT, p);
                var dist = (p - pointOnLine).sqrMagnitude;

                if (dist < minDist) {
                    minDist = dist;
                    minEntry = pointOnLine;

                    var startT = (i > 0 ? mSegmentAccumLength[i - 1].AccumulatedLength : 0f) / ArcLength;
                    var endT = mSegmentAccumLength[i].AccumulatedLength / ArcLength;

                    segmentIndex = i;

                    globalT = startT + (endT - startT) * localT;

                }

            }
            t = globalT;
            whichSeg = segmentIndex;
            return minEntry;
        }

        public void UpdateCustomData () {
            foreach (var item in Segments) {
                item.UpdateCustomData ();
            }
        }

        /// <summary>
        /// Gives each segment a slice of [0,1] proportional to its arc length and maps every
        /// subdivision point's T into that slice; e.g. lengths 4 and 6 give [0,0.4] and [0.4,1], so
        /// T=0.5 in the second becomes 0.7.
        /// </summary>
        public void UpdateGlobalT () {
            float accLength = 0f;

            foreach (var item in Segments) {
                var segLength = item.ArcLength / ArcLength;
                var minT = accLength;
                var maxT = accLength + segLength;

                for (var i = 0; i < item.SubdivPositions.Count; i++) {
                    var subDivItem = item.SubdivPositions[i];
                    subDivItem.GlobalT = minT + ((maxT - minT) * subDivItem.T);
                    item.SubdivPositions[i] = subDivItem;
                }

                accLength = maxT;
            }
        }

        /// <summary>
        /// Setting Mode alone does not move handles, so OnChangedMode is called to reshape the
        /// handles of each control point under ControlPointsGroup.
        /// </summary>
        public void SetAllControlPointModes (ControlPointSetup.ControlPointMode mode) {
            var controlPoints = ControlPointsGroup.GetComponentsInChildren<ControlPointSetup> ();
            foreach (var item in controlPoints) {
                item.Mode = mode;
                item.OnChangedMode ();
            }
        }

    }
}
