/*
 * Runs the mobile options screen. On activation it loads the options layout and binds toggle
 * buttons to user-config and sound settings. It also builds a list of control schemes from the
 * live controls, selecting the one saved under "CurrentScheme". The pages sit side by side in a
 * horizontally swiping canvas with a dot indicator. Each frame it advances the swipe, rocks the
 * preview image for tilt schemes and fades the tilt-only widgets. On deactivation it parses the
 * checkpoint and flycam inputs into the config, saves the user config and the controls, and drops
 * the scheme list.
 */
using AvatarCustomization;
using ColorPicking;
using Core;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using RaceControls;
using System;
using System.Collections.Generic;
using UnityEngine;
using Control = Magic.Gui.Unity.Controls.Control;

public class StateGameMobileOptions : StateGameOptions
{
	/// <summary>
	/// One selectable scheme: its name, its preview texture, and in Control the result of calling
	/// Clone on the live scheme.
	/// </summary>
	public struct RaceControlUnit
	{
		public string SchemeName;

		public Texture2D Texture;

		public int Index;

		public SteeringControl Control;
	}

	/// <summary>
	/// Raised from the root after a control save returns true; it carries no data.
	/// </summary>
	public class ControlsChanged
	{
	}

	private const float TiltFadeDuration = 0.3f;

	private const float MotionDuration = 0.8f;

	private const string CurrentSchemeKey = "CurrentScheme";

	private const float MotionAngle = 20f;

	/// <summary>
	/// Pages in swipe order: control settings first, then the two game settings pages.
	/// </summary>
	private List<Canvas> mPages = new List<Canvas>();

	public Canvas CanvasContentGameSettings;

	public Canvas CanvasContentGameSettings1;

	public Button ButtonLanguage;

	public Canvas CanvasMusic;

	public Canvas CanvasSound;

	public Canvas CanvasStartBeep;

	public Canvas CanvasVibration;

	public Canvas CanvasAutoUpload;

	public Canvas CanvasGraphicsFx;

	public Canvas CanvasCamJitter;

	public Image ImageFlag;

	public Canvas CanvasControl;

	public Canvas CanvasContentControlSettings;

	public Canvas CanvasSensitivity;

	public Canvas CanvasCamTilt;

	public Button ButtonControlLeft;

	public Button ButtonControlRight;

	public Button ButtonCamTilt;

	public Slider SliderSensitivity;

	public Image ImageControls;

	public Image ImageSensitivityProgress;

	public Label LabelSensitivityValue;

	public Canvas CanvasContent;

	public Canvas CanvasSwipe;

	public Canvas CanvasSwipeContent;

	public Image ImageDots;

	public Canvas CanvasDots;

	public TextInput TextInputCpDuration;

	public TextInput TextInputFcDistance;

	public RaceControlUnit CurrentRaceControlUnit;

	private SwipeAnimator mSwipe;

	private ToggleButton mButtonVibration;

	private ToggleButton mButtonCamTilt;

	private ToggleButton mButtonMusic;

	private ToggleButton mButtonSound;

	private ToggleButton mButtonStartBeep;

	private ToggleButton mButtonAutoUpload;

	private ToggleButton mButtonGraficFx;

	private ToggleButton mButtonCamJitter;

	private ModeGameRace modeGameRace;

	private List<RaceControlUnit> mAllControls;

	private XmlDictionary<string> controls;

	private ControlSchemeOptions liveControls;

	/// <summary>
	/// Full width of the sensitivity progress bar, captured in LayoutPages; the bar is drawn at
	/// this width times the slider value.
	/// </summary>
	private float mSensitivPos = 0f;

	private bool mOnlineSaved;

	private XmlGameUserConfig userConfig;

	private string[] languages;

	private int mSelLanguage = 0;

	/// <summary>
	/// True only while the selected scheme is a tilt scheme; this gates the rocking of the preview
	/// image.
	/// </summary>
	private bool mControlHasSense = false;

	/// <summary>
	/// Target alpha of the tilt-only widgets, either 0 or 1. mIsControlTiltNew holds the current
	/// alpha, which fades toward this target.
	/// </summary>
	private float mIsControlTilt = 0f;

	private float mIsControlTiltNew = 0f;

	/// <summary>
	/// Rotation position of the preview image, from -1 to 1. mControlMotionDir false means it moves
	/// toward +1.
	/// </summary>
	private float mControlMotionPos = 0f;

	/// <summary>
	/// App time of the previous frame. -1 means no time has been sampled yet, so the first frame's
	/// delta is 0.
	/// </summary>
	private float mControlTiltPos = -1f;

	private bool mControlMotionDir = false;

	private bool mSelTilt = false;

	public List<RaceControlUnit> RaceControlUnits => mAllControls;

	public bool CamTilt => mSelTilt;

	public override void OnDeactivate()
	{
		int result;
		// The checkpoint duration is typed in milliseconds and stored in seconds. Text that does
		// not parse falls back to 3000, which gives 3.
		if (!int.TryParse(TextInputCpDuration.GetText(), out result))
		{
			result = 3000;
		}
		float num = (float)result / 1000f;
		userConfig.CheckPointDuration = num;
		if (!int.TryParse(TextInputFcDistance.GetText(), out result))
		{
			result = 12000;
		}
		// The flycam distance is typed as a positive number and stored divided by 1000 and
		// negated: 12000 becomes -12. RefreshSettings reverses this.
		num = (0f - (float)result) / 1000f;
		userConfig.FlycamDistance = num;
		EnsureRoot<UserConfigManager>().save();
		if (liveControls != null)
		{
			// The save result decides whether the HUD receives the reset controls (only while a
			// race mode is active) and whether ControlsChanged is raised.
			bool tempOnline = liveControls.SaveControls();
			if (tempOnline)
			{
				if (EnsureRoot<ModeGameRace>().IsActive())
				{
					EnsureRoot<Hud>().setControl(liveControls.ResetSent());
				}
				ControlNode.RaiseEventFromRoot(new ControlsChanged(), true);
			}
			// This applies only when the online-saved flag was true at activation. The flag then
			// becomes the opposite of the save result.
			if (mOnlineSaved)
			{
				controls.OnlineSaved = !tempOnline;
			}
		}
		// The list is rebuilt by setControlTexture on the next activation.
		mAllControls.Clear();
		mAllControls = null;
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		userConfig = (XmlGameUserConfig)EnsureRoot<UserConfigManager>().Config;
		languages = EnsureRoot<GameArgumentsBase>().Edition.Languages;
		controls = EnsureRoot<ProfileManager>().CurrentProfile.Controls;
		// The flag counts only when it has a value and that value is true.
		mOnlineSaved = controls.OnlineSaved.HasValue() && controls.OnlineSaved.GetValue();
		SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameOptions", (List<string>)null));
		RootControl.LayoutChanged = LayoutPages;
		modeGameRace = EnsureRoot<ModeGameRace>();
		// Runs a late update of the race mode when it has no live controls yet, since the scheme
		// list and the camera-tilt state below read them.
		if (modeGameRace.LiveControls == null)
		{
			modeGameRace.OnLateUpdate();
		}
		liveControls = modeGameRace.LiveControls as ControlSchemeOptions;
		ButtonLanguage.OnClick = setLanguage;
		mButtonCamTilt = new ToggleButton(CanvasCamTilt, setTilt);
		mButtonVibration = new ToggleButton(CanvasVibration, setVibration);
		mButtonMusic = new ToggleButton(CanvasMusic, setMusic);
		mButtonSound = new ToggleButton(CanvasSound, setSound);
		mButtonStartBeep = new ToggleButton(CanvasStartBeep, setStartBeep);
		// Both arrow buttons share one handler, which checks which button was clicked.
		ButtonControlLeft.OnClick = (ButtonControlRight.OnClick = setControl);
		// The graphics-fx toggle is created only when its canvas is visible. Otherwise
		// mButtonGraficFx stays null, and RefreshSettings checks for that.
		if (CanvasGraphicsFx.Visible)
		{
			mButtonGraficFx = new ToggleButton(CanvasGraphicsFx, setGraficsFx);
		}
		mButtonCamJitter = new ToggleButton(CanvasCamJitter, setCamJitter);
		mButtonAutoUpload = new ToggleButton(CanvasAutoUpload, setAutoUpload);
		// The swipe canvas and dots stay hidden, and the animator cleared, until OnLateEnable and
		// LayoutPages set them up again.
		CanvasSwipe.Visible = false;
		CanvasDots.Visible = false;
		mSwipe = null;
		RefreshSettings();
		mIsControlTilt = 0f;
		mIsControlTiltNew = 0f;
		// Builds the scheme list and picks the current scheme; it must run after liveControls is
		// assigned.
		setControlTexture();
		mControlMotionDir = false;
		mControlMotionPos = 0.5f;
		mControlTiltPos = -1f;
		mSelTilt = liveControls.IsCameraTiltEnabled();
		mButtonCamTilt.SetOn(mSelTilt);
		SliderSensitivity.ValueChanged = OnSensitivityChanged;
	}

	protected override void OnLateEnable()
	{
		// Detaches the pages of any earlier enable from their parents before the page list is
		// rebuilt.
		if (mPages != null)
		{
			foreach (Canvas mPage in mPages)
			{
				mPage.RemoveFromParent();
			}
		}
		mPages = new List<Canvas>();
		base.OnLateEnable();
		CanvasContentControlSettings.Visible = true;
		CanvasContentGameSettings.Visible = true;
		CanvasContentGameSettings1.Visible = true;
		mPages.Add(CanvasContentControlSettings);
		mPages.Add(CanvasContentGameSettings);
		mPages.Add(CanvasContentGameSettings1);
		if (mSwipe == null)
		{
			mSwipe = new SwipeAnimator(CanvasSwipe, PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
		}
		Rect rect = ImageDots.GetUvRect();
		// The dot strip shows 0.1 of its texture per page, clamped to 1: three pages show 0.3.
		rect.width = Mathf.Clamp01((float)mPages.Count * 0.1f);
		ImageDots.SetUvRect(rect);
		UpdateControlScheme();
		setButtonsEnabled();
		LayoutPages();
		SetAlphaRecursive(CanvasSensitivity, mIsControlTilt);
		mButtonCamTilt.SetAlpha(mIsControlTilt);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Swiping pauses while a modal state is up, while the content is hidden, or while the
		// sensitivity slider is being dragged, so dragging the slider does not move the pages.
		if (!IsDisabledByModalState && mSwipe != null && CanvasContent != null && CanvasContent.Visible && SliderSensitivity != null && !SliderSensitivity.IsDragging())
		{
			mSwipe.Update();
		}
		if (mControlTiltPos < 0f)
		{
			mControlTiltPos = Globals.AppTime();
		}
		float num = Globals.AppTime() - mControlTiltPos;
		mControlTiltPos = Globals.AppTime();
		setControlMotion(num);
		UpdateTiltFade(num);
	}

	private void LayoutPages()
	{
		if (mSwipe == null)
		{
			return;
		}
		for (int i = 0; i < mPages.Count; i++)
		{
			Canvas canvas = mPages[i];
			// Page i is centred in the swipe canvas, then shifted by i page widths plus a 50-unit
			// gap. With a swipe width of 1000 and a page width of 800, page 0 sits at 100 and page
			// 1 at 950.
			canvas.MoveToX(CanvasSwipe.GetBounds().width / 2f - canvas.GetBounds().width / 2f + (float)i * (canvas.GetBounds().width + 50f));
		}
		CanvasSwipe.Visible = true;
		// Shifts the dots by half the unused part of the image so the visible dots are centred:
		// width 200 with UV width 0.3 gives 70.
		float num = ImageDots.GetBounds().width * (1f - ImageDots.GetUvRect().width) * 0.5f;
		CanvasDots.MoveToX(CanvasSwipe.GetBounds().center.x - CanvasDots.GetBounds().width / 2f + num);
		CanvasDots.Visible = mPages.Count > 1;
		mSwipe.Initialize();
		mSwipe.TrySnapToIndex(0);
		// The bar's laid-out width is taken as full scale before ApplySensitivity shrinks it.
		mSensitivPos = ImageSensitivityProgress.GetBounds().width;
		ApplySensitivity();
	}

	private void setLanguage(Button button)
	{
		// Cycles through the languages, wrapping from the last back to the first.
		mSelLanguage = (mSelLanguage + 1) % languages.Length;
		userConfig.Language = languages[mSelLanguage];
		EnsureRoot<MagicGame>().ReloadStrings();
		ControlNode.RaiseEventFromRoot(new LanguageCodes.languageChange(), true);
		RefreshSettings();
	}

	private void setMusic()
	{
		SoundGroupManager.SoundGroup soundGroup = SoundGroupManager.SoundGroup.MUSIC;
		bool flag = IsSoundOn(soundGroup);
		flag = !flag;
		SetSoundOn(soundGroup, flag);
	}

	private void setSound()
	{
		SoundGroupManager.SoundGroup sound = SoundGroupManager.SoundGroup.AMBIENCE;
		bool flag = IsSoundOn(sound);
		flag = !flag;
		SetSoundOn(sound, flag);
		mButtonStartBeep.SetEnabled(flag);
	}

	private void setStartBeep()
	{
		SoundGroupManager.SoundGroup soundGroup = SoundGroupManager.SoundGroup.STARTBEEP;
		bool flag = IsSoundOn(soundGroup);
		flag = !flag;
		SetSoundOn(soundGroup, flag);
	}

	private bool IsSoundOn(SoundGroupManager.SoundGroup group)
	{
		// A group counts as on when the config has no entry for it or its entry is exactly 1; any
		// other value counts as off.
		SoundGroupPair soundGroupPair = userConfig.SoundVolumes.Find((SoundGroupPair pair) => pair.Id == group.ToString());
		return soundGroupPair == null || soundGroupPair.Value == 1f;
	}

	private void RefreshSettings()
	{
		// If the configured language is not in the list, mSelLanguage keeps its previous value.
		for (int i = 0; i < languages.Length; i++)
		{
			if (userConfig.Language == languages[i])
			{
				mSelLanguage = i;
				break;
			}
		}
		mButtonVibration.SetOn(userConfig.Vibration);
		mButtonMusic.SetOn(IsSoundOn(SoundGroupManager.SoundGroup.MUSIC));
		mButtonSound.SetOn(IsSoundOn(SoundGroupManager.SoundGroup.AMBIENCE));
		mButtonStartBeep.SetOn(IsSoundOn(SoundGroupManager.SoundGroup.STARTBEEP));
		// The start-beep toggle is enabled only while ambience is on, matching setSound.
		mButtonStartBeep.SetEnabled(IsSoundOn(SoundGroupManager.SoundGroup.AMBIENCE));
		if (mButtonGraficFx != null)
		{
			mButtonGraficFx.SetOn(userConfig.GraphicsFx);
		}
		mButtonAutoUpload.SetOn(userConfig.AutoUpload);
		mButtonCamJitter.SetOn(userConfig.CamJitter);
		string text = StringTable.Translate("Flag-" + userConfig.Language);
		ImageFlag.SetTexture(AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Avatar/Flag/" + text + ".png", true) as Texture2D);
		TextInput textInputCpDuration = TextInputCpDuration;
		int num = (int)(userConfig.CheckPointDuration * 1000f);
		textInputCpDuration.SetText(num.ToString());
		TextInput textInputFcDistance = TextInputFcDistance;
		// Reverses the conversion in OnDeactivate: a stored -12 shows as 12000.
		num = -(int)(userConfig.FlycamDistance * 1000f);
		textInputFcDistance.SetText(num.ToString());
	}

	private void SetSoundOn(SoundGroupManager.SoundGroup group, bool on)
	{
		string sound = group.ToString();
		SoundGroupPair soundGroupPair = userConfig.SoundVolumes.Find((SoundGroupPair pair) => pair.Id == sound);
		// Volumes here are only 0 or 1. An entry is added the first time a group is toggled, and
		// the value goes to the sound manager as the raw volume, which it multiplies by the base
		// volume.
		float value = ((!on) ? 0f : 1f);
		if (soundGroupPair != null)
		{
			soundGroupPair.Value = value;
		}
		else
		{
			userConfig.SoundVolumes.Add(new SoundGroupPair
			{
				Id = sound,
				Value = value
			});
		}
		EnsureRoot<SoundGroupManager>().ApplyVolume(group, value);
	}

	private void setControlTexture()
	{
		// If no scheme matches the saved name, CurrentRaceControlUnit keeps its earlier value,
		// which is the default struct on first use.
		mAllControls = new List<RaceControlUnit>();
		string result = string.Empty;
		controls.TryGetValue("CurrentScheme", out result);
		foreach (SteeringControl scheme in liveControls.GetSchemes())
		{
			RaceControlUnit item = default(RaceControlUnit);
			item.Control = (SteeringControl)scheme.Clone();
			item.SchemeName = scheme.ControlName;
			item.Texture = AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Scheme_" + scheme.ControlName + ".png", true) as Texture2D;
			if (scheme.ControlName.Equals(result))
			{
				CurrentRaceControlUnit = item;
			}
			mAllControls.Add(item);
		}
	}

	private void setControl(Button button)
	{
		RaceControlUnit currentRaceControlUnit = CurrentRaceControlUnit;
		if (button == ButtonControlLeft)
		{
			// The index is clamped, so left on the first scheme and right on the last leave the
			// selection unchanged. If the current unit is not found (-1), both buttons select
			// index 0.
			currentRaceControlUnit = mAllControls[Mathf.Clamp(mAllControls.IndexOf(CurrentRaceControlUnit) - 1, 0, mAllControls.Count - 1)];
		}
		else if (button == ButtonControlRight)
		{
			currentRaceControlUnit = mAllControls[Mathf.Clamp(mAllControls.IndexOf(CurrentRaceControlUnit) + 1, 0, mAllControls.Count - 1)];
		}
		// Struct equality compares the fields; the scheme is reapplied only when the selection
		// changed.
		if (!currentRaceControlUnit.Equals((object)CurrentRaceControlUnit))
		{
			CurrentRaceControlUnit = currentRaceControlUnit;
			UpdateControlScheme();
			ApplySensitivity();
			setButtonsEnabled();
		}
	}

	private void setButtonsEnabled()
	{
		ButtonControlLeft.SetEnabled(true);
		ButtonControlRight.SetEnabled(true);
		// The two checks exclude each other, so at most one button is disabled.
		if (mAllControls.IndexOf(CurrentRaceControlUnit) == 0)
		{
			ButtonControlLeft.SetEnabled(false);
		}
		else if (mAllControls.IndexOf(CurrentRaceControlUnit) == mAllControls.Count - 1)
		{
			ButtonControlRight.SetEnabled(false);
		}
	}

	private void UpdateControlScheme()
	{
		SteeringControl controlUnit = CurrentRaceControlUnit.Control;
		ImageControls.SetTexture(CurrentRaceControlUnit.Texture);
		// Sets the target alpha of the tilt-only widgets; UpdateTiltFade moves toward it over the
		// following frames.
		mIsControlTilt = ((controlUnit is TiltSteeringControl) ? 1 : 0);
		if (controlUnit is TiltSteeringControl)
		{
			SliderSensitivity.Value = (controlUnit as TiltSteeringControl).GetSensitivity();
			mControlHasSense = true;
		}
		else
		{
			mControlHasSense = false;
			// The rocking stops for non-tilt schemes, so the preview image is set straight back to
			// 0 degrees.
			ImageControls.RotateTo(0f, true);
		}
	}

	private void setTilt()
	{
		// Only a tilt scheme flips mSelTilt; for other schemes the button does nothing.
		if (CurrentRaceControlUnit.Control is TiltSteeringControl)
		{
			mSelTilt = !mSelTilt;
			UpdateControlScheme();
		}
	}

	private void setControlMotion(float deltaTime)
	{
		if (mControlHasSense)
		{
			// The direction reverses at either end. Moving 1/0.8 per second, a start at 0.5
			// reaches 1 after 0.4 s, and a full swing from -1 to 1 takes 1.6 s. The image turns by
			// up to 20 degrees each way.
			if (mControlMotionPos == 1f || mControlMotionPos == -1f)
			{
				mControlMotionDir = !mControlMotionDir;
			}
			float value = mControlMotionPos + deltaTime / MotionDuration * (float)(mControlMotionDir ? (-1) : 1);
			mControlMotionPos = Mathf.Clamp(value, -1f, 1f);
			ImageControls.RotateTo(mControlMotionPos * MotionAngle, true);
		}
	}

	private void UpdateTiltFade(float deltaTime)
	{
		if (!(mIsControlTilt == mIsControlTiltNew))
		{
			// Moves the current alpha toward the target at 1/0.3 per second, so a full fade takes
			// 0.3 s.
			int num = ((!(mIsControlTilt > mIsControlTiltNew)) ? (-1) : 1);
			float value = mIsControlTiltNew + deltaTime / TiltFadeDuration * (float)num;
			mIsControlTiltNew = Mathf.Clamp(value, 0f, 1f);
			mButtonCamTilt.SetAlpha(mIsControlTiltNew);
			SetAlphaRecursive(CanvasSensitivity, mIsControlTiltNew);
		}
	}

	private void SetAlphaRecursive(Control control, float alpha)
	{
		control.Tint.a = alpha;
		// A control is hidden entirely once its alpha reaches 0.
		control.Visible = alpha > 0f;
		foreach (Control item in control.GetChildren())
		{
			SetAlphaRecursive(item, alpha);
		}
	}

	private void UpdateSensitivityLabel()
	{
		if (CurrentRaceControlUnit.Control is TiltSteeringControl)
		{
			// The bar is the full width times the slider value, and the label shows a percentage:
			// 0.65 shows 65.
			ImageSensitivityProgress.ApplyWidth(mSensitivPos * SliderSensitivity.Value);
			LabelSensitivityValue.SetText(Mathf.RoundToInt(SliderSensitivity.Value * 100f).ToString());
		}
	}

	private void ApplySensitivity()
	{
		// Only tilt schemes have a sensitivity; the slider value is written to the scheme in
		// CurrentRaceControlUnit and then to the label.
		if (CurrentRaceControlUnit.Control is TiltSteeringControl)
		{
			(CurrentRaceControlUnit.Control as TiltSteeringControl).SetSensitivity(SliderSensitivity.Value);
			UpdateSensitivityLabel();
		}
	}

	private void setVibration()
	{
		userConfig.Vibration = !userConfig.Vibration;
	}

	private void setGraficsFx()
	{
		userConfig.GraphicsFx = !userConfig.GraphicsFx;
	}

	private void setCamJitter()
	{
		userConfig.CamJitter = !userConfig.CamJitter;
	}

	private void setAutoUpload()
	{
		userConfig.AutoUpload = !userConfig.AutoUpload;
	}

	private void OnSensitivityChanged(Slider slider)
	{
		ApplySensitivity();
	}
}
