/*
 * Keeps an optional fixed aspect ratio for the attached camera: SetFixedAspect stores and applies
 * a ratio, ResetFixedAspect clears it and returns the camera to automatic aspect, and Awake
 * reapplies a stored positive ratio.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFullscreenAspect : MagicBehaviour
{
    float aspectOverride = 0;
    Camera cachedCamera;

    public override void Awake()
    {
        base.Awake();
        cachedCamera = GetComponent<Camera>();
        if (aspectOverride > 0)
            cachedCamera.aspect = aspectOverride;
    }

    public void ResetFixedAspect()
    {
        if (aspectOverride != 0)
        {
            aspectOverride = 0;
            if (cachedCamera != null)
                cachedCamera.ResetAspect();
        }
    }
    public void SetFixedAspect(float mapAspect)
    {
        aspectOverride = mapAspect;
        if (cachedCamera != null)
            cachedCamera.aspect = mapAspect;
    }
}
