/*
 * Singleton state that records the screen size when it wakes and exposes it through static
 * members, along with a pixel-scaled width and an aspect ratio; these members fall back to neutral
 * values when no instance exists. SetPixelScaling derives the scaled width and aspect and pushes
 * them to the tracked CameraFullscreenAspect listeners: a fixed aspect while the scale differs
 * from 1, and a reset otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenManager : State
{
    public override void Awake()
    {
        base.Awake();

        // Set up static instance
        instance = this;

        // Screen size in pixels
        this.nHeight = Screen.height;
        // Screen size is read only here, so later changes to Screen.width or Screen.height are not
        // reflected.
        this.nWidth = Screen.width;

		// Physical back buffer size is same as screen size
        this.nWidthPhysical = this.nWidth;
        this.nHeightPhysical = this.nHeight;

        // Screen aspect ratio
        this.aspectRatio = (float)this.nWidthPhysical / (float)this.nHeightPhysical;

        this.nWidthAdjusted = this.nWidthPhysical;
        this.nHeightAdjusted = this.nHeightPhysical;
    }

    public override void OnActivate()
    {
        base.OnActivate();
        this.TrackObjects<CameraFullscreenAspect>(this.m_fullscreenAspectListeners, this.CheckAspectRatioChanged, null);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }
    public static ScreenManager GetInstance()
    {
        // The truth test and the null test can disagree: a reference that tests false but is not
        // null raises the assert, and EnsureRoot then supplies a fresh root that replaces it.
        if (ScreenManager.instance)
        {
            return ScreenManager.instance;
        }
        object obj = ScreenManager.instance;
        if (obj != null)
        {
            global::Core.Globals.AssertFail("ScreenManager destroyed but singleton left over");
        }
        return ScreenManager.instance = State.EnsureRoot<ScreenManager>();
    }
    public void OnRenderObject()
    {
    }
    public float GetAspectRatio()
    {
        // fAspectRatioAdjusted stays 0 until SetPixelScaling runs, so until then the ratio comes
        // from the stored screen width and height.
        if (fAspectRatioAdjusted > 0f) return fAspectRatioAdjusted;
        else return (float)ScreenManager.Width / (float)ScreenManager.Height;
    }
    //Update graphics if the aspect ratio is changed.
    private void CheckAspectRatioChanged(CameraFullscreenAspect aspectCheck)
    {
        // Applies a fixed aspect only while scaling is active, matching NotifyResolutionChanged.
        if (fPixelScaling != 1f) aspectCheck.SetFixedAspect(fAspectRatioAdjusted);
    }
    private void SetPixelScaling(float scale, int newBackBufferWidth, int newBackBufferHeight)
    {
        // Non-positive scales are ignored, leaving scale, width and aspect unchanged.
        if (scale <= 0) return;

        fPixelScaling = scale;
        if (scale == 1)
        {
            // 0 makes WidthScaled fall back to the unscaled Width.
            nWidthScaled = 0;
            fAspectRatioAdjusted = (float)newBackBufferWidth / (float)newBackBufferHeight;
        }
        else
        {
            // Example: scale 2 with a 1920x1080 back buffer gives a scaled width of 960 and an
            // aspect of 960/1080, about 0.89; the height is never scaled.
            nWidthScaled = (int)(1.0f / fPixelScaling * newBackBufferWidth);
            fAspectRatioAdjusted = (float)nWidthScaled / (float)newBackBufferHeight;
        }
        NotifyResolutionChanged();
    }
    private void NotifyResolutionChanged()
    {
        foreach (CameraFullscreenAspect m_fullscreenAspectListener in m_fullscreenAspectListeners)
        {
            if (this.fPixelScaling != 1f)
            {
                m_fullscreenAspectListener.SetFixedAspect(fAspectRatioAdjusted);
            }
            else
            {
                m_fullscreenAspectListener.ResetFixedAspect();
            }
        }
    }
    public static float PixelScaling
    {
        get
        {
            if (instance == null)
            {
                return 1;
            }
            return instance.fPixelScaling;
        }
    }
    public static int Height
    {
        get
        {
            if (instance == null)
            {
                return 0;
            }
            return instance.nHeight;
        }
    }
    public static int Width
    {
        get
        {
            if (instance == null)
            {
                return 0;
            }
            return instance.nWidth;
        }
    }
    public static int WidthScaled
    {
        get
        {
            if (instance == null)
            {
                return 0;
            }

            if (instance.nWidthScaled <= 0)
            {
                return Width;
            }

            return instance.nWidthScaled;
        }
    }

    private static ScreenManager instance;
    private int nHeight;
    private int nWidth;
    private int nWidthScaled;
    protected float aspectRatio;
    private float fAspectRatioAdjusted;
    private List<CameraFullscreenAspect> m_fullscreenAspectListeners = new List<CameraFullscreenAspect>();
    private int nHeightAdjusted;
    private int nWidthAdjusted;
    private int nHeightPhysical;
    private int nWidthPhysical;
    private float fPixelScaling = 1f;
}
