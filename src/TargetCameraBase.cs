/*
 * Base camera component that places its transform from an Interpolator pose while a target is set
 * and the camera is not paused. While detached (no source), LateUpdate calls ApplyTime each frame
 * with a one-shot delta from SetDelta, or with the frame's deltaTime. After SetSource attaches a
 * source, only ApplyInterpolatedPose writes a sampled pose. Pose writes go through
 * cachedTransform, which Start sets.
 */
using UnityEngine;

using Geometry;

[AddComponentMenu("Camera-Control/Target Camera Base")]
[ObfuscatorSkipMonoBehaviour]
public class TargetCameraBase : MonoBehaviour
{
    protected float requestedDelta = 0f;

    public bool Pause;

    public Transform Target;

    public Vector3 TargetDirection;

    public Vector3 TargetVelocity;

    protected Interpolator sourcePose;

    protected Transform cachedTransform;

    protected bool hasRequestedDelta;
    /// <summary>
    /// Stays true until SetSource receives a non-null source. LateUpdate ticks only while detached,
    /// and ApplyInterpolatedPose acts only while attached.
    /// </summary>
    protected bool isDetached = true;
    protected Interpolator pose = new Interpolator(true);

    public void SetDelta(float delta)
    {
        requestedDelta = delta;
        // The next LateUpdate uses this delta once and then clears the flag. If SetDelta is called
        // several times first, the last value wins.
        hasRequestedDelta = true;
    }

    protected virtual void ApplyTime(float intv)
    {
        if (!Target || Pause)
            return;
    }

    public virtual void ApplyPose()
    {
        if (!Target || Pause)
            return;

        cachedTransform.position = pose.CurrentPosition().ToVector3();
        cachedTransform.rotation = pose.CurrentRotation().ToQuaternion();
    }

    public virtual void LateUpdate()
    {
        if (!isDetached)
            return;

        ApplyTime((!hasRequestedDelta ? Time.deltaTime : requestedDelta));

        hasRequestedDelta = false;
    }

    public virtual void ApplyInterpolatedPose(float intv)
    {
        if (!Target || Pause || isDetached)
            return;

        cachedTransform.position = pose.SamplePosition(intv).ToVector3();
        cachedTransform.rotation = pose.SampleRotation(intv).ToQuaternion();
    }

    public virtual void Reset()
    {

    }

    public virtual void SetSource(Interpolator source)
    {
        sourcePose = source;
        // Reset runs only when attaching, not when a null source detaches.
        isDetached = (source == null);
        if (!isDetached)
            Reset();
    }

    public virtual void Start() => cachedTransform = transform;

    public virtual void OnTick(float intv) { }
}
