/*
 * Drives the game's profile and options screens and the stores behind them through xunit tests,
 * each starting from a fresh game state supplied by GameTest. Screen tests boot the main menu with
 * GameStart, act through Type, Click, Mouse and swipes, then read labels or the config objects.
 * Store tests bring up single managers with Start and call them directly. Persistence is checked
 * by FrameLoop.Reset followed by a second start, which must find what the first run wrote. Run
 * feeds identical race figures into both the statistics and the command-string tests, so their
 * expected numbers line up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Serialization;
using Bitwise;
using Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Profiles;
using Singletons;
using UnityEngine;
using Xunit;

public class ProfileTests : GameTest
{
    /// <summary>
    /// Repeats the whole bootstrap (root control, app config, serializer contract types) on every
    /// call, so it also works after FrameLoop.Reset. The state is attached under the root only when
    /// it is not already active, so a second call returns the running instance instead of adding it
    /// twice.
    /// </summary>
    private static T Start<T>() where T : State
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        MagicSerializer.InitializeContractTypes();
        T state = State.EnsureRoot<T>();
        if (!state.IsActive()) ControlNode.GetRoot().AddChild(state);
        return state;
    }

    /// <summary>
    /// Records one training run lasting 65000 per call; only weather, distance, top speed, highest
    /// jump and crash count vary. Two calls therefore give a time of 130000, which the stats test
    /// reads as 130 and the profile screen shows as 0h 02m 10s.
    /// </summary>
    private static Geometry.ProfileStats.PlayerStats Run(Geometry.ProfileStats profile, Weather weather, int meters, int topSpeed, int maxJump, int crashes)
    {
        return profile.AddPlayerStats(1, -1, (int)weather, GameMode.DEFAULT, RaceType.TRAINING, 65000, meters, 1, 1, 0, topSpeed, maxJump, crashes, 0);
    }

    // the text of the hint that the menu shows at a control
    private static string Hint(State menu, string id)
    {
        Control hint = ((Control)menu.RootControl).GetControlById<Control>(id + "UiHint");
        // Single throws unless exactly one Text under the hint is visible, so a stale hint left
        // visible next to the current one fails the test.
        return hint.GetAllControlsByType<Text>().Single(t => t.IsVisibleInHierarchy()).GetText();
    }

    [Fact]
    public void TheProfileScreenThatTheFirstStartOpensRenamesThePlayerAndTheNextStartFindsTheName()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        StatePlayerProfile screen = State.EnsureRoot<StatePlayerProfile>();
        Assert.True(screen.IsActive());
        // The default nickname has six letters, which is why each Type below begins with six
        // backspaces.
        Assert.Equal("Player", screen.TextInputEnterNick.GetText());

        Type(screen.TextInputEnterNick, "\b\b\b\b\b\bAnna_1");
        Click(menu.ButtonBack);

        // Leaving with a valid name closes the profile screen. After the restart it must stay
        // closed, because the player no longer has the default name.
        Assert.False(screen.IsActive());
        Assert.Equal("Anna_1", State.EnsureRoot<StateTopBar>().LabelUsername.GetText());
        FrameLoop.Reset();
        GameStart.StartIntoMainMenu();
        Assert.False(State.EnsureRoot<StatePlayerProfile>().IsActive());
        Assert.Equal("Anna_1", State.EnsureRoot<StateTopBar>().LabelUsername.GetText());
        Assert.Equal("Anna_1", State.EnsureRoot<ProfileManager>().Config.ProfilList.Single().Player.Nickname);
        // the offline profile made for the default name followed the rename
        Assert.Equal("Anna_1", State.EnsureRoot<OfflineProfileManager>().Config.ProfilList.Single().Nickname);
    }

    [Fact]
    public void AnEmptyOrTooShortNameIsRefusedAndPlayLeadsTheStillDefaultPlayerBackToTheProfileScreen()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        StatePlayerProfile screen = State.EnsureRoot<StatePlayerProfile>();
        // An empty name and the two-letter "An" are both refused, so the nickname is still the
        // default in both managers.
        Type(screen.TextInputEnterNick, "\b\b\b\b\b\b");
        Click(menu.ButtonBack);
        Click(State.EnsureRoot<StateTopBar>().ButtonProfile);
        Type(screen.TextInputEnterNick, "\b\b\b\b\b\bAn");
        Click(menu.ButtonBack);

        Assert.Equal("Player", State.EnsureRoot<ProfileManager>().CurrentProfile.Player.Nickname);
        Assert.Equal("Player", State.EnsureRoot<OfflineProfileManager>().CurrentProfile.Nickname);

        Click(menu.ButtonPlay);
        // Two frames give the Play click time to act. The still-default player lands back on the
        // profile screen on top of the menu instead of reaching mode selection.
        FrameLoop.Run(2);
        Assert.False(State.EnsureRoot<StateGameMenuModeSelection>().IsActive());
        Assert.True(menu.IsActive() && screen.IsActive());
    }

    [Fact]
    public void TheProfileScreenListsTheFiguresOfThePlayersRuns()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        ProfileStats stats = ((ProfileStatsHolder)SingletonBase.Instance()).Instance();
        stats.Reload();
        Geometry.ProfileStats runs = State.EnsureRoot<AdManagerIga>().GetProfile().GetCurrentProfile();
        stats.setStats(Run(runs, Weather.SUN, 1200, 25000, 3500, 2));
        stats.setStats(Run(runs, Weather.ICE, 800, 30000, 2000, 1));
        Click(State.EnsureRoot<StateTopBar>().ButtonProfile);

        // Figures from the two Run calls: 1200 + 800 = 2000 m shows as 2.00 km; crashes 2 + 1 = 3;
        // highest jump max(3500, 2000) = 3500 shows as 3.50 m; top speed 30000 shows as 30000 /
        // 1000 × 3.6 = 108.00 km/h. The empty pair is a label couple with no text.
        Assert.Equal(new[] { "Playtime", "0h 02m 10s", "Distance", "2.00 km", "", "", "Starts", "2", "Finished", "2", "Crashes", "3", "Highest jump", "3.50 m", "Top speed", "108.00 km/h" },
            State.EnsureRoot<StatePlayerProfile>().CanvasStats.GetAllControlsByType<Label>().Select(l => l.GetText()));
    }

    [Fact]
    public void TheOptionsScreenSwitchesControlSchemeSensitivityMusicAndLanguageKeepsThemAndTheNextStartAppliesThem()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        // Stands in for menu music already playing, so the music switch has a playing AudioSource
        // to silence.
        GameObject music = new GameObject("MenuMusic");
        music.AddComponent<AudioSource>().loop = true;
        music.AddComponent<ScriptSoundGroup>().PlayInternal();
        StateGameMobileOptions options = OpenOptions(menu);

        Click(options.ButtonControlRight);
        // Two steps to the right from the starting scheme reach TiltMan.
        Click(options.ButtonControlRight);
        Assert.Equal("TiltMan", options.CurrentRaceControlUnit.SchemeName);
        FrameLoop.Run(30); // the tilt's sensitivity fades in
        Rect slider = options.SliderSensitivity.GetBounds();
        // Pressing and releasing one pixel inside the slider's right edge drives the sensitivity
        // to its maximum of 100.
        Mouse(new Vector2(slider.xMax - 1f, slider.center.y), true);
        Mouse(new Vector2(slider.xMax - 1f, slider.center.y), false);
        Assert.Equal("100", options.LabelSensitivityValue.GetText());
        SwipeToNextPage(); // the game settings
        Click(options.CanvasMusic);
        Assert.Equal(0f, music.GetComponent<AudioSource>().volume);
        Assert.False(music.GetComponent<AudioSource>().isPlaying);
        Click(options.ButtonLanguage);
        // The language button switches the string table to German; the flag image follows.
        Assert.Equal("Sonne", StringTable.Translate("SUN"));
        Assert.Equal("GER", options.ImageFlag.GetStyle().normal.background.name);
        Click(menu.ButtonBack);

        FrameLoop.Reset();
        menu = GameStart.StartIntoMainMenu();
        // After the restart only the music group stays at 0; ambience is back at 1, so the mute
        // was stored per group.
        Assert.Equal(0f, State.EnsureRoot<SoundGroupManager>().GetVolume(SoundGroupManager.SoundGroup.MUSIC));
        Assert.Equal(1f, State.EnsureRoot<SoundGroupManager>().GetVolume(SoundGroupManager.SoundGroup.AMBIENCE));
        Assert.Equal("Sonne", StringTable.Translate("SUN"));
        Click(menu.ButtonBack);
        options = OpenOptions(menu);
        Assert.Equal("TiltMan", options.CurrentRaceControlUnit.SchemeName);
        Assert.Equal("100", options.LabelSensitivityValue.GetText());
    }

    [Fact]
    public void WithTheSoundOffTheStartBeepCannotBeSwitched()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        StateGameMobileOptions options = OpenOptions(menu);
        SwipeToNextPage();
        XmlUserConfig config = State.EnsureRoot<UserConfigManager>().Config;

        // The sound switch controls the AMBIENCE group. While it is off, the start-beep click is
        // ignored, so only AMBIENCE:0 is stored.
        Click(options.CanvasSound);
        Click(options.CanvasStartBeep);
        Assert.Equal(new[] { "AMBIENCE:0" }, config.SoundVolumes.Select(p => p.Id + ":" + p.Value));
        Assert.Equal(0f, State.EnsureRoot<SoundGroupManager>().GetVolume(SoundGroupManager.SoundGroup.AMBIENCE));
        Click(options.CanvasSound);
        Click(options.CanvasStartBeep);
        // With sound back on, the same click takes effect and adds STARTBEEP:0 after AMBIENCE:1.
        Assert.Equal(new[] { "AMBIENCE:1", "STARTBEEP:0" }, config.SoundVolumes.Select(p => p.Id + ":" + p.Value));
    }

    [Fact]
    public void TheCheckpointTimeAndFlycamDistanceAreKeptInSecondsAndMetresAndAnEmptyFieldTakesTheDefault()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        XmlGameUserConfig config = (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
        // Seeds a non-default distance so that clearing the field has to replace it, not just
        // leave it unchanged.
        config.FlycamDistance = -20f;
        StateGameMobileOptions options = OpenOptions(menu);
        SwipeToNextPage();
        SwipeToNextPage();

        Type(options.TextInputCpDuration, "\b\b\b\b4500");
        Type(options.TextInputFcDistance, "\b\b\b\b\b");
        Click(menu.ButtonBack);

        // The checkpoint field takes 4500 and the config stores 4.5, a factor of 1000 between the
        // typed value and the stored seconds.
        Assert.Equal(4.5f, config.CheckPointDuration);
        // An emptied distance field stores the default, -12, in place of the seeded -20.
        Assert.Equal(-12f, config.FlycamDistance);
    }

    [Fact]
    public void TheMainMenusHintsFollowTheLanguageAndOnceSeenTheNextStartShowsTheNextLevel()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        Assert.Equal("More in here", Hint(menu, "ButtonToggleMenu"));
        StateGameMobileOptions options = OpenOptions(menu);
        SwipeToNextPage();
        Click(options.ButtonLanguage);
        Click(menu.ButtonBack);
        // The hint text is re-read after the language change, not kept from when it was first
        // shown.
        Assert.Equal("Hier gibt es mehr", Hint(menu, "ButtonToggleMenu"));

        Click(((Control)menu.RootControl).GetControlById<Button>("ButtonToggleMenu"));
        // Clicking the hinted button hides its hint at once.
        Assert.False(((Control)menu.RootControl).GetControlById<Control>("ButtonToggleMenuUiHint").Visible);
        FrameLoop.Reset();
        menu = GameStart.StartIntoMainMenu();
        Click(menu.ButtonBack);
        Assert.Equal("Musik, Sprache und Steuerung", Hint(menu, "ButtonSettings"));
        // After the restart the seen hint is not created at all, and the menu moves on to the
        // settings hint.
        Assert.Null(((Control)menu.RootControl).GetControlById<Control>("ButtonToggleMenuUiHint"));
    }

    [Fact]
    public void TheOfflineProfileFollowsTheProfilesNicknameClaimingAShippedDefaultFirst()
    {
        Start<ProfileManager>().CurrentProfile.Player.Nickname = "Anna";
        OfflineProfileManager offline = Start<OfflineProfileManager>();

        // A new nickname gets its own profile, separate from DefaultProfile.
        XmlOfflineProfile bob = offline.FindOrCreateProfile("Bob");
        Assert.Equal("Bob", bob.Nickname);
        Assert.NotSame(offline.DefaultProfile, bob);
        // Adds a default-flagged profile in the way a shipped config could contain one.
        offline.Config.ProfilList.Add(new XmlOfflineProfile { Nickname = "Guest", IsDefaultProfile = true });

        XmlOfflineProfile anna = offline.CurrentProfile;
        // CurrentProfile follows ProfileManager's nickname, Anna. It takes over the shipped
        // default entry instead of appending a third one, which is why the count stays at 2.
        Assert.Equal("Anna", anna.Nickname);
        Assert.True(anna.IsDefaultProfile);
        Assert.Equal(2, offline.Config.ProfilList.Count);
        // A second lookup by the same nickname returns the existing instance.
        Assert.Same(bob, offline.FindOrCreateProfile("Bob"));
        Assert.False(offline.isMultiGhost);
        offline.Config.DeveloperSettings = "MultiGhost=true";
        // isMultiGhost is read from DeveloperSettings each time, so changing the string later
        // flips it without a reload.
        Assert.True(offline.isMultiGhost);
    }

    [Fact]
    public void ARunsFiguresAddUpInTheProfileAndItsRecordsKeepTheBest()
    {
        Start<ProfileManager>();
        Start<UserConfigManager>();
        Geometry.ProfileManager2 igaProfiles = new Geometry.ProfileManager2();
        igaProfiles.SwitchProfile("Anna", true);
        ProfileStats stats = ((ProfileStatsHolder)SingletonBase.Instance()).Instance();
        stats.Reload();
        // Clears anything kept by earlier starts, so the sums below come only from the two runs.
        stats.ResetStats();

        stats.setStats(Run(igaProfiles.GetCurrentProfile(), Weather.SUN, 1200, 25000, 3500, 2));
        stats.setStats(Run(igaProfiles.GetCurrentProfile(), Weather.ICE, 800, 30000, 2000, 1));

        // Sums: 1200 + 800 m and 2 + 1 crashes. Time is 130, from 2 × 65000 divided by 1000. Jump
        // and speed keep the maximum of each pair.
        Assert.Equal(2000, stats.GetDistance());
        Assert.Equal(3, stats.GetCrashes());
        Assert.Equal(130, stats.GetTime());
        Assert.Equal(3500, stats.GetMaxJumps());
        Assert.Equal(30000, stats.GetTopSpeed());
        // Competitions are counted per weather: one sun run, one ice run, no snow.
        Assert.Equal(1, stats.GetSunCompetitions());
        Assert.Equal(1, stats.GetIceCompetitions());
        Assert.Equal(0, stats.GetSnowCompetitions());
        Assert.Equal(2, stats.GetCompetitions());
    }

    [Fact]
    public void SavingOnlineMarksTheProfileSentKeepsItsProgressAndWritesIt()
    {
        XmlGameProfile profile = (XmlGameProfile)Start<ProfileManager>().CurrentProfile;
        profile.Stats.Set("crashes", 2);
        StateGameSaveGame save = Start<StateGameSaveGame>();

        save.SaveOnline();

        // Saving online closes the save state, marks player and controls as sent, and leaves no
        // local progress changes pending.
        Assert.False(save.IsActive());
        Assert.True(profile.Player.OnlineSaved);
        Assert.True(profile.Controls.OnlineSaved.GetValue());
        Assert.False(profile.Progress.HasLocalChanges());
        FrameLoop.Reset();
        // The reload after Reset proves the profile reached disk with the sent flag and the crash
        // count.
        XmlGameProfile loaded = (XmlGameProfile)Start<ProfileManager>().CurrentProfile;
        Assert.True(loaded.Settings.OnlineSaved.GetValue());
        Assert.Equal(2, loaded.Stats.Get("crashes"));
    }

    [Fact]
    public void ASaveThatCannotBeWrittenIsReportedAndTheGameGoesOn()
    {
        string blocked = Path.Combine(DataFolder, "file");
        // A plain file is put where a folder is expected, so creating the saves directory beneath
        // it fails.
        File.WriteAllText(blocked, string.Empty);
        Application.persistentDataPath = Path.Combine(blocked, "saves");
        Start<ProfileManager>();
        TextWriter console = Console.Error;
        StringWriter errors = new StringWriter();
        // Standard error is redirected to catch the failure report. The finally block puts the old
        // writer back even if the save throws, so later tests still write to the real console.
        Console.SetError(errors);
        try
        {
            Start<StateSaveGame>().SaveAndClose();
        }
        finally
        {
            Console.SetError(console);
        }
        // The reported path joins the folder and file with '/'. The state still closes, so the
        // failure does not block the game.
        Assert.Contains("WriteFile('" + Application.persistentDataPath + "/Profiles.xml') failed", errors.ToString());
        Assert.False(State.EnsureRoot<StateSaveGame>().IsActive());
    }

    [Fact]
    public void OptionsAreKeptInTheUserConfigAndTheSoundVolumesReachTheirGroups()
    {
        XmlUserConfig config = Start<UserConfigManager>().Config;
        config.Language = "de";
        config.SoundVolumes.Add(new SoundGroupPair { Id = SoundGroupManager.SoundGroup.MUSIC.ToString(), Value = 0f });
        config.UiHints.Add(new UiHintPair { Level = 2, State = "StateGameMenuMain", SeenHints = { "Play" } });
        // Saves explicitly before the Reset, because the reload must read these values from disk.
        State.EnsureRoot<UserConfigManager>().save();
        FrameLoop.Reset();

        config = Start<UserConfigManager>().Config;
        Assert.Equal("de", config.Language);
        Assert.Equal("Play", config.UiHints[0].SeenHints[0]);
        SoundGroupManager sounds = Start<SoundGroupManager>();
        GameObject music = new GameObject("music");
        music.AddComponent<AudioSource>().loop = true;
        ScriptSoundGroup group = music.AddComponent<ScriptSoundGroup>();
        group.PlayInternal();
        Assert.True(group.AudioSource.isPlaying);

        // A music volume of 0 from the config stops the playing source, not just quietens it.
        sounds.ApplyVolume(SoundGroupManager.SoundGroup.MUSIC, config.SoundVolumes.Find(p => p.Id == "MUSIC").Value);
        Assert.False(group.AudioSource.isPlaying);
        sounds.SetBaseVolume(SoundGroupManager.SoundGroup.MUSIC, 0.5f);
        sounds.ApplyVolume(SoundGroupManager.SoundGroup.MUSIC, 1f);
        Assert.True(group.AudioSource.isPlaying);
        // The source volume is the base volume times the applied one: 0.5 × 1 = 0.5, and playback
        // resumes.
        Assert.Equal(0.5f, group.AudioSource.volume);
        sounds.SetMuted(true);
        // Muting reports 0 for the group and sets the source to 0 while the base volume stays
        // stored.
        Assert.Equal(0f, sounds.GetVolume(SoundGroupManager.SoundGroup.MUSIC));
        Assert.Equal(0f, group.AudioSource.volume);
    }

    [Fact]
    public void ASavedConfigGetsWhatItLacksFromTheDefaultsAndAnUnreadableOneFallsBackToThem()
    {
        // CurrentProfile is 5 while only two profiles exist.
        File.WriteAllText(Path.Combine(DataFolder, "Profiles.xml"), "<Profiles CurrentProfile=\"5\"><ProfilList><Profile><Player Nickname=\"Bob\" /></Profile><Profile><Player Nickname=\"Cleo\" /></Profile></ProfilList></Profiles>");
        File.WriteAllText(Path.Combine(DataFolder, "UserConfig.xml"), "<Nonsense />");

        ProfileManager profiles = Start<ProfileManager>();
        Assert.Equal("Cleo", profiles.CurrentProfile.Player.Nickname);
        // The out-of-range index is clamped to the last profile, 1, which is Cleo.
        Assert.Equal(1, profiles.Config.CurrentProfile);
        Assert.Equal("Player", profiles.DefaultProfile.Player.Nickname);
        // The missing default profile is added and written back into the file.
        Assert.Contains("Nickname=\"Player\"", File.ReadAllText(Path.Combine(DataFolder, "Profiles.xml")));
        // An unreadable user config is replaced by defaults: no volumes and no language.
        Assert.Empty(Start<UserConfigManager>().Config.SoundVolumes);
        Assert.Null(Start<UserConfigManager>().Config.Language);
    }

    [Fact]
    public void RunStatsAreKeptAsVersionedCommandStringsMergedPerTrackAndWeather()
    {
        Start<ProfileManager>();
        XmlUserConfig config = Start<UserConfigManager>().Config;
        Geometry.ProfileManager2 igaProfiles = new Geometry.ProfileManager2();
        igaProfiles.SwitchProfile("Anna", false);
        Run(igaProfiles.GetCurrentProfile(), Weather.SUN, 1200, 25000, 3500, 2);
        // Two sun runs on the same track are merged into one entry; the ice run keeps its own.
        Run(igaProfiles.GetCurrentProfile(), Weather.SUN, 800, 30000, 2000, 1);
        Run(igaProfiles.GetCurrentProfile(), Weather.ICE, 500, 10000, 0, 0);
        igaProfiles.SaveProfiles();

        string saved = config.ProfileStats[0];
        string[] parts = saved.Split(',');
        Assert.Equal(new[] { "Anna", "0" }, new[] { parts[0], parts[1] });
        Assert.Equal("4", parts[4]);
        // The fourth field is Base64 of UTF-8 text holding one semicolon-separated record per
        // track and weather. The merged sun record has time 130000, distance 2000, both counts 2,
        // crashes 3, with speed 30000 and jump 3500 taken as maxima.
        Assert.Equal("1;-1;3;1;1;130000;2000;2;2;0;30000;3500;3;0;0,1;-1;2;1;1;65000;500;1;1;0;10000;0;0;0;0", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[3])));
        Geometry.ProfileManager2 loaded = new Geometry.ProfileManager2();
        loaded.SwitchProfile("Anna", false);
        // Loading and re-serialising gives back exactly the saved string.
        Assert.Equal(saved, loaded.GetCurrentProfile().ToCommandStringWithLocations());

        // Changing the final character of a saved string must make Parse return null, as must a
        // line with only three fields or a record with only three values.
        Assert.Null(Geometry.ProfileStats.Parse(saved.Substring(0, saved.Length - 1) + "3"));
        Assert.Null(Geometry.ProfileStats.Parse("Anna,0,4"));
        Assert.Null(Geometry.ProfileStats.PlayerStats.Parse("1;-1;3"));
    }

    [Fact]
    public void ProgressCountersMergeByPolicyAndTravelEncryptedWithTheNickname()
    {
        XmlGameProfile profile = (XmlGameProfile)Start<ProfileManager>().CurrentProfile;
        profile.Player.Nickname = "Anna";
        XmlDictServerSync stats = profile.Stats;
        stats.Set(ProfileStats.TopSpeedKey, 100);
        // The top speed keeps the highest value it is given: 100 beats the later 80 and 90.
        stats.Set(ProfileStats.TopSpeedKey, 80);
        stats.Set("crashes", 1);
        stats.Set("crashes", 1);
        profile.Progress.OnSendSuccess();
        stats.Set(ProfileStats.TopSpeedKey, 90);
        // Crashes add up, including across OnSendSuccess: 1 + 1 + 1 = 3.
        stats.Set("crashes", 1);
        Assert.Equal(100, stats.Get(ProfileStats.TopSpeedKey));
        Assert.Equal(3, stats.Get("crashes"));

        string server = profile.Progress.ToServerString();
        Assert.StartsWith("id=stats&value=", server);
        // The key name must not appear in the server text, but reading it back with the same
        // nickname restores the count.
        Assert.DoesNotContain("crashes", server);
        XmlProgress other = new XmlProgress();
        other.FromServerString(server, "Anna");
        Assert.Equal(3, other.Get("stats").Get("crashes"));
        // Data just read from the server counts as in sync, not as local changes.
        Assert.False(other.HasLocalChanges());
        other.FromServerString("broken", "Anna");
        // Unparsable input leaves the existing single entry in place.
        Assert.Single(other.Entries);
    }

    [Fact]
    public void APlayerWithoutAKnownLocationGetsTheDefaultAndIsToBeSentAgain()
    {
        GameArgumentsBase arguments = Start<GameArgumentsBase>();
        arguments.OnLateUpdate();
        arguments.SetEdition(((XmlGameSettings)arguments.GameSettings).GetDefaultEdition());
        // Clears the edition's locations so that no raw location value can match.
        arguments.Edition.Locations = new XmlAppLocation[0]; // an edition without flags
        // The initializer sets OnlineSaved after RawLocation, so it is still true before Location
        // is read.
        XmlPlayer player = new XmlPlayer { RawLocation = 7, OnlineSaved = true };

        // Reading Location falls back to the default for the unknown 7 and clears OnlineSaved, so
        // the player is sent again. This assert must run before the next one.
        Assert.Equal(XmlPlayer.DEFAULT_LOCATION, player.Location);
        Assert.False(player.OnlineSaved);
    }
}
