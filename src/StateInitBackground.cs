using Core;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// introduce nice background with some stages and animation and a simple method to show the progress
/// </summary>
public class StateInitBackground : State {

    // first loaded texture
    public const string BACKGROUND_TEX = "SplashLoading.png";
    /// <summary>
    /// This is the text color of the progress label. OnDeactivate replaces the style with a black
    /// one.
    /// </summary>
    public Color LabelTextColor = Color.black;
    //width of the frames in the animation and delay between the frames
    private const float frameWidth = 0.5f;

    // the rect of the BACKGROUND_TEX, modified if screen dimensions change
    private Rect drawTextureRect;
    // texture of BACKGROUND_TEX
    private Texture2D texture;

    // rectangle to draw the frame animation of loading settings
    protected Rect loadingFrameRect;

    // rect for label 'Downladed bytes of Bytes to download'
    private Rect labelRect;
    private Rect buttonRect;
    public int StandaloneLoadingPercent = -1;
    
    /// <summary>
    /// Holds frames Loading0.png, Loading1.png and so on. It stays null until the background
    /// texture has loaded.
    /// </summary>
    protected List<Texture2D> loadingFrames;
    // flag: true = width/height have changed since the last check
    private bool initializeGui;


    // texts for the buttons
    private const string cancelGermanText = "Download Abbrechen";
    private const string cancelEnglishText = "Cancel Download";
    private const string t1German = "Nachladen von {0}";
    private const string t1English = "Downloading {0}";
    
    private int _currentScreenHeight;
    private int _currentScreenWidth;
    private GUIStyle _labelStyle;

    private bool _loadingFromWebFailed;

    /// <summary>
    /// Elapsed time within one animation cycle. With 4 frames the cycle is 2s, so 1.3s selects
    /// frame 2.
    /// </summary>
    private float _timeOfAnimationStart = 0f;
    public override void OnDeactivate() {
        // The style is rebuilt here because a skin is guaranteed by now. It is rebuilt again with
        // LabelTextColor on the next layout change.
        _labelStyle = new GUIStyle(MagicApplication.RefreshRoot().GuiSkin.FindStyle("Label")) {
            alignment = TextAnchor.MiddleCenter, 
            normal = {textColor = Color.black}
        };
        base.OnDeactivate();
    }

    /// <summary>
    /// This is the GUI pass. Screen dimensions are checked first so that initializeGui reflects a
    /// resize before anything is laid out.
    /// </summary>
    public override void RefreshRoot() {
        base.RefreshRoot();
        SetScreenDimensions();
        // This guarantees a skin for the label style below and for StateInitApplication, which
        // waits for one.
        if (MagicApplication.RefreshRoot().GuiSkin == null) MagicApplication.RefreshRoot().GuiSkin = GUI.skin;
        // After a failed load this returns before drawing anything. The shown code never clears
        // the flag.
        if (_loadingFromWebFailed) return;
        //load all textures for animation
        if (loadingFrames == null) {
            texture = LoadTexture(BACKGROUND_TEX);
            if (texture == null) {
                _loadingFromWebFailed = true;
                Globals.WarnMessage("StateInit: texture '" + BACKGROUND_TEX + "' could not be loaded", null);
                return;
            }

            loadingFrames = new List<Texture2D>();
            int animCounter = 0;
            Texture2D tex;
            // Loading stops at the first missing index, so frames after a gap are never used.
            while ((tex = LoadTexture("Loading" + animCounter + ".png")) != null)  {
                loadingFrames.Add(tex);	
                animCounter++;
            }
            if (loadingFrames.Count == 0) {
                Globals.WarnMessage("StateInit: no loading textures could be loaded", null);
                _loadingFromWebFailed = true;
                return;
            }

            // we initiated these values => we want to init some sizes
            initializeGui = true;
        }

        // check for screen resize and relocate the drawTextureRect and update the 
        // rect of the animation    
        if (initializeGui) {
            LayoutLoadingFrame();
            //set a rectangle over the whole screen
            drawTextureRect = new Rect(0, 0, _currentScreenWidth, _currentScreenHeight);
        }
        
        GUI.DrawTexture(drawTextureRect, texture, ScaleMode.ScaleAndCrop);
        
        //while the retry screen is shown, don't show the progress
        if (EnsureRoot<StateInitRetry>().IsActive()) return;
        // UpdateOrdered keeps the time below frameWidth times the frame count, so the index stays
        // below Count.
        GUI.DrawTexture(loadingFrameRect, loadingFrames[(int)(_timeOfAnimationStart / frameWidth)]);

        if (MagicApplication.RefreshRoot().GuiSkin != null) {
            // skin may be null if files are missing
            if (_labelStyle == null || initializeGui) {
                _labelStyle = new GUIStyle(MagicApplication.RefreshRoot().GuiSkin.FindStyle("Label")) {
                    alignment = TextAnchor.MiddleCenter,
                    normal = {textColor = LabelTextColor}
                };
                // Sizes scale with a 320 pixel tall reference screen. At height 640, scale is 2:
                // the label is 50 high at height minus 100, and the button is 320x50 and centered
                // at the bottom.
                float scale = Screen.height / 320f;
                labelRect = new Rect(0, _currentScreenHeight - 50f * scale, _currentScreenWidth, 25f * scale);
                buttonRect = new Rect(_currentScreenWidth / 2f - 80 * scale, _currentScreenHeight - 25f * scale, 160f * scale, 25f * scale);
            }
        }

        if (_labelStyle != null) {
            int downloadedBytes;
            int totalDownloadBytes;
            int currentAssetBundles;
            int totalAssetBundlesToDownload;
            EnsureRoot<AssetBundleManager>().GetLoadCounts(out downloadedBytes, out totalDownloadBytes, out currentAssetBundles, out totalAssetBundlesToDownload);
            // The label and cancel button show only while a download is in progress. They are
            // hidden when there is nothing to load or loading is complete.
            if (totalDownloadBytes > 0 && totalDownloadBytes != downloadedBytes) {
                GUI.Label (labelRect,  FormatProgress(downloadedBytes, totalDownloadBytes), _labelStyle);
                
                if (GUI.Button(buttonRect, GetCancelString())) {
                    // The current client version is saved in safe mode before the restart.
                    EnsureRoot<UpdateManager>().OnPreUpdate();
                    MagicApplication.RestartApplication();
                }
            }
        }
    }

    // calculate the current time and pass it in the animation func
    public override void UpdateOrdered() {
        // The modulo wraps the time after each full cycle so the frame index never runs past the
        // list.
        if (loadingFrames != null) _timeOfAnimationStart = (_timeOfAnimationStart + Time.deltaTime)%
                                                                   (frameWidth * loadingFrames.Count);
        base.UpdateOrdered();
    }

    #region helps
    /// <summary>
    /// puts a string for cancel download in german or english depending on OS language.
    /// </summary>
    /// <returns>word "Abbrechen" or "Cancel"</returns>
    private string GetCancelString() {
        return Application.systemLanguage == SystemLanguage.German ? cancelGermanText : cancelEnglishText;
    }

    private static string GetDownloadString() {
        return Application.systemLanguage == SystemLanguage.German ? t1German : t1English;
    }
    
    /// <summary>
    /// Prints the currently downloaded and the total size to download.
    /// </summary>
    /// <param name="currentBytes">current downloaded bytes.</param>
    /// <param name="maxBytes">total bytes to download.</param>
    public static string FormatProgress(int currentBytes, int maxBytes) {
        return Globals.FormatByteSize(currentBytes) + "/" + Globals.FormatByteSize(maxBytes);
    }

    /// <summary>
    /// Loads a texture from the resources.
    /// </summary>
    /// <param name="path">resource path, a file extension is dropped</param>
    /// <returns>Texture if found. Otherwise null</returns>
    public static Texture2D LoadTexture(string path) {
        // Resources.Load expects the path without a file extension.
        return Resources.Load(StripExtension(path)) as Texture2D;
    }

    /// <summary>
    /// Calulates the texture size depending on screen scale
    /// </summary>
    protected virtual void LayoutLoadingFrame()
    {
        // calculate anim size and positions
        Texture texture = loadingFrames[0];
        // The frame is sized to a sixth of the scaled screen width. The margin is taken before
        // clamping, so it can exceed 20. Example: width 1920 and frame 160 give scale 2, offset
        // 40, then scale 1.
        float scale = RootNode.ScreenWidthScaled / 6f / texture.width;
        float pixelOffset = 20 * scale;
        scale = Mathf.Min(1f, scale);
        loadingFrameRect = new Rect(pixelOffset, 
            Screen.height - texture.height * scale - pixelOffset, 
            texture.width * scale, 
            texture.height * scale);
    }

    /// <summary>
    /// Gets texture path and remove the extension.
    /// </summary>
    /// <returns>file path without extension</returns>
    public static string StripExtension(string path) {
        int index = path.LastIndexOf('.');
        // index > 0 leaves names that start with a dot unchanged. "Loading3.png" becomes
        // "Loading3" and "a.b.png" becomes "a.b".
        return index > 0 ? path.Remove(index) : path;
    }

    /// <summary>
    /// Awakes the StateInitBackground and set Width and Height if there has been a change.
    /// </summary>
    private void SetScreenDimensions() {
        // This resets every pass and is set only when the size changed, or below when the frames
        // are first loaded.
        initializeGui = false;
        int width = 0;
        int height = 0;
        // In force mode ScreenManager is ignored. Zero sizes fall back to Screen.
        if (!Globals.IsForceEnabled()) {
            width = ScreenManager.WidthScaled;
            height = ScreenManager.Height;
        }
        if (width == 0) width = Screen.width;
        if (height == 0) height = Screen.height;

        if (width != _currentScreenWidth || height != _currentScreenHeight) {
            initializeGui = true;
            _currentScreenWidth = width;
            _currentScreenHeight = height;
        }
    }
    #endregion
}
