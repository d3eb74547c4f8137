/*
 * xUnit tests that drive the game's menu screens through a simulated frame loop. Each test starts
 * in the main menu as a named player and then clicks controls or feeds keys and text. It runs
 * frames so the state machine can switch screens, then asserts which states are active and what
 * reached the user config. Find looks up a control by id under a state's root control, and Press
 * holds a key down for one frame and releases it for two. UserConfig reads the config object that
 * the screens write their choices into.
 */
using System.Linq;
using Appearances;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    // frames for a screen's swipe to settle on its page
    private const int Settle = 90;

    // a screen with a text input, as a profile screen has one
    public class StateNameInput : State
    {
        public TextInput TextInputName;

        public override void OnActivate()
        {
            base.OnActivate();
            // Loads the GuiTestScreen layout and makes it the root control each time the state
            // activates, so its controls exist only after activation.
            SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "GuiTestScreen", null));
        }
    }

    // starts the game into the main menu as a new player, who names himself on the profile screen that opens
    private static StateGameMenuMain StartIntoMainMenu()
    {
        return GameStart.StartAsNamedPlayer("Racer_7");
    }

    /// <summary>
    /// Returns null when no control has the id; the mode-selection test relies on this for a mode
    /// the edition lacks.
    /// </summary>
    private static T Find<T>(State state, string id) where T : Control
    {
        return ((Control)state.RootControl).GetControlById<T>(id);
    }

    /// <summary>
    /// The key is down for one frame and up for two more, so any screen change the key triggers has
    /// run before the caller asserts.
    /// </summary>
    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        FrameLoop.RunFrame();
        Input.SetKey(key, false);
        FrameLoop.RunFrame();
        FrameLoop.RunFrame();
    }

    private static XmlGameUserConfig UserConfig()
    {
        // The cast throws if the config manager holds a config of another type.
        return (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
    }

    [Fact]
    public void TheMainMenuComesUpUnderTheMenuBarAndItsButtonsLeadOn()
    {
        StateGameMenuMain menu = StartIntoMainMenu();

        // StartIntoMainMenu yields the mobile variant of the main menu, registered as a menu-bar
        // state with the top bar as its only child.
        Assert.IsType<StateGameMobileMenuMain>(menu);
        Assert.Contains(menu, State.EnsureRoot<MenuBarManager>().BarStates);
        Assert.IsType<StateTopBar>(menu.ChildList.Single());
        Assert.Equal("Racer_7", State.EnsureRoot<StateTopBar>().LabelUsername.GetText());

        ((State)menu).ChangeToState(State.EnsureRoot<StateGameMenuInit>());
        // Two frames after the change to the init screen is requested, the main menu is still
        // active and the init screen is not.
        FrameLoop.Run(2);
        Assert.True(menu.IsActive());
        Assert.False(State.EnsureRoot<StateGameMenuInit>().IsActive());

        // Settings activates the options screen and hides the menu's content canvas.
        Click(menu.ButtonSettings);
        Assert.True(State.EnsureRoot<StateGameOptions>().IsActive());
        Assert.False(menu.CanvasContent.Visible);

        Click(menu.ButtonBack);
        Click(State.EnsureRoot<StateTopBar>().ButtonProfile);
        Assert.True(State.EnsureRoot<StateProfile>().IsActive());
        Click(menu.ButtonBack);
        // The current look is captured as text so it can be compared after leaving the avatar
        // screen.
        string look = new AvatarAppearance(State.EnsureRoot<ProfileManager>().CurrentProfile.Settings).ToString();
        Click(State.EnsureRoot<StateTopBar>().ButtonAvatar);
        Assert.True(State.EnsureRoot<StateGameAvatar>().IsActive());
        Click(menu.ButtonBack); // before the screen has loaded the look: the stored look stays
        Assert.Equal(look, new AvatarAppearance(State.EnsureRoot<ProfileManager>().CurrentProfile.Settings).ToString());
        // A looping menu-music object is built and started by hand, so StopMenuMusic has something
        // to stop and its AudioSource can be checked afterwards.
        GameObject music = new GameObject("Music") { tag = "MenuMusic" };
        music.AddComponent<AudioSource>().loop = true;
        music.AddComponent<ScriptSoundGroup>().PlayInternal();
        menu.StopMenuMusic();
        Assert.False(music.GetComponent<AudioSource>().isPlaying);
        // Play makes the main menu inactive and puts the mode selection as the single child of the
        // game-menu mode.
        Click(menu.ButtonPlay);
        Assert.False(menu.IsActive());
        Assert.IsType<StateGameMobileMenuModeSelection>(State.EnsureRoot<ModeGameMenu>().ChildList.Single());
    }

    [Fact]
    public void TheModeSelectionListsTheEditionsModesOnPagesAndGoesOnToTheTrackSelection()
    {
        StateGameMenuModeSelection modes = GameStart.OpenModeSelection(StartIntoMainMenu());

        Assert.True(modes.IsActive());
        // This edition's swipe canvas holds two pages. TIMERACE and TIMEBOMB have visible buttons,
        // and EXTREME has no button at all, so Find returns null for it.
        Assert.Equal(2, modes.CanvasSwipeContent.GetChildren().Count);
        Assert.True(Find<Button>(modes, "ButtonPlayTIMERACE").IsVisibleInHierarchy());
        Assert.True(Find<Button>(modes, "ButtonPlayTIMEBOMB").IsVisibleInHierarchy());
        Assert.Null(Find<Button>(modes, "ButtonPlayEXTREME"));

        // Choosing free ride stores both the game type and the game mode it maps to, and the track
        // selection becomes active.
        Click(Find<Button>(modes, "ButtonPlayFREERIDE"));

        Assert.Equal(StateGameMenuModeSelection.GameType.FREERIDE, UserConfig().GameType);
        Assert.Equal(Magic.Game.Common.User.GameMode.MINIMODE_ROWDY, UserConfig().GameMode);
        Assert.True(State.EnsureRoot<StateGameMobileMenuTrackSelection>().IsActive());
    }

    [Fact]
    public void TheTrackSelectionPagesTheModesTracksAndHandsTheChosenOneToThePlayMode()
    {
        StateGameMenuTrackSelection tracks = GameStart.OpenTrackSelection(StartIntoMainMenu(), "TIMERACE");
        TrackCatalog catalog = new TrackCatalog(tracks, null);

        // Three tracks sit on two pages, with Glacier on the second page (index 1), so
        // GetPageByName and GetPage(1) return the same object. Alpine starts selected.
        Assert.Equal(2, catalog.PageCount);
        Assert.Equal(new[] { "Alpine", "Forest", "Glacier" }, catalog.GetAllTracks().Select(t => t.TrackName));
        Assert.Same(catalog.GetPage(1), catalog.GetPageByName("Glacier"));
        Assert.Equal("Alpine", tracks.SelectedTrack.TrackName);

        // Picking Forest's snow radio button before its play button stores Forest as both
        // TrackName and SelectedTrack, with SNOW weather. It then switches to the play mode, with
        // the loading screen under the menu mode.
        Click(Find<RadioButton>(tracks, "RadioButtonSnowForest"));
        Click(Find<Button>(tracks, "ButtonPlayForest"));

        Assert.Equal("Forest", UserConfig().TrackName);
        Assert.Equal((int)Magic.Game.Common.User.Weather.SNOW, UserConfig().Weather);
        Assert.Equal("Forest", UserConfig().SelectedTrack);
        Assert.True(State.EnsureRoot<ModePlay>().IsActive());
        Assert.IsType<StateGameMenuLoading>(State.EnsureRoot<ModeMenu>().ChildList.Single());
    }

    [Fact]
    public void BackAndEscapeReturnToThePreviousScreensAndThePlayModeReturnsToTheMenu()
    {
        StateGameMenuTrackSelection tracks = GameStart.OpenTrackSelection(StartIntoMainMenu(), "TIMERACE");

        // Back returns one screen. Once the swipe has settled, Escape goes one further, to the
        // main menu.
        Click(tracks.ButtonBack);
        Assert.True(State.EnsureRoot<StateGameMenuModeSelection>().IsActive());
        FrameLoop.Run(Settle);
        Press(KeyCode.Escape);
        Assert.True(State.EnsureRoot<StateGameMenuMain>().IsActive());

        // Each screen gets Settle frames before its button is clicked, so the swipe has finished.
        Click(State.EnsureRoot<StateGameMenuMain>().ButtonPlay);
        FrameLoop.Run(Settle);
        Click(Find<Button>(State.EnsureRoot<StateGameMenuModeSelection>(), "ButtonPlayTIMERACE"));
        FrameLoop.Run(Settle);
        Click(Find<Button>(State.EnsureRoot<StateGameMenuTrackSelection>(), "ButtonPlayAlpine"));
        FrameLoop.RunFrame();
        // RunUntil polls up to 600 frames for the play mode to end. Afterwards the menu comes back
        // at the track selection, not the main menu.
        State.EnsureRoot<ModePlay>().ExitToMenu();
        Assert.True(GameStart.RunUntil(() => !State.EnsureRoot<ModePlay>().IsActive(), 600));

        Assert.False(State.EnsureRoot<ModePlay>().IsActive());
        Assert.True(State.EnsureRoot<ModeGameMenu>().IsActive());
        Assert.True(State.EnsureRoot<StateGameMenuTrackSelection>().IsActive());
    }

    [Fact]
    public void AConfirmationRunsTheChosenAnswerAndAnErrorClosesOnOk()
    {
        StateGameMenuTrackSelection tracks = GameStart.OpenTrackSelection(StartIntoMainMenu(), "TIMERACE");
        // A PB list whose sixth entry is 61500 shows as 1:01.500, that is 61 s and 500 ms.
        // RefreshInfoPanel makes the label read the new value.
        UserConfig().set_PB("DEFAULTAlpineSUN", new System.Collections.Generic.List<int> { 0, 0, 0, 0, 0, 61500 });
        tracks.SelectedTrack.RefreshInfoPanel();
        Assert.Equal("1:01.500", Find<Label>(tracks, "LabelPBTime").GetText());

        // The delete button opens a modal confirmation that disables the track screen. Cancel
        // closes it and keeps 61500; Ok clears the time, which then shows as -:--.---.
        Click(Find<Button>(tracks, "ButtonDelPB"));
        StateConfirm confirm = State.EnsureRoot<StateConfirm>();
        Assert.True(tracks.IsDisabledByModalState);
        Click(confirm.ButtonCancel);
        Assert.False(confirm.IsActive());
        Assert.Equal(61500, UserConfig().get_PB("DEFAULTAlpineSUN")[5]);

        Click(Find<Button>(tracks, "ButtonDelPB"));
        Click(confirm.ButtonOk);
        Assert.Equal("-:--.---", Find<Label>(tracks, "LabelPBTime").GetText());

        // An error dialog added as a singleton child disables its parent after one frame. Ok both
        // closes it and lifts the modal state.
        StateError error = tracks.AddSingletonNode<StateError>();
        FrameLoop.RunFrame();
        Assert.True(tracks.IsDisabledByModalState);
        Click(error.ButtonOk);
        Assert.False(error.IsActive());
        Assert.False(tracks.IsDisabledByModalState);
    }

    [Fact]
    public void AToastAndNotificationsShowForAWhileAndLeave()
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        StateToast toast = State.EnsureRoot<StateToast>();
        menu.AddChild(toast);
        // At 30 frames the toast is fully opaque, and by 180 frames in total it has gone.
        toast.Text.SetText("Saved");
        FrameLoop.Run(30);
        Assert.Equal(1f, toast.CanvasDialog.Tint.a);
        FrameLoop.Run(150);
        Assert.False(toast.IsActive());

        StateNotificationPopup popup = State.EnsureRoot<StateNotificationPopup>();
        // The second popup waits behind the first. The first text still shows at frame 30, the
        // second shows by frame 300, and the popup is inactive by frame 600.
        popup.ShowPopup("Track unlocked", null);
        popup.ShowPopup("Ghost beaten", null);
        FrameLoop.Run(30);
        Assert.Equal("Track unlocked", popup.TextDesc.GetText());
        Assert.True(popup.CanvasDialog.GetBounds().y >= 0f);
        FrameLoop.Run(270);
        Assert.Equal("Ghost beaten", popup.TextDesc.GetText());
        FrameLoop.Run(300);
        Assert.False(popup.IsActive());
    }

    [Fact]
    public void TheLoadingScreenNamesTrackModeAndWeatherAndChangesItsHint()
    {
        StartIntoMainMenu();
        // Track and weather go into the config before the loading screen is added; the labels then
        // show Glacier and the ice description.
        UserConfig().TrackName = "Glacier";
        UserConfig().Weather = (int)Magic.Game.Common.User.Weather.ICE;
        StateGameMenuLoading loading = (StateGameMenuLoading)State.EnsureRoot<StateLoading>();
        loading.PreLoadingInProgress = true;
        State.EnsureRoot<ModeGameMenu>().AddChild(loading);
        FrameLoop.RunFrame();

        Assert.Equal("Glacier", loading.LabelTrack.GetText());
        Assert.Equal("Parallel race, Ice", loading.LabelDescription.GetText());
        string hint = loading.TextHint.GetText();
        // The key of the shown hint is kept in LastLoadingHint. After 600 frames a different one
        // of the two English hints is showing.
        Assert.Contains("StateLoading.TextHint.", UserConfig().LastLoadingHint);
        FrameLoop.Run(600);
        Assert.NotEqual(hint, loading.TextHint.GetText());
        Assert.Contains(loading.TextHint.GetText(), new[] { "Lean into the turns to keep your speed.", "Snow is slower than ice." });
    }

    [Fact]
    public void ForAGermanPlayerTheLoadingScreenSpeaksGermanAndShowsTheTracksFlag()
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        // The language button sits on the options' second page, so the swipe comes first. In this
        // run the button switches the loading texts to German.
        StateGameMobileOptions options = OpenOptions(menu);
        SwipeToNextPage();
        Click(options.ButtonLanguage);
        Click(menu.ButtonBack);
        StateGameMenuTrackSelection tracks = GameStart.OpenTrackSelection(menu, "TIMERACE");
        Click(Find<RadioButton>(tracks, "RadioButtonSnowForest"));
        Click(Find<Button>(tracks, "ButtonPlayForest"));
        StateGameMenuLoading loading = (StateGameMenuLoading)State.EnsureRoot<StateLoading>();

        Assert.True(loading.IsActive());
        Assert.Equal("Wald", loading.LabelTrack.GetText());
        Assert.Equal("Zeitrennen, Schnee", loading.LabelDescription.GetText());
        Assert.Contains(loading.TextHint.GetText(), new[] { "Leg dich in die Kurven, um schnell zu bleiben.", "Auf Schnee bist du langsamer als auf Eis." });
        // The flag is checked by the name of its texture.
        Assert.Equal("SUI", loading.ImageFlag.GetStyle().normal.background.name);
    }

    [Fact]
    public void TheTouchKeyboardHoldsTheMenusWhileTheTypedTextReachesItsField()
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        // With the platform set to Android, clicking the text input brings up the touch keyboard
        // as a modal state.
        Application.platform = RuntimePlatform.Android;
        StateNameInput screen = State.EnsureRoot<StateNameInput>();
        State.EnsureRoot<ModeGameMenu>().AddChild(screen);
        FrameLoop.RunFrame();

        Click(screen.TextInputName);
        // Text typed in one frame reaches the field while the keyboard is modal and the main menu
        // is disabled. A newline ends the input, and two frames later both are lifted.
        Input.inputString = "Anna";
        FrameLoop.RunFrame();
        Input.inputString = string.Empty;

        Assert.Equal("Anna", screen.TextInputName.GetText());
        Assert.True(State.EnsureRoot<StateTouchScreenKeyboard>().IsModal);
        Assert.True(menu.IsDisabledByModalState);

        Input.inputString = "\n";
        FrameLoop.Run(2);
        Assert.False(State.EnsureRoot<StateTouchScreenKeyboard>().IsModal);
        Assert.False(menu.IsDisabledByModalState);
    }

    [Fact]
    public void TheCreditsScrollUpAndLeaveForTheMainMenu()
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        // After 60 frames the credits text has moved up by a tenth of the screen height (compared
        // at zero decimal places) and the main menu is inactive. Within 1200 frames the credits
        // hand back to it on their own.
        Click(menu.ButtonCredits);
        StateMenuCredits credits = State.EnsureRoot<StateMenuCredits>();
        Text text = Find<Text>(credits, "Text");
        float top = text.GetBounds().y;

        FrameLoop.Run(60);
        Assert.Equal("OC:18 Mobile  v1.01", credits.TextRevision.GetText());
        Assert.Equal("Magic Ski\nMade by the Magic Ski team.\nThank you for playing!", text.GetText());
        Assert.Equal(top - Screen.height * 0.1f, text.GetBounds().y, 0);
        Assert.False(menu.IsActive());

        GameStart.RunUntil(() => menu.IsActive(), 1200);
        Assert.False(credits.IsActive());
    }

    [Fact]
    public void ExitAsksAndOnlyYesQuits()
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        // Exit opens a confirmation. Cancel neither activates the exit state nor quits; Escape
        // opens the question again, and Ok then requests the quit.
        Click(menu.ButtonExit);
        StateConfirm confirm = State.EnsureRoot<StateConfirm>();
        Assert.Equal("Do you really want to quit?", confirm.Text.GetText());
        Click(confirm.ButtonCancel);
        Assert.False(State.EnsureRoot<StateMenuExit>().IsActive());
        Assert.False(FrameLoop.QuitRequested);

        Press(KeyCode.Escape);
        Click(confirm.ButtonOk);
        Assert.True(FrameLoop.QuitRequested);
    }
}
