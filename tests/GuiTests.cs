/*
 * Tests the GUI controls by opening a screen state whose layout is read from a named document,
 * then feeding mouse, touch, key, wheel and typed input through frames and checking bounds,
 * styles, selection and animation state. OpenScreen ensures the root, screen manager and
 * application, sets the skin, reloads config and strings, and adds a StateGuiTest, whose fields
 * then hold the layout's controls of the same id. Gesture helpers that need per-frame updates are
 * driven by EachFrame, which hangs their Update on a scene behaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bitwise;
using ColorPicking;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Records;
using UnityEngine;
using Xunit;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class GuiTests : GameTest
{
    // A screen made as the game makes its screens: it loads its layout on activation and its fields get the controls by id.
    public class StateGuiTest : State
    {
        /// <summary>
        /// Static so that OpenScreen can choose the document before EnsureRoot creates the state,
        /// and OnActivate reads it when the state is added under the root.
        /// </summary>
        public static string Layout;
        public Canvas CanvasMain;
        public Label SNOW;
        public Text ICE;
        public Button ButtonOk;
        public Image ImageIcon;
        public RadioButton RadioButtonA;
        public RadioButton RadioButtonB;
        public CheckBox CheckBoxSound;
        public Slider Slider;
        public TextInput TextInputName;

        public override void OnActivate()
        {
            base.OnActivate();
            // In the broken-layout test this leaves the screen with a null root control.
            SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, Layout, null));
        }

        /// <summary>
        /// Only usable once a layout is set, because RootControl is cast to Control before the id
        /// lookup.
        /// </summary>
        public T Find<T>(string id) where T : Control
        {
            return ((Control)RootControl).GetControlById<T>(id);
        }
    }

    // the application whose skin the controls take their styles from
    public class GuiTestApplication : MagicApplication
    {
    }

    // the owner of a list button, as a list of them would be
    private class ListOwner : iH
    {
        /// <summary>
        /// A records the confirmation and a records the button's current state name, so Calls keeps
        /// the order in which the button reports.
        /// </summary>
        public List<string> Calls = new List<string>();
        public void A(ListButton button) { Calls.Add("confirmed"); }
        public void a(ListButton button) { Calls.Add(button.GetState().ToString()); }
    }

    // what a screen's update runs each frame (a gesture, a fader...), here run by a behaviour of the scene
    private class Updater : MonoBehaviour
    {
        public Action Tick;
        /// <summary>
        /// Tick must be set before the first frame, or invoking the null delegate throws.
        /// </summary>
        public void Update() { Tick(); }
    }

    private static StateGuiTest OpenScreen(string layout)
    {
        ControlNode.EnsureRoot();
        State.EnsureRoot<ScreenManager>();
        State.EnsureRoot<GuiTestApplication>().GuiSkin = GUI.skin;
        AppConfig.LoadAppConfig(true);
        // Destroying the table before GetData forces a fresh load, so a language set by an earlier
        // test does not carry over.
        StringTable.Destroy();
        StringTable.GetData();
        StateGuiTest.Layout = layout;
        StateGuiTest state = State.EnsureRoot<StateGuiTest>();
        ControlNode.GetRoot().AddChild(state);
        // One frame runs before returning, so callers see the screen after a frame of processing.
        FrameLoop.RunFrame();
        return state;
    }

    private static void EachFrame(Action tick)
    {
        // Each call creates a new GameObject, and its Updater calls tick every frame from then on.
        new GameObject("Updater").AddComponent<Updater>().Tick = tick;
    }

    [Fact]
    public void AScreenReadsItsLayoutIntoStyledControlsThatItsFieldsReceive()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        Control root = (Control)state.RootControl;

        Assert.Equal("GuiTestScreen", root.GetId());
        Assert.Same(root.GetControlById<Button>("ButtonOk"), state.ButtonOk);
        Assert.IsType<Text>(state.ICE);
        Assert.IsType<CheckBox>(state.CheckBoxSound);
        Assert.IsType<GridItem>(root.GetControlById<Control>("GridItemB"));
        // The test expects both radio buttons whose ids start with "Radio", A before B.
        Assert.Equal(new[] { "RadioButtonA", "RadioButtonB" }, root.FindControlsByIdPrefix<RadioButton>("Radio").ConvertAll(c => c.GetId()));
        // The label's 24 and red, against the button's 14, show that each control takes its own
        // style.
        Assert.Equal(24, state.SNOW.GetStyle().fontSize);
        Assert.Equal(Color.red, state.SNOW.GetTextColor());
        Assert.Equal(14, state.ButtonOk.GetStyle().fontSize);
        Assert.Equal("Snow", state.SNOW.GetText());
    }

    [Fact]
    public void ALayoutWithoutItsApplicationOrNoLayoutAtAllIsReportedAndLeavesTheScreenWithoutRoot()
    {
        // Console.Error is swapped for a StringWriter to capture the reports and is restored in
        // finally, so later tests keep the real stream.
        TextWriter console = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            Assert.Null(OpenScreen("GuiTestBroken").RootControl);
            Assert.Contains("loading of 'GuiTestBroken' failed", errors.ToString());
            // For a document that does not exist, LoadGuiSource returns null and writes a failure
            // report.
            Assert.Null(GuiReader.LoadGuiSource(State.EnsureRoot<StateGuiTest>(), "GuiTestNoSuchLayout"));
            Assert.Contains("failed to load document 'GuiTestNoSuchLayout'", errors.ToString());
        }
        finally
        {
            Console.SetError(console);
        }
    }

    [Fact]
    public void ControlsAreLaidOutFromTheirEdgesSizesAndCentresInsideTheirParents()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");

        // SNOW sits 10 inside CanvasMain's corner at (20,10). ButtonOk is centred horizontally: 20
        // + 1240/2 = 640, and 640 − 50 = 590. Its bottom at 690 is 20 above the canvas bottom at
        // 710. ImageIcon ends at 1250, 10 inside the right edge at 1260. CanvasCentred's middle,
        // 335 + 25 = 360, equals 10 + 700/2.
        Assert.Equal(new Rect(20f, 10f, 1240f, 700f), state.CanvasMain.GetBounds());
        Assert.Equal(new Rect(30f, 20f, 200f, 30f), state.SNOW.GetBounds());
        Assert.Equal(new Rect(590f, 650f, 100f, 40f), state.ButtonOk.GetBounds());
        Assert.Equal(new Rect(630f, 20f, 620f, 175f), state.ImageIcon.GetBounds());
        Assert.Equal(new Rect(10f, 335f, 100f, 50f), state.Find<Control>("CanvasCentred").GetBounds());
    }

    [Fact]
    public void GridRowsShareOutTheirItemsWidthsAndItemsAlignWhatTheyHold()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");

        // The items are 95 wide with a 10 gap, since 425 − (320 + 95) = 10. The button is centred
        // in item B: 425 + 95/2 = 472.5 and 472.5 − 25 = 447.5, and it is top-aligned at 160.
        Assert.Equal(new Rect(320f, 160f, 95f, 50f), state.Find<Control>("GridItemA").GetBounds());
        Assert.Equal(new Rect(425f, 160f, 95f, 50f), state.Find<Control>("GridItemB").GetBounds());
        Assert.Equal(new Rect(447.5f, 160f, 50f, 20f), state.Find<Control>("ButtonInGrid").GetBounds());

    }

    [Fact]
    public void AButtonClicksOnAReleaseInsideItWhileItAndItsParentsAreShownAndEnabled()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        int clicks = 0;
        state.ButtonOk.OnClick = b => clicks++;

        Click(state.ButtonOk.GetCenter());
        Assert.Equal(1, clicks);

        // Pressing on the button and releasing over the label must not click. Clicking while the
        // parent canvas is disabled or hidden must not click either, so the count stays 1.
        Mouse(state.ButtonOk.GetCenter(), true);
        Mouse(state.SNOW.GetCenter(), false);
        state.CanvasMain.SetEnabled(false);
        Click(state.ButtonOk.GetCenter());
        state.CanvasMain.SetEnabled(true);
        state.CanvasMain.Visible = false;
        Click(state.ButtonOk.GetCenter());
        Assert.Equal(1, clicks);
        Assert.False(state.ButtonOk.IsVisibleInHierarchy());
    }

    [Fact]
    public void AnAlphaFaderFadesAControlAndItsChildrenAfterItsDelayThenReports()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        bool finished = false;
        AlphaFader fader = new AlphaFader(state.CanvasMain, 0.5f, 0f, () => finished = true, 0.25f);
        fader.Start();
        EachFrame(fader.Update);

        // The asserts fit 1/60 s frames. After 15 frames (0.25 s) the delay has only just ended
        // and alpha is still 1. After 30 frames the fade is 0.25 s into its 0.5 s, so alpha is
        // about 0.5. After 46 it is 0, the callback has run and the fader has stopped.
        FrameLoop.Run(15);
        Assert.Equal(1f, state.ButtonOk.Tint.a);
        FrameLoop.Run(15);
        Assert.Equal(0.5f, state.ButtonOk.Tint.a, 2);
        FrameLoop.Run(16);
        Assert.Equal(0f, state.CanvasMain.Tint.a);
        Assert.True(finished);
        Assert.False(fader.IsRunning());
    }

    [Fact]
    public void RadioButtonsOfAGroupExcludeEachOtherAndACheckBoxToggles()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        int checks = 0;
        state.CheckBoxSound.OnClick = b => checks++;

        Click(state.RadioButtonB.GetCenter());
        Assert.True(state.RadioButtonB.IsSelected());
        Assert.False(state.RadioButtonA.IsSelected());
        // Clicking the already selected radio button keeps it selected. The check box flips on
        // each click and reports both.
        Click(state.RadioButtonB.GetCenter());
        Assert.True(state.RadioButtonB.IsSelected());

        Click(state.CheckBoxSound.GetCenter());
        Assert.True(state.CheckBoxSound.Selected);
        Click(state.CheckBoxSound.GetCenter());
        Assert.False(state.CheckBoxSound.Selected);
        Assert.Equal(2, checks);
    }

    [Fact]
    public void ASliderFollowsTheHeldMouseAndATextInputTakesWhatIsTypedOnceFocused()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        int changes = 0;
        state.Slider.ValueChanged = s => changes++;
        Rect slider = state.Slider.GetBounds();

        // Both readings fit value = offset / 20: 150 px gives 7.5 and 50 px gives 2.5. Releasing
        // at 150 leaves 2.5, so only the held mouse moves the value, giving two changes.
        Mouse(new Vector2(slider.x + 150f, slider.center.y), true);
        Assert.Equal(7.5f, state.Slider.Value, 3);
        Mouse(new Vector2(slider.x + 50f, slider.center.y), true);
        Mouse(new Vector2(slider.x + 150f, slider.center.y), false);
        Assert.Equal(2.5f, state.Slider.Value, 3);
        Assert.Equal(2, changes);

        // Text typed before the field has focus is ignored.
        Input.inputString = "Anna";
        FrameLoop.RunFrame();
        Assert.Null(state.TextInputName.GetText());
        Click(state.TextInputName.GetCenter());
        // After the click, "Ab1cdefghij" becomes "Abcdefgh": the digit is dropped and the rest is
        // cut to eight characters. A backspace then removes the last one.
        Input.inputString = "Ab1cdefghij";
        FrameLoop.RunFrame();
        Assert.Equal("Abcdefgh", state.TextInputName.GetText());
        Input.inputString = "\b";
        FrameLoop.RunFrame();
        Assert.Equal("Abcdefg", state.TextInputName.GetText());
        Assert.True(state.TextInputName.GetChildren());
        state.TextInputName.SetText("Anna 2");
        Assert.False(state.TextInputName.GetChildren());
    }

    [Fact]
    public void LabelsAndTextsShowTheirTranslatedStringsInTheChosenLanguage()
    {
        StateGuiTest state = OpenScreen("GuiTestScreen");
        Assert.Equal("Ice", state.ICE.GetText());

        // After the language changes, the test relies on ApplyTooltipToTree over the whole tree to
        // refresh the texts shown.
        StringTable.Set("language", "de");
        Control.ApplyTooltipToTree(ControlNode.GetRoot());
        Assert.Equal("Schnee", state.SNOW.GetText());
        Assert.Equal("Eis", state.ICE.GetText());
    }

    [Fact]
    public void AToggleButtonAndAListButtonKeepTheStatesTheirInputLeavesThemIn()
    {
        StateGuiTest state = OpenScreen("GuiTestGestures");
        int changes = 0;
        ToggleButton toggle = new ToggleButton(state.Find<Canvas>("CanvasToggle"), () => changes++);
        // Each click flips the toggle and swaps which of the on and off images is visible; two
        // clicks give two changes.
        Click(state.Find<Button>("ButtonToggle").GetCenter());
        Assert.True(toggle.IsOn());
        Assert.True(state.Find<Image>("ImageOn").Visible);
        Assert.False(state.Find<Image>("ImageOff").Visible);
        Click(state.Find<Button>("ButtonToggle").GetCenter());
        Assert.False(toggle.IsOn());
        Assert.Equal(2, changes);

        ListOwner owner = new ListOwner();
        ListButton button = new ListButton(owner);
        button.SetCanvas(state.Find<Canvas>("CanvasListButton"));
        EachFrame(button.Update);
        Vector2 centre = state.Find<Canvas>("CanvasListButton").GetCenter();
        // A stationary touch over the canvas, then a press and release, should take the button
        // through Over, Down and Selected before the owner's confirmation. A later touch elsewhere
        // leaves it Selected.
        Touch(centre, TouchPhase.Stationary);
        Mouse(centre, true);
        Mouse(centre, false);
        Assert.Equal(ListButton.ButtonState.Selected, button.GetState());
        Assert.True(state.Find<Image>("ImageSelected").Visible);
        Assert.False(state.Find<Image>("ImageNormal").Visible);
        Assert.Equal(new[] { "Over", "Down", "Selected", "confirmed" }, owner.Calls.GetRange(owner.Calls.Count - 4, 4));
        Touch(Vector2.zero, TouchPhase.Stationary);
        Assert.Equal(ListButton.ButtonState.Selected, button.GetState());
    }

    [Fact]
    public void ASwipeAcrossTheViewportSnapsTheNextItemIntoItsCentre()
    {
        Application.platform = RuntimePlatform.Android;
        StateGuiTest state = OpenScreen("GuiTestGestures");
        SwipeAnimator swipe = new SwipeAnimator(state.Find<Canvas>("CanvasSwipe"));
        int index = -1;
        swipe.IndexChanged = (now, before) => index = now;
        swipe.Initialize();
        swipe.TrySnapToIndex(0);
        EachFrame(swipe.Update);
        // 200 frames let the snap settle, so item 0's centre matches the viewport's to whole
        // units.
        FrameLoop.Run(200);
        float centre = state.Find<Canvas>("CanvasViewport").GetCenter().x;
        Assert.Equal(centre, state.Find<Canvas>("CanvasContent0").GetCenter().x, 0);

        // The touch starts at x 250 and moves left in 20 px steps to 130, a 120 px drag toward
        // lower x, which the test expects to advance to item 1.
        Touch(new Vector2(250f, 100f), TouchPhase.Began);
        for (float x = 230f; x >= 130f; x -= 20f)
        {
            Touch(new Vector2(x, 100f), TouchPhase.Moved);
        }
        Touch(new Vector2(130f, 100f), TouchPhase.Ended);
        Touch(Vector2.zero, TouchPhase.Canceled);
        FrameLoop.Run(200);

        Assert.Equal(1, index);
        Assert.Same(state.Find<Canvas>("CanvasContent1"), swipe.CurrentItem());
        Assert.Equal(centre, state.Find<Canvas>("CanvasContent1").GetCenter().x, 0);
    }

    [Fact]
    public void TheSwipeButtonsAndTheScrollWheelStepThroughTheItemsWithinTheirEnds()
    {
        StateGuiTest state = OpenScreen("GuiTestGestures");
        ScrollWheelControl wheel = new ScrollWheelControl(state.Find<Canvas>("CanvasSwipe"));
        int index = -1;
        wheel.IndexChanged = (now, before) => index = now;
        wheel.Initialize();
        wheel.TrySnapToIndex(0);
        EachFrame(wheel.Update);
        FrameLoop.Run(2);
        // At index 0 the less button is disabled. A negative wheel step advances to 1, the more
        // button to 2, where more becomes disabled, and less steps back to 1.
        Assert.False(state.Find<Control>("ButtonSwipeLess").IsEnabled());

        Input.SetAxis("Mouse ScrollWheel", -1f);
        FrameLoop.RunFrame();
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Assert.Equal(1, index);
        Click(state.Find<Button>("ButtonSwipeMore").GetCenter());
        Assert.Equal(2, index);
        Assert.False(state.Find<Control>("ButtonSwipeMore").IsEnabled());
        Click(state.Find<Button>("ButtonSwipeLess").GetCenter());
        Assert.Equal(1, index);
    }

    [Fact]
    public void ADragScrollsAlongItsAxisWithInertiaAndATapReportsThePointInTheContent()
    {
        Application.platform = RuntimePlatform.Android;
        StateGuiTest state = OpenScreen("GuiTestGestures");
        Canvas list = state.Find<Canvas>("CanvasList");
        SnapDragControl drag = new SnapDragControl(list, PointerGesture.GestureAxis.Vertical);
        Vector2 tapped = Vector2.zero;
        drag.PositionChanged = p => tapped = p;
        drag.Initialize();
        EachFrame(drag.Update);
        FrameLoop.RunFrame();

        Touch(new Vector2(100f, 350f), TouchPhase.Began);
        Touch(new Vector2(140f, 330f), TouchPhase.Moved);
        Touch(new Vector2(140f, 310f), TouchPhase.Moved);
        // The 40 px x movement is ignored on the vertical axis, and after the two moves
        // scrollPosition.y is 30.
        Assert.Equal(new Vector2(0f, 30f), list.scrollPosition);
        Touch(new Vector2(140f, 310f), TouchPhase.Ended);
        Touch(Vector2.zero, TouchPhase.Canceled);
        // After release, inertia carries the scroll past 60. The position has settled within 60
        // frames, because 10 more frames leave it unchanged.
        FrameLoop.Run(60);
        float stopped = list.scrollPosition.y;
        Assert.True(stopped > 60f);
        FrameLoop.Run(10);
        Assert.Equal(stopped, list.scrollPosition.y);

        Touch(new Vector2(50f, 320f), TouchPhase.Began);
        Touch(new Vector2(50f, 320f), TouchPhase.Ended);
        // A tap reports its point shifted by the scroll offset: y becomes 320 + stopped.
        Assert.Equal(new Vector2(50f, 320f + stopped), tapped);
    }

    [Fact]
    public void ASpinnerTurnsAndAnImageSequenceStepsThroughItsFramesWhileShown()
    {
        StateGuiTest state = OpenScreen("GuiTestGestures");
        ImageSpinner spinner = new ImageSpinner(state.Find<Image>("ImageSpinner"));
        Assert.False(spinner.IsSpinning());
        spinner.Start();
        EachFrame(spinner.Update);
        FrameLoop.Run(10);
        // 10 frames turn the image by 72 degrees, 7.2 per frame; after StopSpinning the angle
        // stays put.
        Assert.Equal(72f, state.Find<Image>("ImageSpinner").GetRotation(), 2);
        spinner.StopSpinning();
        FrameLoop.Run(10);
        Assert.Equal(72f, state.Find<Image>("ImageSpinner").GetRotation(), 2);

        ImageSequence sequence = state.Find<ImageSequence>("ImageSequence");
        List<string> shown = new List<string>();
        sequence.Start();
        EachFrame(() => shown.Add(sequence.GetStyle().normal.background.name));
        FrameLoop.Run(14);
        // The samples taken at frames 1, 4, 7, 10 and 13 show the image advancing one frame every
        // three and wrapping after Spin03. ShowFrame then jumps straight to frame 2.
        Assert.Equal(new[] { "Spin00", "Spin01", "Spin02", "Spin03", "Spin00" }, new[] { shown[1], shown[4], shown[7], shown[10], shown[13] });
        sequence.ShowFrame(2);
        FrameLoop.RunFrame();
        Assert.Equal("Spin02", sequence.GetStyle().normal.background.name);
    }

    [Fact]
    public void AColourWheelPicksTheHueAndSaturationUnderTheMouseAndItsSliderTheBrightness()
    {
        StateGuiTest state = OpenScreen("GuiTestGestures");
        ColorWheelPicker picker = new ColorWheelPicker(state.Find<Image>("ImageWheel"), state.Find<Image>("ImageHandle"), state.Find<Slider>("SliderBrightness"));
        Vector2 centre = state.Find<Image>("ImageWheel").GetCenter();
        EachFrame(picker.Update);

        Touch(centre + new Vector2(50f, 0f), TouchPhase.Began);
        Mouse(centre + new Vector2(50f, 0f), true);
        // 50 px right of centre gives hue 0 at half saturation, (1, 0.5, 0.5). 50 px left gives
        // the opposite hue at the same saturation, (0.5, 1, 1). Brightness 0.5 then halves each
        // channel.
        Assert.Equal(new Color(1f, 0.5f, 0.5f), picker.CurrentColor());
        Assert.Equal(centre + new Vector2(50f, 0f), state.Find<Image>("ImageHandle").GetCenter());

        Touch(centre - new Vector2(50f, 0f), TouchPhase.Moved);
        Assert.Equal(new Color(0.5f, 1f, 1f), picker.CurrentColor());
        state.Find<Slider>("SliderBrightness").Value = 0.5f;
        FrameLoop.RunFrame();
        Assert.Equal(new Color(0.25f, 0.5f, 0.5f), picker.CurrentColor());
        Assert.True(picker.IsDragging());
    }

    [Fact]
    public void HsbColorsConvertToAndFromRgb()
    {
        // For (1, 0.5, 0) the maximum is 1 and the minimum 0, so saturation and brightness are 1
        // and the hue is 30/360. Alpha 0.8 is carried through the round trip.
        HsbColor orange = HsbColor.FromColor(new Color(1f, 0.5f, 0f, 0.8f));
        Assert.Equal(30f / 360f, orange.hue, 5);
        Assert.Equal(1f, orange.saturation);
        Assert.Equal(1f, orange.brightness);
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.8f), orange.ToUnityColor());

        Color teal = new Color(0.2f, 0.6f, 0.5f);
        Assert.Equal(teal, new HsbColor(teal).ToUnityColor());
        // Saturation 0 gives grey whatever the hue, brightness 0.5 makes each channel 0.5, and
        // Lerp halfway between saturations 1 and 0 gives 0.5.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), new HsbColor(0.7f, 0f, 0.5f).ToUnityColor());
        Assert.Equal(0f, HsbColor.FromColor(Color.black).brightness);
        Assert.Equal(0.5f, HsbColor.Lerp(new HsbColor(0.9f, 1f, 1f), new HsbColor(0.1f, 0f, 0f), 0.5f).saturation);
    }
}
