/*
 * Stores timed nodes and moves along a Catmull-Rom curve through them in double precision.
 * Subclasses add nodes with AddNode or CloseWithFirstNode. StartInterpolation then measures the
 * curve and arms it, and only after that does EvaluateAt return positions. Every evaluation goes
 * through FindSegment to get a segment and local parameter, then through GetHermiteInternal, whose
 * neighbour points come from GetPoint.
 */
using System;
using System.Collections.Generic;
using Geometry;
using UnityEngine;

// The interpolator a spline controller fills with its nodes and moves along: a Catmull-Rom (Hermite) spline
// through the nodes, each reached at its time, computed in double precision.
public abstract class SplineInterpolatorBase : MonoBehaviour
{
    public enum EWrapMode
    {
        ONCE,
        LOOP
    }

    /// <summary>
    /// Number of chords per segment when measuring mLength, and the minimum number of samples per
    /// segment in ClosestTime.
    /// </summary>
    private const int LENGTH_STEPS_PER_SEGMENT = 20;

    private class SplineNode
    {
        public Vector3D Point;
        public DoubleQuaternion Rot;
        public double Time;
        public Vector2d EaseIO;

        public SplineNode(Vector3D p, DoubleQuaternion q, double t, Vector2d io)
        {
            Point = p;
            Rot = q;
            Time = t;
            EaseIO = io;
        }
    }

    private readonly List<SplineNode> mNodes = new List<SplineNode>();
    /// <summary>
    /// Set by CloseWithFirstNode; makes GetPoint wrap neighbours across the seam instead of
    /// clamping them.
    /// </summary>
    private bool mClosed;
    private bool mStarted;
    /// <summary>
    /// Lets the end callback run once per start; StartInterpolation and Reset clear it.
    /// </summary>
    private bool mEnded;
    private bool mRotations;
    private EWrapMode mWrapMode;
    private Action mOnEndCallback;

    // length of the curve in world units
    protected double mLength;

    public virtual void Reset()
    {
        mNodes.Clear();
        mClosed = false;
        mStarted = false;
        mEnded = false;
        mRotations = false;
        mLength = 0.0;
    }

    protected void AddNode(Vector3D pos, DoubleQuaternion rot, double time, Vector2d easeInOut)
    {
        mNodes.Add(new SplineNode(pos, rot, time, easeInOut));
    }

    // closes the spline: back to the first node at the given time
    protected void CloseWithFirstNode(double time)
    {
        // Needs at least one node: on an empty list, mNodes[0] throws.
        mNodes.Add(new SplineNode(mNodes[0].Point, mNodes[0].Rot, time, mNodes[0].EaseIO));
        mClosed = true;
    }

    public void StartInterpolation(Action endCallback, bool bRotations, EWrapMode mode)
    {
        mOnEndCallback = endCallback;
        mRotations = bRotations;
        mWrapMode = mode;
        mLength = 0.0;
        // mLength is measured here, so nodes added later are not counted until this overload runs
        // again. Summing the chords gives a value at or just below the arc length. Two open nodes
        // 10 units apart give exactly 10, because clamped neighbours make that curve a straight
        // line.
        for (int i = 0; i + 1 < mNodes.Count; i++)
        {
            Vector3D prev = mNodes[i].Point;
            for (int step = 1; step <= LENGTH_STEPS_PER_SEGMENT; step++)
            {
                Vector3D next = GetHermiteInternal(i, (double)step / LENGTH_STEPS_PER_SEGMENT);
                mLength += (next - prev).Magnitude();
                prev = next;
            }
        }
        StartInterpolation();
    }

    // (re)starts the movement from the beginning
    public void StartInterpolation()
    {
        mStarted = true;
        mEnded = false;
    }

    // position (and rotation, when the nodes give it) at the time, which is kept at the end or wrapped when looping
    protected bool EvaluateAt(ref double time, ref Vector3D position, ref DoubleQuaternion rotation)
    {
        // Before StartInterpolation, or with fewer than two nodes, this returns false and leaves
        // all three arguments untouched.
        if (!mStarted || mNodes.Count < 2)
            return false;

        double endTime = mNodes[mNodes.Count - 1].Time;
        if (time >= endTime)
        {
            if (mWrapMode == EWrapMode.LOOP)
            {
                // Looping wraps by the end time: with endTime 4, a time of 9 becomes 1.
                time %= endTime;
            }
            else
            {
                time = endTime;
                if (!mEnded)
                {
                    mEnded = true;
                    if (mOnEndCallback != null)
                        mOnEndCallback();
                }
            }
        }

        double param;
        int idx = FindSegment(time, out param);
        position = GetHermiteInternal(idx, param);
        if (mRotations)
            rotation = DoubleQuaternion.Slerp(mNodes[idx].Rot, mNodes[idx + 1].Rot, param);
        return true;
    }

    protected Vector3D PositionAt(double time)
    {
        if (mNodes.Count < 2)
            return mNodes.Count == 1 ? mNodes[0].Point : Vector3D.Zero;

        double param;
        int idx = FindSegment(time, out param);
        return GetHermiteInternal(idx, param);
    }

    // the time of the curve's point nearest to the position, sampled about once per world unit
    protected double ClosestTime(Vector3D position, out Vector3D closest)
    {
        closest = PositionAt(0.0);
        if (mNodes.Count < 2)
            return 0.0;

        double endTime = mNodes[mNodes.Count - 1].Time;
        // Samples evenly in time, at least 20 per segment and about one per world unit of mLength.
        // Three nodes with mLength 100 give max(40, 100) = 100 samples. Before StartInterpolation,
        // mLength is 0. On a tie, the earlier time is kept.
        int steps = Math.Max(LENGTH_STEPS_PER_SEGMENT * (mNodes.Count - 1), (int)mLength);
        double bestTime = 0.0;
        double bestDistance = (closest - position).SqrMagnitude();
        for (int i = 1; i <= steps; i++)
        {
            double time = endTime * i / steps;
            Vector3D point = PositionAt(time);
            double distance = (point - position).SqrMagnitude();
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTime = time;
                closest = point;
            }
        }
        return bestTime;
    }

    private int FindSegment(double time, out double param)
    {
        int idx = 0;
        // The scan stops at Count - 2, so idx + 1 is always valid. A time past the last node stays
        // on the last segment with param clamped to 1. Example with node times 0, 2, 5 and time 3:
        // idx is 1, span is 3 and param is 1/3.
        while (idx < mNodes.Count - 2 && mNodes[idx + 1].Time <= time)
            idx++;

        SplineNode node = mNodes[idx];
        double span = mNodes[idx + 1].Time - node.Time;
        // A zero span gives param 1 instead of dividing by zero. When EaseIO.Y > EaseIO.X, param
        // is then remapped so that X..Y spans 0..1: with (0.2, 0.8), 0.5 stays 0.5 and 0.1 becomes
        // 0.
        param = span > 0.0 ? Math.Min(Math.Max((time - node.Time) / span, 0.0), 1.0) : 1.0;

        // ease in/out window of the node: (0, 1) moves evenly
        if (node.EaseIO.Y > node.EaseIO.X)
            param = Math.Min(Math.Max((param - node.EaseIO.X) / (node.EaseIO.Y - node.EaseIO.X), 0.0), 1.0);
        return idx;
    }

    private Vector3D GetPoint(int idx)
    {
        int last = mNodes.Count - 1;
        // On a closed spline the last node duplicates the first. Index -1 therefore maps to last -
        // 1, the node before the seam, and last + 1 maps to 1. An open spline clamps instead,
        // reusing an end point as its own neighbour.
        if (mClosed && idx < 0)
            idx = last - 1;
        else if (mClosed && idx > last)
            idx = 1;
        return mNodes[Math.Min(Math.Max(idx, 0), last)].Point;
    }

    private Vector3D GetHermiteInternal(int idxFirstPoint, double t)
    {
        double t2 = t * t;
        double t3 = t2 * t;

        Vector3D p0 = GetPoint(idxFirstPoint - 1);
        Vector3D p1 = GetPoint(idxFirstPoint);
        Vector3D p2 = GetPoint(idxFirstPoint + 1);
        Vector3D p3 = GetPoint(idxFirstPoint + 2);

        const double tension = 0.5; // 0.5 gives Catmull-Rom

        Vector3D tangent1 = tension * (p2 - p0);
        Vector3D tangent2 = tension * (p3 - p1);

        // Hermite basis: t = 0 gives p1 and t = 1 gives p2, so consecutive segments meet. At t =
        // 0.5 the weights are 0.5, 0.5, 0.125 and -0.125.
        double blend1 = 2.0 * t3 - 3.0 * t2 + 1.0;
        double blend2 = -2.0 * t3 + 3.0 * t2;
        double blend3 = t3 - 2.0 * t2 + t;
        double blend4 = t3 - t2;

        return blend1 * p1 + blend2 * p2 + blend3 * tangent1 + blend4 * tangent2;
    }
}
