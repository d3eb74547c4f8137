using UnityEngine;

// The interpolator a spline controller fills with its nodes and moves along.
public abstract class SplineInterpolatorBase : MonoBehaviour
{
    public enum EWrapMode
    {
        ONCE,
        LOOP
    }

    public abstract void Reset();
}
