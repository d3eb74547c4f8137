/*
 * Race-controls settings screen with one swipe page per steering scheme from the live
 * ControlSchemeOptions. Each page is a clone of a template canvas holding that scheme's image and
 * a cloned scheme object. Swiping sets CurrentSwipeUnit; for tilt schemes, the sensitivity slider
 * and camera tilt toggle fade in and the image rocks as in the race hint. Layout runs from the
 * root control's LayoutChanged callback after InitUnits has filled the list. On deactivation the
 * options save their controls; on success the HUD receives the scheme and a ControlsSavedDialog
 * event is raised.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Core;
using ColorPicking;
using AvatarCustomization;
using RaceControls;
using Bitwise;
using Records;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobileRaceControls : State
{
	/// <summary>
	/// Used as the fade duration in AnimateCamTilt, so a full fade from 0 to 1 takes 0.3 s.
	/// </summary>
	private const float maxThrottleTilt = 0.3f;
	
	/// <summary>
	/// The camera tilt toggle state. It is initialized from IsCameraTiltEnabled, exposed as CamTilt
	/// and flipped by ToggleCamTiltState.
	/// </summary>
	private bool right;
	private const float defaultAngle = 20.0f;
    private const float animationTime = 0.8f;
    public Canvas CanvasCamTilt;
    public Canvas CanvasContent;
    public Canvas CanvasSensitivity;
    public Canvas CanvasSwipe;
    public Canvas CanvasSwipeContent;
    /// <summary>
    /// A struct, so assigning it copies the fields. The Canvas, Image and Scheme references still
    /// point to the same objects as the list entry.
    /// </summary>
    public SwipeUnit CurrentSwipeUnit;
    public Slider SliderSensitivity;
    public Image ImageDots;
    public Canvas CanvasDots;
    public ToggleButton mButtonCamTilt;

    private float rotationPlacement;
    private bool rotationAnimation;
    private float camTiltDesired;
    private float camTiltCurrent;
    private bool rotationAllowed;
    private List<SwipeUnit> swipeUnits;
    private ModeGameRace raceMode;
    private SwipeAnimator TrackSwipe;
    private float lastTime;
    private ControlSchemeOptions schemeOptions;
    private XmlDictionary<string> profileControls;
    private bool wasOnlineSaved;
    public bool CamTilt { get { return right; } }
    public List<SwipeUnit> SwipeUnits
    {
        get { return swipeUnits; }
    }

    public override void OnDeactivate()
    {
        if (raceMode.LiveControls != null) {
            bool next = schemeOptions.SaveControls ();
            // If the profile's online-saved flag was true, it stays true only when this save
            // reports no change.
            if (next) {
                State.EnsureRoot<Hud> ().setControl (schemeOptions.ResetSent ());
                ControlNode.RaiseEventFromRoot (new ControlsSavedDialog (), true);
            }
            if (wasOnlineSaved)
                profileControls.OnlineSaved = (NullableValue<bool>)!next;
        }
		
        // The list is dropped, and InitUnits rebuilds it on the next activation.
        swipeUnits.Clear();
        swipeUnits = null;
        
        base.OnDeactivate();
    }


    public override void OnActivate()
    {
        base.OnActivate();

		// get game mode
		raceMode = State.EnsureRoot<ModeGameRace>();
        // The as-cast gives null if the live controls are not ControlSchemeOptions. The later
        // calls on schemeOptions depend on it being non-null.
        schemeOptions = (raceMode.LiveControls as ControlSchemeOptions);
		
		// get last controls
		profileControls = State.EnsureRoot<ProfileManager>().CurrentProfile.Controls;
		// Only a stored true counts; an unset value and false are treated alike.
		wasOnlineSaved = profileControls.OnlineSaved.HasValue() && profileControls.OnlineSaved.GetValue();
		
        base.SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceControls", null));

        ((Control)RootControl).LayoutChanged = new System.Action(this.LayoutSwipeUnits);
        mButtonCamTilt = new ToggleButton(CanvasCamTilt, new System.Action(mOnCamTiltButtonToggle));

        // Both stay hidden until LayoutSwipeUnits finds that the current scheme is a tilt scheme.
        CanvasSensitivity.Visible = CanvasCamTilt.Visible = false;
        
        // no rotation at start
        camTiltCurrent = 0.0f;

        // create all swipe units for scheme configuration
        InitUnits();
        
        // create track swipe
        this.TrackSwipe = new SwipeAnimator(this.CanvasSwipe, PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
        // The animator is created here, but Initialize and the first MoveTo happen in
        // LayoutSwipeUnits.
        this.TrackSwipe.IndexChanged = new System.Action<int, int>(this.OnSwipeIndexChanged);
        this.TrackSwipe.ControlDropped = new System.Action<Control, Vector2>(this.OnControlDropped);

		// reset rotation
		rotationAnimation = false;
		rotationPlacement = 0.5f;
		lastTime = -1.0f;

		// does this mode allow camera orientation change?
		right = schemeOptions.IsCameraTiltEnabled();
		mButtonCamTilt.SetOn(right);
		// Slider callbacks
		this.SliderSensitivity.ValueChanged = new System.Action<Slider>(this.OnSensitivityChanged);
    }

    public override void UpdateOrdered()
    {
		base.UpdateOrdered();
        
        // update current tracks swipe unit, normally only shown one unit at a time
		if (this.TrackSwipe != null && CanvasContent != null && CanvasContent.Visible == true && !IsDisabledByModalState)
			this.TrackSwipe.Update();
        
        // The same frame-delta technique as the race hint: -1 means there was no previous frame.
        if (lastTime < 0f) lastTime = Globals.AppTime();
        float deltaTime = Globals.AppTime() - lastTime;
        lastTime = Globals.AppTime();
        
        // check if there is a running animation
        this.AnimateRotation (deltaTime);
        // check if there is a running camTilt animation
        this.AnimateCamTilt (deltaTime);
    }

    protected void LayoutSwipeUnits()
    {
        // Requires at least one unit. The first page is the fallback when GetSchemeIndex matches
        // no index.
        SwipeUnit lCurrentUnit = this.SwipeUnits[0];
        int i;
		for (i = 0; i < this.SwipeUnits.Count; i++)
        {
			SwipeUnit units = this.SwipeUnits[i];
            // Pages sit side by side at i * width; with a width of 300 they land at 0, 300 and
            // 600.
            units.Canvas.MoveToX((float)i * units.Canvas.GetBounds().width);

            // is this swipe unit index the current selected one by the motion scheme?
			if (i == schemeOptions.GetSchemeIndex()) lCurrentUnit = this.SwipeUnits[i];
        }

        // hacky centering of dots
        float delta = this.ImageDots.GetBounds().width * (1.0f - this.ImageDots.GetUvRect().width) * 0.5f;
        // Dots are centered as in the track menu: shifted by half the unused UV width of the
        // image.
        this.CanvasDots.MoveToX(this.CanvasDots.GetBounds().xMin + delta);
        
        // init track swipe
        this.TrackSwipe.Initialize();
		// show the canvas only for tilt schemes
		bool supportsShake = lCurrentUnit.Scheme is TiltSteeringControl;
		this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = supportsShake;
		// The fade value is set directly to its end, so the tilt controls appear or vanish without
		// animating at layout time.
		camTiltCurrent = supportsShake ? 1 : 0;
        this.TrackSwipe.MoveTo(lCurrentUnit.Canvas);
        
        MoveToControlUnit();
    }

    private void AnimateRotation(float deltaTime)
    {
        // rotation not allowed
        if (!this.rotationAllowed) return;
        
        // prepare rotation animation
        if ((rotationPlacement == 1.0f || rotationPlacement == -1.0f)) rotationAnimation = !rotationAnimation;

        float newPlacement = rotationPlacement + ((deltaTime / animationTime) * (rotationAnimation ? -1 : 1));
        rotationPlacement = Mathf.Clamp(newPlacement, -1.0f, 1.0f);
		this.CurrentSwipeUnit.Image.RotateTo((rotationPlacement) * defaultAngle, true);
    }
    
    private void AnimateCamTilt(float deltaTime)
    {
        // cam tilt unchanged, hence no modification needed
        if (this.camTiltDesired == this.camTiltCurrent) return;
        
        // The value moves toward the target at 1/0.3 per second; a 0.1 s frame steps about 0.33.
        // Targets are only 0 or 1, and the clamp lands exactly on them, so the equality check
        // above ends the fade.
        int desiredDirection = (this.camTiltDesired > this.camTiltCurrent) ? 1 : -1;
        
        float newTransition = (this.camTiltCurrent) + ((deltaTime / maxThrottleTilt) * desiredDirection);
        this.camTiltCurrent = Mathf.Clamp(newTransition, 0.0f, 1.0f);
        
        // fade button
        this.mButtonCamTilt.SetAlpha(this.camTiltCurrent);
        // Sets the alpha on the whole sensitivity subtree; at 0 every control in it is hidden.
        this.updateCanvas(CanvasSensitivity, this.camTiltCurrent);
    }

    private void ToggleCamTiltState()
    {
        // tilt only allowed for accelerometer
        if (!(this.CurrentSwipeUnit.Scheme is TiltSteeringControl)) return;
        
        this.right = !this.right;

        MoveToControlUnit();
    }
    
	private void OnControlDropped(Control control, Vector2 position)
    {
        if (control == null) return;

        // Raised from the root with no TargetState set on the request.
        StateRequest request = new StateRequest();
        ControlNode.RaiseEventFromRoot(request, true);
    }

	/// <summary>
	/// Called when the swipe switches to another page.
	/// </summary>
    private void OnSwipeIndexChanged(int index, int previousIndex)
    {
        // The current unit is refreshed even for the same index, but the scheme setup is only
        // reapplied on a real page change.
        CurrentSwipeUnit = this.SwipeUnits[index];

        // no state update required if nothing changed
        if (index == previousIndex) return;

        // update the control
        MoveToControlUnit();
    }

    /// <summary>
    /// Applies the sensitivity slider value to the tilt scheme.
    /// </summary>
    private void UpdateSensitivity()
    {
        // Applies to the scheme stored in the current unit.
        if (CurrentSwipeUnit.Scheme is TiltSteeringControl) (CurrentSwipeUnit.Scheme as TiltSteeringControl).SetSensitivity(SliderSensitivity.Value);
    }

    private void InitUnits()
    {
        // create swipe list
        this.swipeUnits = new List<SwipeUnit>();

        // hide content
        Control root = (Control)RootControl;
        Canvas litContent = root.GetControlById<Canvas> ("CanvasControl");
        // The template is hidden; only its clones under CanvasSwipeContent are shown.
        litContent.Visible = false;

        foreach (SteeringControl plCarControlScheme in this.schemeOptions.GetSchemes ())
        {
            // create content of the swipe unit for each control scheme
            Canvas litControlScheme = (Canvas) litContent.Clone(true);
            this.CanvasSwipeContent.AddChild(litControlScheme);
            litControlScheme.Visible = true;

            // set a specific control scheme content id
            litControlScheme.SetId("Content" + plCarControlScheme.ControlName);

            // init related image
            Image litImageControls = litControlScheme.GetControlById<Image>("ImageControls");
            litImageControls.SetTexture(AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Scheme_" + plCarControlScheme.ControlName + ".png", true) as Texture2D);
            
            // add to all lists
            SwipeUnit unit = new SwipeUnit();
            unit.Scheme = (SteeringControl)plCarControlScheme.Clone();
            unit.SchemeName = plCarControlScheme.ControlName;
            unit.Canvas = litControlScheme;
            unit.Canvas.Visible = true;
            unit.Image = litImageControls;
            SwipeUnits.Add(unit);
        }
        
        Rect uvRect = ImageDots.GetUvRect();
        // A tenth of the dot texture per scheme, clamped to 1, as in the track menu.
        uvRect.width = Mathf.Clamp01(swipeUnits.Count * 0.1f);
        ImageDots.SetUvRect(uvRect);
    }

    private void updateCanvas(Control control, float alpha)
    {
        control.Tint.a = alpha;
        control.Visible = (alpha > 0.0f);

        // Recurses into every child with the same alpha.
        foreach (Control lControl in control.GetChildren()) this.updateCanvas (lControl, alpha);
    }

    private void MoveToControlUnit()
    {
        SteeringControl plControl = CurrentSwipeUnit.Scheme;

        // The tilt target is 1 for tilt schemes and 0 otherwise; AnimateCamTilt fades toward it
        // each frame.
        camTiltDesired = (plControl is TiltSteeringControl) ? 1 : 0;

        // only the tilt scheme has a rotation and sensitivity setup
        if (plControl is TiltSteeringControl)
        {
			SliderSensitivity.Value = (plControl as TiltSteeringControl).GetSensitivity();
			this.rotationAllowed = true;
        }
        else
        {
            this.rotationAllowed = false;
            CurrentSwipeUnit.Image.RotateTo(0.0f, true);
        }
    }


    private void mOnCamTiltButtonToggle()
    {
        ToggleCamTiltState();
    }

	private void OnSensitivityChanged(Slider slider)
    {
        UpdateSensitivity();
    }

    /// <summary>
    /// An event payload with no data, raised from the root once saving reports success.
    /// </summary>
    public class ControlsSavedDialog
    {
    }

    public struct SwipeUnit
    {
        public Canvas Canvas;
        public string SchemeName;
        public Image Image;
        public int Index;
        public SteeringControl Scheme;
    }
}

namespace Records
{
/// <summary>
/// A request event whose optional target state is left null when it is raised from this screen.
/// </summary>
public class StateRequest
{
    public State TargetState;
}
}
