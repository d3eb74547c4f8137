using Geometry;
using UnityEngine;

// The spline of a DSplineController, in double precision throughout.
[AddComponentMenu("Spline/DSpline Interpolator")]
public class DSplineInterpolator : SplineInterpolatorBase
{
    // starts over with an empty spline
    public void Initialize()
    {
        Reset();
    }

    /// <summary>
    /// time is the node's place on the curve; DSplineController gives times from 0 to 1.
    /// </summary>
    public void AddPoint(Vector3D pos, DoubleQuaternion quat, double time, Vector2d easeInOut)
    {
        AddNode(pos, quat, time, easeInOut);
    }

    // closes the spline: back to the first point at the given time
    public void CloseSpline(double time)
    {
        CloseWithFirstNode(time);
    }

    /// <summary>
    /// t uses the same scale as the node times.
    /// </summary>
    public Vector3D GetPositionAt(double t)
    {
        return PositionAt(t);
    }

    public void Evaluate(double t, ref Vector3D position, ref DoubleQuaternion rotation)
    {
        EvaluateAt(ref t, ref position, ref rotation);
    }

    // length of the curve in world units
    public double GetLength()
    {
        return mLength;
    }
}
