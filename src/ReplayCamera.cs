/*
 * Drives a camera during a replay by picking, each frame, one ReplaySegment child whose sensor
 * holds the target and letting it place the camera. Start gathers the segments and calls
 * CalculateIntersections, which samples the track spline and stores on each segment the lowest and
 * highest spline time whose point lies in its sensor. LateUpdate chooses the segment, keeping the
 * previous one unless another has strictly higher priority, and passes it the target's closest
 * spline time. OnDrawGizmos repeats the gathering and sampling in the editor and marks each
 * segment's range ends.
 */
using UnityEngine;
using System.Linq;
using Core;

[AddComponentMenu("Replay/Replay Camera")]
public class ReplayCamera : MonoBehaviour {
    public GameObject ControlledCamera;
    public bool Enabled;

    public bool ShowIntersections;

    public bool ShowSegments;

    public GameObject Target;

    public SplineController TrackSpline;

    protected bool intersectionsCalculated;

    protected ReplaySegment lastSegment;

    protected ReplaySegment[] segments;

    protected void CalculateIntersections() {
        if (TrackSpline == null || TrackSpline.SplineInterp == null) {
            Globals.ReportError("replay camera: track spline is null", null);
            return;
        }
        if (segments == null)
        {
            Globals.ReportError("calcintersections: replay camera has no segments", null);
            return;
        }
        // Step is the reciprocal of the spline's Length; a Length of 200 gives about 201 samples
        // from 0 to 1, the exact count depending on float rounding near 1.
        var delta = (float)(1.0 / TrackSpline.SplineInterp.Length);
        foreach (var seg in segments)
            seg.SetRange(1.0f, 0.0f);
        var f = 0.0f;
        while (f <= 1)
        {
            var pos = TrackSpline.SplineInterp.GetHermiteAtTime(f);
            foreach (var seg in segments.Where(x => x.IsPointInSensor(pos)))
            {
                float minIntersection, maxIntersection;
                seg.GetRange(out minIntersection, out maxIntersection);
                if (f < minIntersection)
                    minIntersection = f;
                if (f > maxIntersection)
                    maxIntersection = f;
                seg.SetRange(minIntersection, maxIntersection);
            }
            f += delta;
        }
    }

    public void LateUpdate() {
        if (!Enabled)
            return;
        if (segments == null)
        {
            Globals.ReportError("update: replay camera has no segments", null);
            return;
        }
        if (Target == null) {
            Globals.WarnMessage("update: target is null", null);
            return;
        }
        if (ControlledCamera == null)
        {
            Globals.ReportError("update: controlledCamera is null", null);
            return;
        }
        if (TrackSpline == null || TrackSpline.SplineInterp == null) {
            Globals.ReportError("update: trackspline is null", null);
            return;
        }
        // Runs once, on the first enabled frame that passes the checks above.
        if (!intersectionsCalculated) {
            intersectionsCalculated = true;
            CalculateIntersections();
        }
        ReplaySegment segment = null;
        var priority = -100;
        // The previous segment starts as the candidate with its own priority, so an equal-priority
        // segment cannot take over; without it, priority starts at -100 and only segments above
        // that qualify.
        if (lastSegment != null && lastSegment.IsObjectInSensor(Target))
        {
            segment = lastSegment;
            priority = lastSegment.Priority;
        }

        foreach (var seg in segments)
        {
            if (seg.IsObjectInSensor(Target) && seg.Priority > priority)
            {
                segment = seg;
                priority = seg.Priority;
            }
        }
        if (segment != null) {
            Vector3 p;
            // The returned factor, the target's closest spline time, is what the segment receives.
            var factor = TrackSpline.SplineInterp.GetClosestPoint(Target.transform.position, out p);
            segment.ApplyCamera(ControlledCamera, factor, TrackSpline.SplineInterp, Target.transform.position);
            // When no segment holds the target, the camera is left alone and lastSegment keeps its
            // old value.
            lastSegment = segment;
        }
    }

    public void OnDrawGizmos()
    {
        if (!ShowIntersections)
            return;
        if (TrackSpline == null)
            return;
        // GetProgress is called when the interpolator is missing, before it is sampled below.
        if(TrackSpline.SplineInterp == null)
            TrackSpline.GetProgress();
        // Segments are gathered again on every draw, so the gizmos follow the current children.
        segments = GetComponentsInChildren<ReplaySegment>();
        CalculateIntersections();
        Gizmos.color = new Color(0,1,1, 0.4f);
        foreach (var seg in segments) {
            float min, max;
            seg.GetRange(out min, out max);
            var pos = TrackSpline.SplineInterp.GetHermiteAtTime(min);
            Gizmos.DrawSphere(pos, 0.5f);
            pos = TrackSpline.SplineInterp.GetHermiteAtTime(max);
            Gizmos.DrawSphere(pos, 0.5f);
        }
    }

    public void Start()
    {
        // The spline's Start is called before intersections are sampled from it.
        if (TrackSpline)
            TrackSpline.Start();
        segments = GetComponentsInChildren<ReplaySegment>();
        CalculateIntersections();
	}
}
