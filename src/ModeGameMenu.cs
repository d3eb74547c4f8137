/*
 * Menu mode. Activation snapshots the avatar, attaches a child state and loads the "Menu" scene.
 * Both late enable and scene load turn on the "Menu" audio listener. The "CameraAds" camera is
 * looked up once, on late enable, and is reached through EnabledCameraAds. Deactivation drops that
 * camera reference and destroys the "Menu" object.
 */
using System;

using AvatarCustomization;

using Core;

using UnityEngine;
using Object = UnityEngine.Object;

[ObfuscatorSkipType]
[ObfuscatorSkipFields]
[ObfuscatorSkipProperties]
public class ModeGameMenu : ModeMenu
{
    #region Fields

    public string NotUsedButInMonoBehaviour;

    private Camera mCameraAds;
    #endregion

    #region Properties

    public bool EnabledCameraAds 
    { 
	    // Reads false and ignores writes while no "CameraAds" camera was found.
	    get => mCameraAds != null && mCameraAds.enabled; 
	    set 
        { 
            if(mCameraAds != null) 
                mCameraAds.enabled = value;
        } 
    }

    #endregion

    #region Methods

    public override 
void PrepareMode() => base.PrepareMode();

    public override 
void OnDeactivate()
	{
		// The reference is cleared before the scene object is destroyed, so EnabledCameraAds no
		// longer reaches a camera from the torn-down menu.
		mCameraAds = null;
		Object.Destroy(GameObject.Find("Menu"));
		base.OnDeactivate();
    }

    protected override 
void RunCleanup() => base.RunCleanup();

    public override 
void OnActivate()
	{
		base.OnActivate();
		AvatarSettings.GetInstance().SnapshotAvatar();
		// A child that is still active is reattached; StateGameMenuMain is used only when there is
		// none.
		AddChild(activeChild ?? State.EnsureRoot<StateGameMenuMain>());
		LoadScene2("Menu", false);
	}

    public override 
void OnEvent(object data, ref bool consumed) => base.OnEvent(data, ref consumed);

    protected override 
void OnLateEnable()
    {
        base.OnLateEnable();
        SetMenuVisible();
        var audiolistenerObject = GameObject.Find("CameraAds");
        // When no object named "CameraAds" exists, mCameraAds keeps whatever value it had.
        if (audiolistenerObject != null)
            mCameraAds = audiolistenerObject.GetComponent<Camera>();
    }

    protected override 
void OnSceneLoaded(string name)
    {
        base.OnSceneLoaded(name);
        SetMenuVisible();
    }

    protected virtual 
void SetMenuVisible() => Globals.SetAudioListenerEnabled("Menu", true);

    #endregion
}
