using System;
using System.Collections.Generic;
using UnityEngine;

// A Catmull-Rom (Hermite) spline through the points added, each reached at its time. The spline controller
// adds the nodes and asks for the position and rotation at its progress.
[AddComponentMenu("Spline/Spline Interpolator")]
public class SplineInterpolator : SplineInterpolatorBase
{
    private const int LENGTH_STEPS_PER_SEGMENT = 20;

    private class SplineNode
    {
        public Vector3 Point;
        public Quaternion Rot;
        public float Time;
        public Vector2 EaseIO;

        public SplineNode(Vector3 p, Quaternion q, float t, Vector2 io)
        {
            Point = p;
            Rot = q;
            Time = t;
            EaseIO = io;
        }
    }

    private readonly List<SplineNode> mNodes = new List<SplineNode>();
    private bool mClosed;
    private bool mStarted;
    private bool mEnded;
    private bool mRotations;
    private EWrapMode mWrapMode;
    private Action mOnEndCallback;
    private float mLength;

    // length of the curve in world units
    public float Length
    {
        get { return mLength; }
    }

    public override void Reset()
    {
        mNodes.Clear();
        mClosed = false;
        mStarted = false;
        mEnded = false;
        mRotations = false;
        mLength = 0f;
    }

    public void AddPoint(Vector3 pos, Quaternion quat, float timeInSeconds, Vector2 easeInOut)
    {
        mNodes.Add(new SplineNode(pos, quat, timeInSeconds, easeInOut));
    }

    // closes the spline: back to the first point at the given time
    public void AddDummy(float timeInSeconds)
    {
        mNodes.Add(new SplineNode(mNodes[0].Point, mNodes[0].Rot, timeInSeconds, mNodes[0].EaseIO));
        mClosed = true;
    }

    public void StartInterpolation(Action endCallback, bool bRotations, EWrapMode mode)
    {
        mOnEndCallback = endCallback;
        mRotations = bRotations;
        mWrapMode = mode;
        mLength = 0f;
        for (int i = 0; i + 1 < mNodes.Count; i++)
        {
            Vector3 prev = mNodes[i].Point;
            for (int step = 1; step <= LENGTH_STEPS_PER_SEGMENT; step++)
            {
                Vector3 next = GetHermiteInternal(i, (float)step / LENGTH_STEPS_PER_SEGMENT);
                mLength += (next - prev).magnitude;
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

    // moves to the given time (kept at the end, or wrapped when looping)
    public void Interpolate(ref float time, ref Vector3 position, ref Quaternion rotation)
    {
        if (!mStarted || mNodes.Count < 2)
            return;

        float endTime = mNodes[mNodes.Count - 1].Time;
        if (time >= endTime)
        {
            if (mWrapMode == EWrapMode.LOOP)
            {
                time = Mathf.Repeat(time, endTime);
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

        float param;
        int idx = FindSegment(time, out param);
        position = GetHermiteInternal(idx, param);
        if (mRotations)
            rotation = Quaternion.Slerp(mNodes[idx].Rot, mNodes[idx + 1].Rot, param);
    }

    public Vector3 GetHermiteAtTime(float timeParam)
    {
        if (mNodes.Count < 2)
            return mNodes.Count == 1 ? mNodes[0].Point : Vector3.zero;

        float param;
        int idx = FindSegment(timeParam, out param);
        return GetHermiteInternal(idx, param);
    }

    // the time of the curve's point nearest to the position, sampled about once per world unit
    public float GetClosestPoint(Vector3 position, out Vector3 closest)
    {
        closest = GetHermiteAtTime(0f);
        if (mNodes.Count < 2)
            return 0f;

        float endTime = mNodes[mNodes.Count - 1].Time;
        int steps = Mathf.Max(LENGTH_STEPS_PER_SEGMENT * (mNodes.Count - 1), (int)mLength);
        float bestTime = 0f;
        float bestDistance = (closest - position).sqrMagnitude;
        for (int i = 1; i <= steps; i++)
        {
            float time = endTime * i / steps;
            Vector3 point = GetHermiteAtTime(time);
            float distance = (point - position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestTime = time;
                closest = point;
            }
        }
        return bestTime;
    }

    private int FindSegment(float time, out float param)
    {
        int idx = 0;
        while (idx < mNodes.Count - 2 && mNodes[idx + 1].Time <= time)
            idx++;

        SplineNode node = mNodes[idx];
        float span = mNodes[idx + 1].Time - node.Time;
        param = span > 0f ? Mathf.Clamp01((time - node.Time) / span) : 1f;

        // ease in/out window of the node: (0, 1) moves evenly
        if (node.EaseIO.y > node.EaseIO.x)
            param = Mathf.Clamp01((param - node.EaseIO.x) / (node.EaseIO.y - node.EaseIO.x));
        return idx;
    }

    private Vector3 GetPoint(int idx)
    {
        int last = mNodes.Count - 1;
        if (mClosed && idx < 0)
            idx = last - 1;
        else if (mClosed && idx > last)
            idx = 1;
        return mNodes[Mathf.Clamp(idx, 0, last)].Point;
    }

    private Vector3 GetHermiteInternal(int idxFirstPoint, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;

        Vector3 p0 = GetPoint(idxFirstPoint - 1);
        Vector3 p1 = GetPoint(idxFirstPoint);
        Vector3 p2 = GetPoint(idxFirstPoint + 1);
        Vector3 p3 = GetPoint(idxFirstPoint + 2);

        const float tension = 0.5f; // 0.5 gives Catmull-Rom

        Vector3 t1 = tension * (p2 - p0);
        Vector3 t2v = tension * (p3 - p1);

        float blend1 = 2f * t3 - 3f * t2 + 1f;
        float blend2 = -2f * t3 + 3f * t2;
        float blend3 = t3 - 2f * t2 + t;
        float blend4 = t3 - t2;

        return blend1 * p1 + blend2 * p2 + blend3 * t1 + blend4 * t2v;
    }
}
