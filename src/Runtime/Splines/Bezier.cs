/*
 * Evaluates quadratic and cubic Bezier curves and their first derivatives from control points and
 * a curve parameter t, for 3D points and for single floats. SegmentSetup builds a cubic from two
 * control points and their handles and calls the vector cubic pair for position and velocity.
 */
using UnityEngine;

namespace Runtime.Splines {
    public static class Bezier {
        public static Vector3 QuadraticInterpolation (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
            t = Mathf.Clamp01 (t);
            var invT = 1f - t;
            return invT * invT * p0 + 2f * invT * t * p1 + t * t * p2;
        }

        public static Vector3 QuadraticFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
            return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
        }

        /// <summary>
        /// Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3 sum to 1, so t=0 yields p0 and
        /// t=1 yields p3; t is clamped first, so values outside [0,1] return an endpoint.
        /// </summary>
        public static Vector3 CubicInterpolation (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
            t = Mathf.Clamp01 (t);
            var invT = 1f - t;
            return invT * invT * invT * p0 + 3f * invT * invT * t * p1 + 3f * invT * t * t * p2 + t * t * t * p3; //B(t)
        }

        /// <summary>
        /// Tangent of the cubic; at t=0 it equals 3(p1-p0), so a longer handle means a faster
        /// start.
        /// </summary>
        public static Vector3 CubicFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
            t = Mathf.Clamp01 (t);
            var invT = 1f - t;
            return 3f * invT * invT * (p1 - p0) + 6f * invT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        public static float CubicInterpolation (float p0, float p1, float p2, float p3, float t) {
            t = Mathf.Clamp01 (t);
            var invT = 1f - t;
            return invT * invT * invT * p0 + 3f * invT * invT * t * p1 + 3f * invT * t * t * p2 + t * t * t * p3; //B(t)
        }

        public static float CubicFirstDerivative (float p0, float p1, float p2, float p3, float t) {
            t = Mathf.Clamp01 (t);
            var invT = 1f - t;
            return 3f * invT * invT * (p1 - p0) + 6f * invT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }
    }
}
