/*
 * Shows a race-time hint image for the player's current steering scheme. The hint is hidden when
 * the config disables it or when there are no live controls. For tilt schemes, UpdateOrdered rocks
 * the image back and forth between -20 and +20 degrees, paced by frame time from Globals.AppTime;
 * the image for other schemes stays level.
 */
using UnityEngine;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Core;
using AvatarCustomization;
using RaceControls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceControlHint : State
{
    private const float defaultAngle = 20.0f;
    private const float animationTime = 0.8f;

    public Canvas CanvasControls;
    public Image ImageControls;

    private float rotationPlacement;
    private bool rotationAnimation;
    private float lastTime;


    public override void OnActivate()
    {
        base.OnActivate();

		rotationAnimation = false;
        // The placement starts half-way up, at 10 degrees, heading toward +1.
        rotationPlacement = 0.5f;
        // A negative value marks that there was no previous frame, so the first delta is 0.
        lastTime = -1.0f;

        // init gui
        SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceControlHint", null));
        
        // set textures in control scheme
        ModeGameRace mode = State.EnsureRoot<ModeGameRace>();
		XmlGameUserConfig config = (XmlGameUserConfig) State.EnsureRoot<UserConfigManager>().Config;
		if (config.ShowControlHint && mode.LiveControls != null)
		{
    		SteeringControl scheme = (mode.LiveControls as ControlSchemeOptions).ResetSent();
            // The scheme name selects the texture Gui/Textures/Scheme_<name>.png.
            Texture2D texture = AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Scheme_" + scheme.ControlName + ".png", true) as Texture2D;
			ImageControls.SetTexture(texture);

            // does this control scheme allow rotation?
            if (scheme is TiltSteeringControl) rotationAllowed = true;
            else
            {
                rotationAllowed = false;
                ImageControls.RotateTo(0f, true);
            }
        }
        else CanvasControls.Visible = false;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (lastTime < 0f) lastTime = Globals.AppTime();
        float deltaTime = Globals.AppTime() - lastTime;
        lastTime = Globals.AppTime();

        // check if there is a running animation
        if (rotationAllowed)
        {
            // prepare rotation animation
            if ((rotationPlacement == 1.0f || rotationPlacement == -1.0f)) rotationAnimation = !rotationAnimation;

            float newPlacement = rotationPlacement + ((deltaTime / animationTime) * (rotationAnimation ? -1 : 1));
            rotationPlacement = Mathf.Clamp(newPlacement, -1.0f, 1.0f);
            ImageControls.RotateTo((rotationPlacement) * defaultAngle, true);
        }
    }

	/// <summary>
	/// Assigned only in OnActivate's branch where the hint is shown.
	/// </summary>
	private bool rotationAllowed;
}
