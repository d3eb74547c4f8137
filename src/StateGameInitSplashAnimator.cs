/*
 * Shows each image in splashScreens over a black full-window background, fading it in, holding it
 * and fading it out before moving to the next. It removes itself after the last image or on a left
 * click. UpdateOrdered advances the timing and alpha, while RefreshRoot loads the current image on
 * demand and draws it with that alpha. In batch mode the state removes itself on activation.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Core;

public class StateGameInitSplashAnimator : State
{
    /// <summary>
    /// Names include extensions; LoadSplash strips them before Resources.Load.
    /// </summary>
    private readonly List<string> splashScreens = new List<string>(new[] { "Splash01.png", "Splash02.png" });

    /// <summary>
    /// Per image: a 0.7 s fade-in, 1.6 s at full opacity, then a fade-out that ends at
    /// fAnimationTime.
    /// </summary>
    private const float animationTime = 0.7f;
    private const float displayTime = 1.6f;

    private int iSplashIndex;
    private float fElapsedTime;
    private float fAnimationTime;

    private int iCreatedWindowWidth;
    private int iCreatedWindowHeight;

    private Texture2D splashTexture;
    private Texture2D backgroundTexture;
    private float fAlpha;
    private Rect destinationRectangle;
    private Color previousGuiColor;

    public override void OnActivate()
    {
        base.OnActivate();

        this.initSplashProperty();
        // A 1x1 black texture stretched over the window forms the background behind and between
        // images.
        this.backgroundTexture = new Texture2D(1, 1);
        this.backgroundTexture.SetPixels(new[] {Color.black});
        this.backgroundTexture.filterMode = FilterMode.Point;
        this.backgroundTexture.Apply(false, true);
        if (Globals.IsBatchMode())
        {
            RemoveSelf();
        }
    }

    public override void OnDeactivate()
    {
        // Restores the tint saved by initSplashProperty, since RefreshRoot leaves GUI.color set to
        // the fade tint.
        GUI.color = previousGuiColor;
        base.OnDeactivate();
    }

    public override void RefreshRoot()
    {
        base.RefreshRoot();

        this._maybeUpdateResolution();

        this.destinationRectangle = new Rect(0, 0, iCreatedWindowWidth, iCreatedWindowHeight);
        GUI.DrawTexture(this.destinationRectangle, this.backgroundTexture, ScaleMode.ScaleAndCrop);

        // The first call for each index only loads the texture; it is drawn from the next call on.
        if (splashTexture == null && this.splashScreens.Count > this.iSplashIndex)
        {
            this.splashTexture = LoadSplash(this.splashScreens[this.iSplashIndex]);
        }
        else if (this.splashScreens.Count == this.iSplashIndex || this.splashTexture == null)
        {
            this.goToNextApplicationMode();
            return;
        }
        else
        {
            // Multiplying white by alpha scales every channel, so alpha 0.5 gives (0.5, 0.5, 0.5,
            // 0.5).
            GUI.color = Color.white * this.fAlpha;
            GUI.DrawTexture(this.destinationRectangle, this.splashTexture, ScaleMode.ScaleAndCrop);
        }

        if (Input.GetMouseButtonDown(0))
        {
            this.goToNextApplicationMode();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Uses the previous frame's alpha. Once past 3 s and fully faded, the next image starts
        // again from time zero.
        if (fElapsedTime > fAnimationTime && this.fAlpha <= 0.0f)
        {
            this.splashTexture = null;

            this.iSplashIndex++;

            this.initSplashProperty();
        }

        //update of alpha value, nothing more
        this.fElapsedTime += Time.deltaTime;
        // Fade-in, e.g. 0.35 s gives alpha 0.5. After 2.3 s the fade-out is (3 - elapsed) / 0.7,
        // e.g. 2.65 s gives 0.5 and 3 s gives 0.
        if (this.fElapsedTime < animationTime)
        {
            this.fAlpha = System.Math.Min(this.fElapsedTime / animationTime, 1f);
        }
        else if (this.fElapsedTime > animationTime + displayTime)
        {
            // fAlpha between 0 and 1
            this.fAlpha = System.Math.Max((this.fAnimationTime - this.fElapsedTime) / animationTime, 0f);
        }
        else
        {
            this.fAlpha = 1.0f;
        }
    }

    private void _maybeUpdateResolution()
    {
        var newWidth = 0;
        var newHeight = 0;
        // With force enabled, the ScreenManager size is skipped. Any zero dimension falls back to
        // Unity's Screen size.
        if (!Globals.IsForceEnabled()) {
            newWidth = ScreenManager.WidthScaled;
            newHeight = ScreenManager.Height;
        }

        if (newWidth == 0) {
            newWidth = Screen.width;
        }
        if (newHeight == 0) {
            newHeight = Screen.height;
        }

        // resolution changed ...    
        if (newWidth != this.iCreatedWindowWidth || newHeight != this.iCreatedWindowHeight)
        {
            this.iCreatedWindowWidth = newWidth;
            this.iCreatedWindowHeight = newHeight;
        }
    }

    private void goToNextApplicationMode()
    {
        this.RemoveSelf();
        this.OnChildRemoved(this);
    }

    private static string GetRootTextureName(string spriteName)
    {
        // "Splash01.png" becomes "Splash01", but a name whose only dot is the first character,
        // such as ".png", stays unchanged.
        int iFileEndingStart = spriteName.LastIndexOf('.');
        return iFileEndingStart > 0 ? spriteName.Remove(iFileEndingStart) : spriteName;
    }

    private void initSplashProperty()
    {
        this.previousGuiColor = GUI.color;
        this.fElapsedTime = 0f;
        // The total per-image duration that the fade-out counts down to.
        this.fAnimationTime = 3f;
        this.fAlpha = 0.0f;
    }

    public static Texture2D LoadSplash(string texturePath)
    {
        return Resources.Load(GetRootTextureName(texturePath)) as Texture2D;
    }
}
