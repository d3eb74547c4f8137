using UnityEngine;

namespace Runtime.Splines.CustomData {

    // A value that a control point carries along the spline (a width, a speed...). Each segment keeps it at its
    // subdivision points, blended from the values at its two control points.
    public class BaseCustomData : MonoBehaviour {

        public class InterpolatedData {
            public InterpolatedData (float value) {
                Value = value;
            }

            public float Value;
        }

        public float Value;

        // value at parameter t of a segment whose other control point carries 'other'
        public virtual InterpolatedData Evaluate (float t, BaseCustomData other) {
            return new InterpolatedData (Mathf.Lerp (Value, other.Value, t));
        }

        public virtual InterpolatedData GetInterpolated (float t, InterpolatedData a, InterpolatedData b, SplineSetup spline, SegmentSetup segment) {
            return new InterpolatedData (Mathf.Lerp (a.Value, b.Value, t));
        }
    }
}
