using Geometry;
using UnityEngine;

// The spline of a SplineController: takes its nodes and answers positions in Unity's single precision.
[AddComponentMenu("Spline/Spline Interpolator")]
public class SplineInterpolator : SplineInterpolatorBase
{
    // length of the curve in world units
    public float Length
    {
        get { return (float)mLength; }
    }

    public void AddPoint(Vector3 pos, Quaternion quat, float timeInSeconds, Vector2 easeInOut)
    {
        AddNode(new Vector3D(pos), new DoubleQuaternion(quat), timeInSeconds, new Vector2d(easeInOut));
    }

    // closes the spline: back to the first point at the given time
    public void AddDummy(float timeInSeconds)
    {
        CloseWithFirstNode(timeInSeconds);
    }

    // moves to the given time (kept at the end, or wrapped when looping)
    public void Interpolate(ref float time, ref Vector3 position, ref Quaternion rotation)
    {
        double t = time;
        Vector3D p = new Vector3D(position);
        DoubleQuaternion q = new DoubleQuaternion(rotation);
        if (!EvaluateAt(ref t, ref p, ref q))
            return;

        time = (float)t;
        position = p.ToVector3();
        rotation = q.ToQuaternion();
    }

    public Vector3 GetHermiteAtTime(float timeParam)
    {
        return PositionAt(timeParam).ToVector3();
    }

    // the time of the curve's point nearest to the position
    public float GetClosestPoint(Vector3 position, out Vector3 closest)
    {
        Vector3D closestD;
        float time = (float)ClosestTime(new Vector3D(position), out closestD);
        closest = closestD.ToVector3();
        return time;
    }
}
