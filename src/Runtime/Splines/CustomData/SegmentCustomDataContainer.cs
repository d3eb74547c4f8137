/*
 * Computes one segment's custom data. CollectData empties DataCategories and stops if the segment
 * is undefined. Otherwise it evaluates each BaseCustomData on control point A against the same
 * type on point B at every subdivision T, keyed by type, so a second component of one type
 * replaces the first. DrawGizmos draws each value as an upward ray at its subdivision point. The
 * values change only when CollectData runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Runtime.Splines.CustomData {

    // The custom data of one segment: per data type, the data of its first control point and the values at
    // each subdivision point.
    public class SegmentCustomDataContainer {

        public class DataCategory {
            public BaseCustomData PointA;
            public List<BaseCustomData.InterpolatedData> Values = new List<BaseCustomData.InterpolatedData> ();
        }

        public Dictionary<Type, DataCategory> DataCategories = new Dictionary<Type, DataCategory> ();

        private SegmentSetup mSegment;

        public SegmentCustomDataContainer (SegmentSetup segment) {
            mSegment = segment;
        }

        public void CollectData () {
            DataCategories.Clear ();
            if (!mSegment.IsDefined ()) return;

            foreach (var dataA in mSegment.ControlPointA.GetComponents<BaseCustomData> ()) {
                // Where point B lacks this type, A is passed as both ends, so the base Evaluate
                // gives A's value at every subdivision.
                var dataB = mSegment.ControlPointB.GetComponent (dataA.GetType ()) as BaseCustomData;
                var category = new DataCategory { PointA = dataA };
                foreach (var subDiv in mSegment.SubdivPositions)
                    category.Values.Add (dataA.Evaluate (subDiv.T, dataB != null ? dataB : dataA));
                DataCategories[dataA.GetType ()] = category;
            }
        }

        public void DrawGizmos () {
            foreach (var category in DataCategories.Values) {
                for (int i = 0; i < category.Values.Count && i < mSegment.SubdivPositions.Count; i++)
                    Gizmos.DrawRay (mSegment.SubdivPositions[i].Point, Vector3.up * category.Values[i].Value);
            }
        }
    }
}
