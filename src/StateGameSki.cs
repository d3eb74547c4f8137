/*
 * Ski tuning screen for three values: carve (index 0), grip (index 1) and speed (index 2). Each
 * ranges from 0 to 100 in the controls. Activation rebuilds editedSki from savedSki, loads the
 * layout and wires six buttons and three sliders to shared handlers. Every input first changes one
 * value, then AddSkiValues pushes the difference onto the other two in proportion to their
 * previous values, so that the three add up to 100. After each change RefreshView redraws labels,
 * sliders, progress bars and button states. On deactivation a changed ski is saved when
 * SaveOnExitState is set, after being fitted to the running race.
 */
using System;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Core;
using RaceControls;

public class StateGameSki : State
{
	#region Fields

    public Button ButtonCarveLess;

    public Button ButtonCarveMore;

    public Button ButtonGripLess;

    public Button ButtonGripMore;

    public Button ButtonSpeedLess;

    public Button ButtonSpeedMore;

    public Label LabelCarve;

    public Label LabelCarveValue;

    public Label LabelGrip;

    public Label LabelGripValue;

    public Label LabelSpeed;

    public Label LabelSpeedValue;

    public Label LabelSum;

    public Slider SliderSkiCarve;

    public Slider SliderSkiGrip;

    public Slider SliderSkiSpeed;

    /// <summary>
    /// Full bar width, taken from the carve progress image on layout change; it is zero until the
    /// first layout, so every bar starts with zero width.
    /// </summary>
    private float cachedWidth;

    public bool SaveOnExitState = true;

    protected SkiSettings editedSki;

    protected SkiSettings savedSki;

    /// <summary>
    /// While set, every button and slider is disabled; it is cleared on each deactivation after
    /// being copied into wasLocked.
    /// </summary>
    protected bool isLocked;

    protected bool wasLocked;

    public SkiSettings EditedSki => editedSki;

    public bool HasSkiChanged => !(savedSki.MatchesSettings(editedSki));

    public void SetLocked(bool value) => isLocked = value;

    public void SetSavedSki(SkiSettings value) => savedSki = value;

    public bool WasLocked => wasLocked;

    public Image ImageProgressCarve;

    public Image ImageProgressGrip;

    public Image ImageProgressSpeed;

    #endregion

    #region Methods

    public override 
void OnDeactivate()
	{
		if(HasSkiChanged && SaveOnExitState)
		{
			var modeGameRace = State.EnsureRoot<ModeGameRace>();
			var onlineDict = State.EnsureRoot<ProfileManager>().CurrentProfile.Settings;
			// The online-saved flag is rewritten only if it is already set and true; after the
			// possible preset reset it becomes !HasSkiChanged, so it turns false whenever the ski
			// still differs.
			bool onlineSavedTrigger = onlineDict.OnlineSaved.HasValue() && onlineDict.OnlineSaved.GetValue();
			// A ski that is not valid for the running race's mode, track and weather goes back to
			// its preset before anything is applied or saved.
			if (modeGameRace.IsActive() && !editedSki.IsValidFor(modeGameRace.CurrentGameMode, modeGameRace.CurrentTrackName, modeGameRace.CurrentWeather))
				editedSki.ResetToPreset();

			//All Ski Changes will trigger a Value Save
			if (onlineSavedTrigger)
				onlineDict.OnlineSaved = !HasSkiChanged;
			
			// The race context is applied before saving, so what gets saved includes it.
			if(modeGameRace.IsActive())
				modeGameRace.ApplyRaceContext(editedSki);
			editedSki.SaveSettings();

		}
		// wasLocked must be captured before isLocked is reset, or the lock state of this visit
		// would be lost.
		wasLocked = isLocked;
		isLocked = false;

		base.OnDeactivate();
	}

    protected virtual void RefreshView()
	{
		LabelCarveValue.SetText(editedSki.carve.ToString());
		LabelSpeedValue.SetText(editedSki.speed.ToString());
		LabelGripValue.SetText(editedSki.grip.ToString());

		SliderSkiSpeed.Value = editedSki.speed;
		SliderSkiGrip.Value = editedSki.grip;
		SliderSkiCarve.Value = editedSki.carve;

		// Buttons switch off at the 0 and 100 bounds, so clicks cannot step a value outside that
		// range.
		ButtonSpeedMore.SetEnabled(editedSki.speed < 100 && !isLocked);
		ButtonCarveMore.SetEnabled(editedSki.carve < 100 && !isLocked);
		ButtonGripMore.SetEnabled(editedSki.grip < 100 && !isLocked);

		ButtonSpeedLess.SetEnabled(editedSki.speed > 0 && !isLocked);
		ButtonCarveLess.SetEnabled(editedSki.carve > 0 && !isLocked);
		ButtonGripLess.SetEnabled(editedSki.grip > 0 && !isLocked);

		// Bars scale with their value; with cachedWidth 200 and carve 40, the carve bar is 80
		// wide.
		ImageProgressCarve.ApplyWidth(cachedWidth * (editedSki.carve / 100f));
		ImageProgressGrip.ApplyWidth(cachedWidth * (editedSki.grip / 100f));
		ImageProgressSpeed.ApplyWidth(cachedWidth * (editedSki.speed / 100f));

		// The translated label template carries a %sum% placeholder, which is replaced with
		// TotalGrip().
		var s = StringTable.Translate(LabelSum.GetQualifiedId());
		s = s.Replace("%sum%", editedSki.TotalGrip().ToString());
		LabelSum.SetText(s);

		SliderSkiCarve.SetEnabled(!isLocked);
		SliderSkiGrip.SetEnabled(!isLocked);
		SliderSkiSpeed.SetEnabled(!isLocked);
	}

	private void AddSkiValues(int sliderIndex, SkiSettings oldSki)
	{
		if(oldSki == null) return;

		// Index order 0 carve, 1 grip, 2 speed must match the write-back at the end of this
		// method.
		var currentValues = new[] { editedSki.carve, editedSki.grip, editedSki.speed };
		// The two partners are the other indices taken cyclically; for grip (1) they are speed (2)
		// and carve (0).
		var sliderA = (sliderIndex + 1) % 3;
		var sliderB = (sliderIndex + 2) % 3;

		if(oldSki != null)
		{
			var newValues = new[] { oldSki.carve, oldSki.grip, oldSki.speed };
			float factorA = newValues[sliderA];
			float factorB = newValues[sliderB];
			// When both partners were zero, they share the difference equally.
			if(factorA + factorB <= 0)
				factorA = factorB = 1;
			// The arrays are named the other way round: newValues holds the values before the
			// change, so a rise of 10 on the moved value gives sliderDif = -10.
			float sliderDif = newValues[sliderIndex] - currentValues[sliderIndex];
			// factorA + factorB1 = 100%
			// valueA + valueB + value[sliderIndex] = 100
			var newSliderAValue = (int)(sliderDif * factorA / (factorA + factorB));
			var newSliderBValue = (int)(sliderDif * factorB / (factorA + factorB));
			currentValues[sliderA] = newValues[sliderA] + newSliderAValue;
			currentValues[sliderB] = newValues[sliderB] + newSliderBValue;

			// Truncation can leave the total off; from 40/20/40 with carve at 51, the shares are
			// -3 and -7, giving 51/17/33 = 101.
			if(currentValues[sliderIndex] + currentValues[sliderA] + currentValues[sliderB] != 100)
			{
				//rounding issue
				var correctSlider = newValues[sliderA] < newValues[sliderB] ? sliderB : sliderA;
				// The partner that was larger before (sliderA on a tie) absorbs the remainder, so
				// 51/17/33 becomes 51/17/32.
				currentValues[correctSlider] += 100 - currentValues[sliderIndex] - currentValues[sliderA] - currentValues[sliderB];
			}
		}

		// A partner pushed below zero hands its deficit to the other partner and is clamped to
		// zero, which keeps the total.
		if(currentValues[sliderA] < 0) // < 0
		{
			currentValues[sliderB] += currentValues[sliderA];
			currentValues[sliderA] = 0;
		}
		else if(currentValues[sliderB] < 0)
		{
			currentValues[sliderA] += currentValues[sliderB];
			currentValues[sliderB] = 0;
		}

		editedSki.carve = currentValues[0];
		editedSki.grip = currentValues[1];
		editedSki.speed = currentValues[2];
	}

	private void _button_onClick(Button button)
	{
		// The state before the click is kept so AddSkiValues can compute proportions from it.
		var oldSki = new SkiSettings(editedSki);
		int sliderIndex = 0;
		if(button == ButtonCarveMore) editedSki.carve++; 
		else if(button == ButtonCarveLess) editedSki.carve--; 
		else if(button == ButtonGripMore) {editedSki.grip++; sliderIndex = 1;}
		else if(button == ButtonGripLess) {editedSki.grip--; sliderIndex = 1;}
		else if(button == ButtonSpeedMore) {editedSki.speed++; sliderIndex = 2;}
		else if(button == ButtonSpeedLess) {editedSki.speed--; sliderIndex = 2;}
		// Only a total above 100 triggers redistribution, so lowering a value leaves the total
		// below 100; from 40/30/30, carve up to 41 truncates both shares to 0 and the tie
		// correction gives 41/29/30.
		if (editedSki.TotalGrip() > 100)
			AddSkiValues(sliderIndex, oldSki);
		RefreshView();
	}

    private void _button_onSliderValueChanged(Slider slider)
	{
		var oldSki = new SkiSettings(editedSki);
		// All three sliders are read back, and only the moved one is treated as the driver.
		editedSki.carve = (int) SliderSkiCarve.Value;
		editedSki.grip = (int) SliderSkiGrip.Value;
		editedSki.speed = (int) SliderSkiSpeed.Value;

		int sliderIndex = 0;
		if(slider == SliderSkiGrip) sliderIndex = 1; else if(slider == SliderSkiSpeed) sliderIndex = 2; 
		// Unlike the buttons, a slider move always redistributes.
		AddSkiValues(sliderIndex, oldSki);
		RefreshView();
	}

    public override 
void OnActivate()
	{
		base.OnActivate();
		// editedSki is rebuilt from savedSki on every activation, and HasSkiChanged compares the
		// two.
		editedSki = new SkiSettings(savedSki);

		SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceSkiAdvanced", null));

		((Control)(object)RootControl).LayoutChanged = gui_OnResized;
		// All six buttons share one handler that tells them apart by reference, and the three
		// sliders do the same.
		ButtonCarveMore.OnClick = _button_onClick;
		ButtonSpeedMore.OnClick = _button_onClick;
		ButtonCarveLess.OnClick = _button_onClick;
		ButtonSpeedLess.OnClick = _button_onClick;
		ButtonGripLess.OnClick = _button_onClick;
		ButtonGripMore.OnClick = _button_onClick;
		SliderSkiSpeed.ValueChanged = _button_onSliderValueChanged;
		SliderSkiGrip.ValueChanged = _button_onSliderValueChanged;
		SliderSkiCarve.ValueChanged = _button_onSliderValueChanged;
		RefreshView();
	}

    private void gui_OnResized()
	{
		// The carve image width serves as the full width for all three bars.
		cachedWidth = ImageProgressCarve.GetBounds().width;
		RefreshView();
	}

    #endregion
}
