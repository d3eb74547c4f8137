/*
 * Tests the race controls: the tilt, button and pad steering schemes, their on-screen views, the
 * replay overlay, and the screens that choose and save a scheme. Helpers fix an order: the control
 * root exists first, the HUD scene is built so views can find their objects by name, and each
 * frame sets Input.touches, runs a frame, and updates the scheme before its view. The scheme name
 * lives in the current profile's Controls, which ties the race, the settings screens and the HUD
 * together. The expected normalised positions treat the screen as 1280 by 720 pixels.
 */
using System;
using Appearances;
using AvatarCustomization;
using Bitwise;
using Core;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using RaceControls;
using Skiing;
using UnityEngine;
using Xunit;

public class ControlsTests : GameTest
{
    private static ProfileManager Profiles()
    {
        ControlNode.EnsureRoot();
        // Loads the app config before the profile root is made, so the Controls the tests set
        // belong to a loaded profile.
        AppConfig.LoadAppConfig(true);
        return State.EnsureRoot<ProfileManager>();
    }

    // One frame of the race: the root node takes the touches, then the scheme and its view read them, as the HUD does.
    private static void Frame(TouchControl scheme, FadeControl view, params Touch[] touches)
    {
        Input.touches = touches;
        FrameLoop.RunFrame();
        scheme.Update();
        if (view != null) view.Update();
    }

    private static Touch Finger(int id, float x, float y, TouchPhase phase)
    {
        return new Touch { fingerId = id, position = new Vector2(x, y), phase = phase };
    }

    // The HUD scene's input and replay overlay, found by name as the race controls look it up.
    private static void InputOverlay()
    {
        ControlNode.EnsureRoot();
        RaceScene.HudScene();
    }

    // A race on the shipped track with the scheme saved in the profile, its live controls made and handed to the HUD.
    private static ModeGameRace StartRace(string scheme)
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        InputOverlay();
        // The scheme is stored before the race mode is made, so the live controls are built from
        // it.
        State.EnsureRoot<ProfileManager>().CurrentProfile.Controls["CurrentScheme"] = scheme;
        ModeGameRace race = State.EnsureRoot<ModeGameRace>();
        // the race world that the mode makes when it is activated, here on the shipped track without its scenes
        typeof(ModeGameRace).GetProperty("RaceWorld").SetValue(race, world);
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        race.SetRaceData(run, null);
        race.SetReplayMode(false);
        RaceScene.Ski(world, run);
        return race;
    }

    [Fact]
    public void TiltingTheDeviceSteersTheSkierOfARunningRace()
    {
        ModeGameRace race = StartRace("TiltAuto");
        // TiltAuto is shown on the HUD as StartButtons.
        Assert.IsType<StartButtons>(State.EnsureRoot<Hud>().InputView);

        // An x tilt of 0.25 with z -1 is held for 300 frames; the skier ends with linksRechts 500
        // and hockeBremse 1000, and has moved right of x 0.1.
        Input.acceleration = new Vector3(0.25f, 0f, -1f);
        for (int i = 0; i < 300; i++)
        {
            FrameLoop.RunFrame();
            race.UpdateOrdered();
        }

        RaceController skier = race.RaceWorld.getLiveSkier().GetData();
        Assert.Equal(500, skier.linksRechts);
        Assert.Equal(1000, skier.hockeBremse);
        Assert.True(race.RaceWorld.getLiveSkier().GetCurrentPosition().X > 0.1);
    }

    [Fact]
    public void WhileTheRaceIsPausedTheControlsDoNotFade()
    {
        ModeGameRace race = StartRace("TiltMan");
        FadeControl view = State.EnsureRoot<Hud>().InputView;
        GameObject throttle = GameObject.Find("Input").transform.Find("InputThrottle/Throttle").gameObject;
        FrameLoop.RunFrame();
        view.Update();

        // While paused, the throttle stays visible through 200 frames; unpaused, the same 200
        // frames let it fade out and deactivate.
        race.SetPaused(true);
        for (int i = 0; i < 200; i++)
        {
            FrameLoop.RunFrame();
            view.Update();
        }
        Assert.True(throttle.activeInHierarchy);
        race.SetPaused(false);
        for (int i = 0; i < 200; i++)
        {
            FrameLoop.RunFrame();
            view.Update();
        }
        Assert.False(throttle.activeSelf);
    }

    [Fact]
    public void TheSavedSensitivityScalesTheTiltAndTheSteeringStopsAtFullLock()
    {
        ProfileManager profiles = Profiles();
        profiles.CurrentProfile.Controls["CurrentScheme"] = "TiltAuto";
        // both tilt schemes share one gain: the last one reset sets it
        profiles.CurrentProfile.Controls["TiltAutoSensitivity"] = "1";
        profiles.CurrentProfile.Controls["TiltManSensitivity"] = "1";
        // ResetSent hands back the live steering control built from the saved scheme.
        SteeringControl tilt = new ControlSchemeOptions().ResetSent();

        // Saved sensitivity 1 is gain 4, as the next test shows; a 0.1 tilt gives 0.2 at gain 1,
        // so 0.8 here.
        Input.acceleration = new Vector3(0.1f, 0f, -1f);
        Frame(tilt, null);
        Assert.Equal(0.8f, tilt.GetBrakeAmount(), 4);

        // A -0.3 tilt would give -0.6 * 4 = -2.4, which is held at full lock, -1.
        Input.acceleration = new Vector3(-0.3f, 0f, -1f);
        Frame(tilt, null);
        Assert.Equal(-1f, tilt.GetBrakeAmount());
    }

    [Fact]
    public void TiltSensitivityRunsTheGainFromAHalfThroughOneToFourAndAChangeIsSavedOnce()
    {
        XmlDictionary<string> saved = Profiles().CurrentProfile.Controls;
        TiltSteeringControl tilt = new TiltSteeringControl("TiltMan", false);
        Input.acceleration = new Vector3(0.1f, 0f, -1f);
        float[] gains = new float[5];
        for (int i = 0; i < 5; i++)
        {
            // Sensitivities 0, 0.25, 0.5, 0.75 and 1 give gains 0.5, 0.75, 1, 2.5 and 4: linear
            // from 0.5 to 1 over the lower half, and from 1 to 4 over the upper half (0.75 gives 1
            // + 0.5 * 3).
            tilt.SetSensitivity(i * 0.25f);
            tilt.Update();
            gains[i] = tilt.GetBrakeAmount() / 0.2f;
        }
        Assert.Equal(new[] { 0.5f, 0.75f, 1f, 2.5f, 4f }, Array.ConvertAll(gains, g => (float)Math.Round(g, 3)));

        // The first CanSteer after the changes finds the sensitivity saved as "1"; a second call
        // returns false, so the change is saved only once.
        Assert.True(tilt.CanSteer());
        Assert.Equal("1", saved["TiltManSensitivity"]);
        Assert.False(tilt.CanSteer());
    }

    [Fact]
    public void TouchPedalsBrakeOnTheLeftAndAccelerateOnTheRightForAFingerThatComesDownOnThemBelowTheTopFifth()
    {
        ControlNode.EnsureRoot();
        TiltSteeringControl tilt = new TiltSteeringControl("TiltMan", false);

        // A finger coming down at (100,100) on the left half brakes: throttle -1.
        Frame(tilt, null, Finger(1, 100f, 100f, TouchPhase.Began));
        Assert.Equal(-1f, tilt.GetThrottleAmount());
        // At y 700 the finger is in the top fifth (above 0.8 * 720 = 576), so it presses no pedal.
        Frame(tilt, null, Finger(1, 100f, 100f, TouchPhase.Ended), Finger(2, 1000f, 700f, TouchPhase.Began));
        Assert.Equal(0f, tilt.GetThrottleAmount());
        // Moving that finger down does not press the pedal, because only where a finger came down
        // counts.
        Frame(tilt, null, Finger(2, 1000f, 100f, TouchPhase.Moved));
        Assert.False(tilt.GetThrottlePedal().IsPressed());
        // A new finger coming down at (1000,100) accelerates; the pedal's position is normalised
        // to 1000/1280 and 100/720.
        Frame(tilt, null, Finger(2, 1000f, 100f, TouchPhase.Ended), Finger(3, 1000f, 100f, TouchPhase.Began));
        Assert.Equal(1f, tilt.GetThrottleAmount());
        Assert.Equal(new Vector2(1000f / 1280f, 100f / 720f), tilt.GetThrottlePedal().Position);
    }

    [Fact]
    public void ButtonsSteerLeftAndRightAndTheMiddleOneBrakes()
    {
        ControlNode.EnsureRoot();
        DigitalSteeringControl buttons = new DigitalSteeringControl("Digital");

        // The left button alone steers -1 and leaves the throttle at 1.
        Frame(buttons, null, Finger(1, 100f, 100f, TouchPhase.Began));
        Assert.Equal(-1f, buttons.GetSteerAmount());
        Assert.Equal(1f, buttons.GetThrottleAmount());
        // Holding left and right together cancels out to 0.
        Frame(buttons, null, Finger(1, 100f, 100f, TouchPhase.Stationary), Finger(2, 1200f, 100f, TouchPhase.Began));
        Assert.Equal(0f, buttons.GetSteerAmount());
        // With left released and right still held, the middle finger at 640 brakes (throttle -1)
        // while the right button steers 1.
        Frame(buttons, null, Finger(1, 100f, 100f, TouchPhase.Ended), Finger(2, 1200f, 100f, TouchPhase.Stationary), Finger(3, 640f, 100f, TouchPhase.Began));
        Assert.Equal(1f, buttons.GetSteerAmount());
        Assert.Equal(-1f, buttons.GetThrottleAmount());
    }

    [Fact]
    public void ThePadSteersByTheFingersSidewaysDistanceFromWhereItTouchedDown()
    {
        ControlNode.EnsureRoot();
        PadSteeringControl pad = new PadSteeringControl("PadMan", false);

        // Where the finger touches down becomes the pad's origin and steers 0.
        Frame(pad, null, Finger(1, 320f, 200f, TouchPhase.Began));
        Assert.Equal(0f, pad.GetSteerAmount());
        // 64 px right of the origin gives 0.5, so full lock is at 128 px.
        Frame(pad, null, Finger(1, 384f, 200f, TouchPhase.Moved));
        Assert.Equal(0.5f, pad.GetSteerAmount(), 4);
        // 220 px left is past full lock and is held at -1; a second finger elsewhere sets the
        // throttle to 1 without moving the origin, which stays at 320/1280 = 0.25 and 200/720.
        Frame(pad, null, Finger(1, 100f, 200f, TouchPhase.Moved), Finger(2, 1000f, 50f, TouchPhase.Began));
        Assert.Equal(-1f, pad.GetSteerAmount());
        Assert.Equal(1f, pad.GetThrottleAmount());
        Assert.Equal(new Vector2(0.25f, 200f / 720f), pad.PadOrigin);
    }

    [Fact]
    public void ButtonsFadeOutAfterThreeSecondsAndComeBackUnderTheFinger()
    {
        InputOverlay();
        DigitalSteeringControl buttons = new DigitalSteeringControl("Digital");
        ButtonSteeringControls view = new ButtonSteeringControls(buttons);
        GameObject left = GameObject.Find("Left");
        Transform holder = GameObject.Find("InputLeft").transform;
        view.OnShow();

        // The buttons are still visible after 170 frames and are gone by frame 190.
        for (int i = 0; i < 170; i++) Frame(buttons, view);
        Assert.True(left.activeInHierarchy);
        for (int i = 0; i < 20; i++) Frame(buttons, view);
        Assert.False(left.activeSelf);

        // A touch brings them back at half alpha, with their holder 32 px from the corner,
        // normalised to 32/1280 and 32/720.
        Frame(buttons, view, Finger(1, 10f, 10f, TouchPhase.Began));
        Assert.True(left.activeInHierarchy);
        Assert.Equal(0.5f, left.GetComponent<GUITexture>().color.a);
        Assert.Equal(new Vector3(32f / 1280f, 32f / 720f, 0f), holder.position);
    }

    [Fact]
    public void StartButtonsShowNoThrottleWithAutoThrottle()
    {
        InputOverlay();
        GameObject brake = GameObject.Find("Brake");
        GameObject throttle = GameObject.Find("Throttle");
        TiltSteeringControl auto = new TiltSteeringControl("TiltAuto", true);
        StartButtons view = new StartButtons(auto);
        view.OnShow();
        // With the automatic throttle, the brake shows and the throttle is hidden.
        Frame(auto, view);
        Assert.True(brake.activeInHierarchy);
        Assert.False(throttle.activeInHierarchy);
    }

    [Fact]
    public void ThePadShowsWhereItWasTouchedAndKeepsTheThumbInsideIt()
    {
        InputOverlay();
        Transform background = GameObject.Find("InputPadBackground").transform;
        Transform thumb = GameObject.Find("InputPadThumb").transform;
        PadSteeringControl pad = new PadSteeringControl("PadAuto", true);
        PadSteeringControls view = new PadSteeringControls(pad);
        view.OnShow();

        // The background sits where the finger came down, at (320/1280, 360/720).
        Frame(pad, view, Finger(1, 320f, 360f, TouchPhase.Began));
        Frame(pad, view, Finger(1, 960f, 360f, TouchPhase.Moved));
        Assert.Equal(new Vector3(0.25f, 0.5f, 0f), background.position);
        // Dragged 640 px right, the thumb stops 128 - 32 = 96 px right of the centre, while
        // steering is at full lock 1.
        Assert.Equal(0.25f + (128f - 32f) / 1280f, thumb.position.x, 5);
        Assert.Equal(1f, pad.GetSteerAmount());
    }

    [Fact]
    public void ReplaySpeedButtonsAnswerATapAndFadeSlowlyAfterRelease()
    {
        InputOverlay();
        GameObject slower = GameObject.Find("Slower");
        SpeedInputHandler handler = new SpeedInputHandler("Replay");
        ReplayOverlay view = new ReplayOverlay(handler);
        view.OnShow();
        // Unused, the replay buttons are hidden within 80 frames.
        for (int i = 0; i < 80; i++) Frame(handler, view);
        Assert.False(slower.activeSelf);

        // The tap is given both as a touch and as a held mouse button at the same point before the
        // handler and view update.
        Input.touches = new[] { Finger(1, 50f, 50f, TouchPhase.Began) };
        FrameLoop.RunFrame();
        Input.mousePosition = new Vector3(50f, 50f, 0f);
        Input.SetKey(KeyCode.Mouse0, true);
        handler.Update();
        view.Update();
        Assert.True(handler.slowerPressed);
        Assert.False(handler.fasterPressed);
        Assert.True(slower.activeInHierarchy);
        Assert.Equal(0.5f, slower.GetComponent<GUITexture>().color.a);
        Assert.True(GameObject.Find("Speed") != null);

        Input.SetKey(KeyCode.Mouse0, false);
        // After release, alpha drops from 0.5 to 0.275 over 30 frames, and the button is hidden 15
        // frames later.
        for (int i = 0; i < 30; i++) Frame(handler, view, Finger(1, 50f, 50f, TouchPhase.Ended));
        Assert.Equal(0.275f, slower.GetComponent<GUITexture>().color.a, 3);
        for (int i = 0; i < 15; i++) Frame(handler, view);
        Assert.False(slower.activeSelf);
    }

    [Fact]
    public void TheReplayShowsTheRecordedSkiersBrakeAndThrottle()
    {
        InputOverlay();
        GameObject brake = GameObject.Find("InputBrake");
        GameObject throttle = GameObject.Find("InputThrottle");
        SpeedInputHandler handler = new SpeedInputHandler("Replay");
        ReplayOverlay view = new ReplayOverlay(handler);
        RaceController skier = new RaceController();
        view.setCamSkierControl(skier);

        // A negative hockeBremse shows the brake, and a positive one shows the throttle instead.
        skier.hockeBremse = -500;
        Frame(handler, view);
        Assert.True(brake.activeInHierarchy);
        Assert.False(throttle.activeInHierarchy);
        skier.hockeBremse = 300;
        Frame(handler, view);
        Assert.False(brake.activeInHierarchy);
        Assert.True(throttle.activeInHierarchy);
    }

    private class ControlsApplication : MagicApplication
    {
    }

    // A screen of the race opened with the scheme saved in the profile, as the race's schemes are made when a screen asks for them.
    private static T OpenWithScheme<T>(string scheme) where T : State
    {
        Profiles().CurrentProfile.Controls["CurrentScheme"] = scheme;
        State.EnsureRoot<ScreenManager>();
        State.EnsureRoot<ControlsApplication>().GuiSkin = GUI.skin;
        // The string table is destroyed and loaded again, so the screen reads its texts from a
        // freshly loaded table.
        StringTable.Destroy();
        StringTable.GetData();
        State.EnsureRoot<ModeGameRace>().OnLateUpdate();
        T screen = State.EnsureRoot<T>();
        // The screen joins the control tree, and one frame lets it set itself up before the test
        // reads it.
        ControlNode.GetRoot().AddChild(screen);
        FrameLoop.RunFrame();
        return screen;
    }

    [Fact]
    public void TheControlScreenPagesThroughTheSchemesFromTheSavedOneAndItsSliderSetsTheTiltSensitivity()
    {
        StateGameMobileRaceControls screen = OpenWithScheme<StateGameMobileRaceControls>("TiltMan");

        // Paging covers the five schemes in this order and starts on the saved TiltMan.
        Assert.Equal(new[] { "TiltAuto", "TiltMan", "Digital", "PadAuto", "PadMan" }, screen.SwipeUnits.ConvertAll(u => u.SchemeName));
        Assert.Equal("TiltMan", screen.CurrentSwipeUnit.SchemeName);
        Assert.True(screen.CanvasSensitivity.Visible);
        Rect slider = screen.SliderSensitivity.GetBounds();
        // The mouse y is flipped, because GUI rects count from the top and mouse positions from
        // the bottom; a press at the slider's right end gives sensitivity 1.
        Input.mousePosition = new Vector3(slider.xMax - 1f, Screen.height - slider.center.y, 0f);
        Input.SetKey(KeyCode.Mouse0, true);
        FrameLoop.RunFrame();
        Assert.Equal(1f, ((TiltSteeringControl)screen.CurrentSwipeUnit.Scheme).GetSensitivity(), 2);

        // ButtonSwipeMore steps one scheme on, from TiltMan to Digital.
        Click(((Control)screen.RootControl).GetControlById<Button>("ButtonSwipeMore"));
        Assert.Equal("Digital", screen.CurrentSwipeUnit.SchemeName);
    }

    [Fact]
    public void TheHintShowsTheChosenSchemeAndRocksItOnlyForTilt()
    {
        StateGameMobileRaceControlHint hint = OpenWithScheme<StateGameMobileRaceControlHint>("TiltAuto");
        for (int i = 0; i < 12; i++) FrameLoop.RunFrame();
        Assert.True(hint.CanvasControls.Visible);
        // After 12 frames the tilt hint is rotated by 15 degrees, while the Digital hint is not
        // rotated.
        Assert.Equal(15f, hint.ImageControls.GetRotation(), 3);

        FrameLoop.Reset();
        hint = OpenWithScheme<StateGameMobileRaceControlHint>("Digital");
        for (int i = 0; i < 12; i++) FrameLoop.RunFrame();
        Assert.Equal(0f, hint.ImageControls.GetRotation());
    }

    [Fact]
    public void TheSchemePickedOnTheRacesSettingsScreenIsSavedTakenByTheHudAndSteersTheRace()
    {
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT);
        StateGameRaceStartMenu menu = State.EnsureRoot<StateGameRaceStartMenu>();
        Click(menu.ButtonSettings);
        FrameLoop.Run(60);
        StateGameMobileOptions options = (StateGameMobileOptions)State.EnsureRoot<StateGameOptions>();
        // Three presses of the right button land on Digital.
        for (int i = 0; i < 3; i++) Click(options.ButtonControlRight);
        Assert.Equal("Digital", options.CurrentRaceControlUnit.SchemeName);
        Click(menu.ButtonBack);

        // Leaving the menu closes the options, saves Digital to the profile, and switches the HUD
        // view and the race's live controls to it.
        Assert.False(options.IsActive());
        Assert.Equal("Digital", State.EnsureRoot<ProfileManager>().CurrentProfile.Controls["CurrentScheme"]);
        Assert.IsType<ButtonSteeringControls>(State.EnsureRoot<Hud>().InputView);
        Assert.Equal("Digital", ((ControlSchemeOptions)race.LiveControls).ResetSent().ControlName);

        Click(menu.ButtonStart);
        // A click in the middle and 240 frames get the race running; a finger then held near the
        // top right steers with the right button, so linksRechtsDigital reads 1000.
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), true);
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), false);
        for (int i = 0; i < 240; i++) FrameLoop.RunFrame();
        Touch(new Vector2(Screen.width - 20f, Screen.height - 20f), TouchPhase.Began);
        for (int i = 0; i < 3; i++) Touch(new Vector2(Screen.width - 20f, Screen.height - 20f), TouchPhase.Stationary);
        Assert.Equal(1000, race.RaceWorld.getLiveSkier().GetData().linksRechtsDigital);
    }
}
