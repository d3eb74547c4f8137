/*
 * Integration tests that drive the skiing race end to end. The world-level tests in RaceTests
 * build a race through RaceScene and advance it by hand, pairing FrameLoop.RunFrame with
 * world.Update, then check the run's data: checkpoints, time-attack bonuses, crashes, snapshots,
 * ghost replay and ski settings. RaceFlowTests instead start from the menu and click through the
 * state screens, so only FrameLoop.RunFrame is called and the active states do the updating.
 * Results are read back from the skier's RaceSource, the run's event list, the HUD texts and the
 * profile managers.
 */
using System.Collections.Generic;
using System.Linq;
using Appearances;
using Bitwise;
using Magic.Game.Common.User;
using RaceControls;
using Skiing;
using UnityEngine;
using Xunit;
using Magic.Game.Common.Profile;

public class RaceTests : GameTest
{
    [Fact]
    public void SkiSettingsAreSavedInTheProfileAndKeptEncryptedInARun()
    {
        // The profile manager must be attached under the control root, after config load and
        // serializer contract setup, before SkiSettings can save or load.
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        App.Serialization.MagicSerializer.InitializeContractTypes();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ProfileManager>());
        SkiSettings fresh = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        // A fresh settings object carries a carve of 70 before any preset is applied.
        Assert.Equal(70, fresh.carve);

        fresh.ApplyPreset(SkiSettings.Preset.EXTREME);
        fresh.SaveSettings();
        // A new object for the same mode, track and weather picks up what SaveSettings stored.
        SkiSettings saved = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        Assert.True(saved.MatchesSettings(fresh));
        // ICE weather still yields the default 70, so saved settings are kept apart per weather
        // and do not leak across conditions.
        Assert.Equal(70, new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.ICE).carve);

        // Encrypting and then decrypting must give back equal settings.
        SkiSettings kept = SkiSettings.Decrypt(SkiSettings.Encrypt(saved));
        Assert.True(kept.MatchesSettings(saved));
        Assert.True(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
        // The same settings do not count as valid on another track.
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Forest", Weather.SUN));
        // Changing a value after decryption also makes IsValidFor fail, so validity depends on the
        // contents as well as on mode, track and weather.
        kept.speed = 61;
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
    }

    [Fact]
    public void ASkierRunsDownTheShippedSlopePassingItsCheckpointsInOrderAndFinishes()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        // CreateSkier returns the skier's index, so the first skier created is 0; passing false
        // makes it the live skier rather than a replayed one.
        Assert.Equal(0, world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false));
        world.StartAllSkiers();
        RaceScene.RaceUntilDone(world, 3000);
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceController run = skier.GetData();

        Assert.True(run.GetDone());
        Assert.Equal(SkierBase.SkierStatus.FINISHED, skier.GetStatus());
        // Pre-checkpoint events are filtered out, leaving only the real passes, which the next
        // line expects to be numbered 0 to 5 in order.
        EventCheckPoint[] passed = run.Events.OfType<EventCheckPoint>().Where(e => !e.isPreCheckPoint).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, passed.Select(e => e.number));
        // The times in the run's events must match the list stored in the race data, one entry per
        // checkpoint.
        Assert.Equal(passed.Select(e => e.time), skier.RaceSource.FirstRaceData().checkPointList);
        Assert.Equal(passed.Select(e => e.time).OrderBy(t => t), passed.Select(e => e.time));
        // The sixth checkpoint's time equals the final time, so the last checkpoint is the finish
        // line.
        Assert.Equal(passed[5].time, skier.RaceSource.FirstRaceData().finalTime);
        Assert.Equal(3, run.GetPassedFlagCount());
        Assert.True(run.ValidateFlags());
    }

    [Fact]
    public void TimeAttackAddsBonusTimeAtEachCheckpointAndEndsOnTimeOut()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.MINIMODE_TIMEATTACK);
        // RaceScene.Ski both creates and starts the skier, which the previous test did in two
        // separate calls.
        RaceScene.Ski(world, RaceScene.Run("Alpine", GameMode.MINIMODE_TIMEATTACK));
        RaceScene.RaceUntilDone(world, 20000);
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceController run = skier.GetData();

        // In time-attack mode the skier's data is a TimeAttackGame rather than a plain
        // RaceController.
        Assert.IsType<TimeAttackGame>(run);
        Assert.Equal(RaceController.ResultKind.TimeAttack, run.GetResultKind());
        float[] bonus = run.Events.OfType<EventAddBonusTime>().Select(e => e.bonusTime).ToArray();
        // With six checkpoints per lap, a seventh bonus event can only come from a second lap;
        // bonus[6] is that lap's first bonus.
        Assert.True(bonus.Length > 6, "a second lap was started");
        Assert.InRange(bonus[0], 3.5f, 4f);
        Assert.True(bonus[6] < bonus[0], "later laps give less");
        Assert.True(run.GetDone());
        // The run ends when the remaining time runs down to zero or below.
        Assert.True(run.LastTime <= 0.0);
        // The final time in milliseconds should be 12 seconds plus every bonus earned; for bonuses
        // summing to 30 s that is (12 + 30) * 1000 = 42000, accepted within 41950 to 42050.
        int expected = (int)((12 + bonus.Sum()) * 1000);
        Assert.InRange(skier.RaceSource.FirstRaceData().finalTime, expected - 50, expected + 50);
        // Running out of time leaves the skier in the CRASHING state, not FINISHED.
        Assert.Equal(SkierBase.SkierStatus.CRASHING, skier.GetStatus());
    }

    [Fact]
    public void AGhostIsKeptThroughProtobufAndACorruptOneIsRefused()
    {
        App.Serialization.MagicSerializer.InitializeContractTypes();
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        // Checkpoints, final time and one input event are filled in by hand, so the round trip has
        // known values to compare.
        run.FirstRaceData().checkPointList.AddRange(new[] { 9000, 18000 });
        run.FirstRaceData().finalTime = 27000;
        run.FirstRaceData().raceData.addEvent(30, 0, -500);
        string kept = run.Serialize();

        GhostData loaded;
        Assert.True(GhostData.TryLoad(kept, out loaded));
        Assert.Equal(new[] { 9000, 18000 }, loaded.FirstRaceData().checkPointList);
        // TotalFinalTime is expected to report the single round's 27000.
        Assert.Equal(27000, loaded.TotalFinalTime());
        Assert.Equal("Alpine", loaded.GetSettings().track);
        int type, value;
        // readEvent looks up the event by the same first argument it was added with, and must
        // return the negative value unchanged.
        Assert.True(loaded.FirstRaceData().raceData.readEvent(30, out type, out value));
        Assert.Equal(-500, value);

        // A string cut to half its length is refused, as is text that was never a ghost.
        Assert.False(GhostData.TryLoad(kept.Substring(0, kept.Length / 2), out loaded));
        Assert.False(GhostData.TryLoad("not a ghost", out loaded));
        // A SkierData built from bad text keeps its data null instead of throwing.
        Assert.Null(new RaceInfo.SkierData("not a ghost", 0, false).data);
    }

    [Fact]
    public void ASnapshotRestoresTheSkiersStateExactly()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, RaceScene.Run("Alpine", GameMode.DEFAULT));
        // The skier runs for a while first, so the snapshot is taken mid-race rather than at the
        // start.
        RaceScene.RaceUntilDone(world, 200);
        Skiing.SkierPhysics.snapShot saved = default(Skiing.SkierPhysics.snapShot);
        saved.saveData(skier);
        int frame = skier.currentFrame;
        double raceTime = world.RaceTime;
        Geometry.Vector3D position = skier.GetCurrentPosition();
        // The run continues from the snapshot to record where the skier ends up after the same
        // stretch.
        RaceScene.RaceUntilDone(world, 300);
        int laterFrame = skier.currentFrame;
        Geometry.Vector3D later = skier.GetCurrentPosition();

        saved.readData(skier);
        // The world's step count and race time are reset by hand along with the skier, so the
        // rerun from the snapshot sees the same clock as the first pass.
        world.Clock().stepCount = frame;
        world.RaceTime = raceTime;
        Assert.Equal(frame, skier.currentFrame);
        Assert.Equal(position, skier.GetCurrentPosition());
        RaceScene.RaceUntilDone(world, 300);
        Assert.Equal(laterFrame, skier.currentFrame);
        Assert.Equal(later, skier.GetCurrentPosition());
        // The skier must actually have moved, otherwise the equality checks above would prove
        // nothing.
        Assert.NotEqual(position, later);
    }

    [Fact]
    public void LeavingTheTrackCrashesTheSkierWhoStartsAgainBackOnIt()
    {
        // An 8-by-1 mask is white only in columns 2 to 4, so only a narrow middle band counts as
        // track.
        Texture2D trackArea = new Texture2D(8, 1);
        for (int x = 0; x < 8; x++)
        {
            trackArea.SetPixel(x, 0, x >= 2 && x <= 4 ? Color.white : Color.clear);
        }
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT, trackArea);
        // The sound group manager is attached so the crash and ski sounds can be checked later.
        ControlNode.GetRoot().AddChild(State.EnsureRoot<SoundGroupManager>());
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        // This recorded input is what drives the skier out sideways, as the |X| > 10 check below
        // confirms.
        run.FirstRaceData().raceData.addEvent(100, 1, 1000);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, run);
        // One counter serves both loops, so the whole test is capped at 2000 frames in total.
        int frames = 0;
        while (skier.GetStatus() != SkierBase.SkierStatus.CRASHING && frames++ < 2000)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        Assert.True(System.Math.Abs(skier.GetCurrentPosition().X) > 10);
        Assert.Equal(1, run.FirstRaceData().crashCounter);
        // A crash raises exactly one vibrate event.
        Assert.Single(skier.GetData().Events.OfType<EventVibrate>());
        double crashedAt = skier.Distance();
        // One more frame lets the sounds switch over before they are checked.
        FrameLoop.RunFrame();
        world.Update();
        Assert.True(skier.BaseSetup.SoundCrashing.GetComponent<ScriptSoundGroup>().IsPlaying);
        Assert.False(skier.BaseSetup.SoundSki.GetComponent<ScriptSoundGroup>().IsPlaying);

        // The loop waits for the crash to end, after which the skier should be racing again.
        while (skier.GetStatus() == SkierBase.SkierStatus.CRASHING && frames++ < 2000)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        Assert.Equal(SkierBase.SkierStatus.RACING, skier.GetStatus());
        // The skier starts again near the middle of the track, and at a smaller distance than
        // where the crash happened.
        Assert.InRange(skier.GetCurrentPosition().X, -1, 1);
        Assert.True(skier.Distance() < crashedAt);
    }

    [Fact]
    public void AtTheFinishLineTheSkierStopsThereAndCheers()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, RaceScene.Run("Alpine", GameMode.DEFAULT));
        RaceScene.RaceUntilDone(world, 3000);
        // After the race is done, the skier gets up to 120 more frames to reach the finish
        // animation.
        for (int i = 0; i < 120 && skier.GetStatus() != SkierBase.SkierStatus.FINISHANIMATION; i++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }

        Assert.Equal(SkierBase.SkierStatus.FINISHANIMATION, skier.GetStatus());
        // The skier is held at a fixed point on the finish line, compared to six decimal places.
        Assert.Equal(250, skier.GetCurrentPosition().Z, 6);
        Assert.Equal(-99.9, skier.GetCurrentPosition().Y, 6);
        Assert.True(skier.SkierPhysics2.IsWin);
        Assert.True(skier.ModelSetup.SkierAnimationRoot.GetComponent<Animation>().IsPlaying("finish_win"));
    }

    [Fact]
    public void ARecordedRunRacedAsAGhostSkisTheSameRun()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        // Three steering events at 100, 130 and 160 make the recorded run follow a line of its own
        // instead of the default one.
        run.FirstRaceData().raceData.addEvent(100, 1, 300);
        run.FirstRaceData().raceData.addEvent(130, 1, -300);
        run.FirstRaceData().raceData.addEvent(160, 1, 0);
        RaceScene.Ski(world, run);
        RaceScene.RaceUntilDone(world, 3000);
        int[] times = run.FirstRaceData().checkPointList.ToArray();
        Assert.Equal(6, times.Length);

        // The frame loop is reset so the second world starts from a fresh clock, as the recording
        // did.
        FrameLoop.Reset();
        world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        // The run is serialized and loaded back through SkierData, the same path a stored ghost
        // takes.
        RaceInfo.SkierData ghost = new RaceInfo.SkierData(run.Serialize(), 0, false);
        world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false);
        // With a live skier already at index 0, the replayed ghost (true) comes second, at index
        // 1.
        Assert.Equal(1, world.CreateSkier(ghost.eventData, true));
        world.StartAllSkiers();
        Skiing.SkierPhysics racer = world.Skiers()[1];
        for (int i = 0; i < 3000 && !racer.GetData().GetDone(); i++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        // Replaying the recorded inputs must give exactly the same checkpoint times, so the
        // simulation is deterministic.
        Assert.Equal(times, racer.RaceSource.FirstRaceData().checkPointList);
    }
}

/// <summary>
/// Drives whole races through the menu and race states, checking what the player sees and what gets
/// saved.
/// </summary>
public class RaceFlowTests : GameTest
{
    // the racer taps the screen to set off from the start
    private static void TapToStart()
    {
        // Pressing and then releasing at the centre of the screen makes up a single tap.
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), true);
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), false);
    }

    private static string HudText(string element)
    {
        // Finds the HUD element by its object name and returns the text it shows.
        return GameObject.Find(element).GetComponent<GUIText>().text;
    }

    [Fact]
    public void ARaceBegunFromTrackSelectionGoesFromTheStartMenuAndItsSkiScreenIntoARunWithTheChosenSki()
    {
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT);
        StateGameRaceStartMenu menu = State.EnsureRoot<StateGameRaceStartMenu>();
        // On this platform the start menu is its mobile subtype.
        Assert.IsType<StateGameMobileRaceStartMenu>(menu);
        Assert.Equal("Alpine", race.CurrentTrackName);

        Click(menu.ButtonSki);
        StateGameSki ski = State.EnsureRoot<StateGameSki>();
        Click(ski.ButtonSpeedMore);
        // One click on the speed-more button is expected to leave carve, grip and speed at 69, 15
        // and 16.
        Assert.Equal(new[] { 69, 15, 16 }, new[] { ski.EditedSki.carve, ski.EditedSki.grip, ski.EditedSki.speed });
        Click(menu.ButtonBack);
        // Pressing the menu's back button closes the ski screen.
        Assert.False(ski.IsActive());
        // Reading the settings back from storage shows the edited speed was saved when the ski
        // screen closed.
        Assert.Equal(16, new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN).speed);

        Click(menu.ButtonStart);
        StateGameRaceRacing racing = State.EnsureRoot<StateGameRaceRacing>();
        Assert.IsType<StateGameMobileRaceRacing>(racing);
        Assert.True(racing.IsActive());
        // Thirty frames pass without a tap and the world must still not be running, so the race
        // waits for the player.
        for (int i = 0; i < 30; i++) FrameLoop.RunFrame();
        Assert.False(race.RaceWorld.IsRunning());
        TapToStart();
        Assert.True(race.RaceWorld.IsRunning());
        Skiing.SkierPhysics skier = race.RaceWorld.getLiveSkier();
        // Only FrameLoop.RunFrame is called here, because the active racing state updates the
        // world itself.
        for (int i = 0; i < 3000 && !skier.GetData().GetDone(); i++) FrameLoop.RunFrame();

        Assert.True(skier.GetData().GetDone());
        // The run was skied with the edited speed of 16.
        Assert.Equal(16, skier.RaceSource.GetSettings().speed);
        Assert.Equal(6, skier.RaceSource.FirstRaceData().checkPointList.Count);
    }

    [Fact]
    public void TheHudShowsTheRunsTimeSpeedAndCheckpointTimesWithTheFlagsOfItsState()
    {
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT);
        Click(State.EnsureRoot<StateGameRaceStartMenu>().ButtonStart);
        MobileHud hud = (MobileHud)State.EnsureRoot<Hud>();
        Assert.Equal(Hud.HudState.BEFORE_STARTING, hud.CurrentState);
        TapToStart();
        Skiing.SkierPhysics skier = race.RaceWorld.getLiveSkier();
        while (hud.CurrentState != Hud.HudState.RACING) FrameLoop.RunFrame();
        FrameLoop.RunFrame();

        // LastTime is in seconds and is formatted in tenths; 12.34 s becomes 12340 ms before
        // formatting.
        Assert.Equal(ModeGameRace.FormatTimeTenths((int)(skier.GetData().LastTime * 1000)), HudText("HudPlayer"));
        // Speed is multiplied by 3.6 to convert metres per second to km/h, so 10 m/s shows as
        // "36.0 km/h".
        Assert.Equal((skier.Speed() * 3.6).ToString("0.0") + " km/h", HudText("HudSpeed"));
        Assert.True(hud.HudSpeed.IsEnabled());
        // With no ghost in this race, the ghost line stays hidden.
        Assert.False(hud.HudGhost.IsEnabled());

        while (hud.CurrentState != Hud.HudState.CHECKPOINT) FrameLoop.RunFrame();
        // At a checkpoint the player line switches from the running time to the player's name and
        // that checkpoint's time.
        Assert.Equal("Racer_7:     " + ModeGameRace.FormatTime(skier.RaceSource.FirstRaceData().checkPointList[0]), HudText("HudPlayer"));
        while (!skier.GetData().GetDone()) FrameLoop.RunFrame();
        FrameLoop.RunFrame();
        // The HUD only reaches FINISHED one frame after the run is done, hence the extra frame
        // above.
        Assert.Equal(Hud.HudState.FINISHED, hud.CurrentState);
        Assert.Equal("Racer_7:     " + ModeGameRace.FormatTime(skier.RaceSource.FirstRaceData().finalTime), HudText("HudPlayer"));
        Assert.False(hud.HudSpeed.IsEnabled());
    }

    // the run set off and skied to the end, until the finish screen shows its summary
    private static Skiing.SkierPhysics SkiToTheFinish()
    {
        // The loop stops once the summary screen is active, or after 3000 frames.
        TapToStart();
        for (int i = 0; i < 3000 && !State.EnsureRoot<StateGameRaceSummary>().IsActive(); i++) FrameLoop.RunFrame();
        // The skier is taken from the race mode's world, which the menu created.
        return State.EnsureRoot<ModeGameRace>().RaceWorld.getLiveSkier();
    }

    [Fact]
    public void AtTheFinishTheSummaryShowsTheCheckpointTimesTheRankingTheRunAndTheProfileKeepsItsFigures()
    {
        RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT);
        Click(State.EnsureRoot<StateGameRaceStartMenu>().ButtonStart);
        Skiing.SkierPhysics skier = SkiToTheFinish();
        StateGameRaceFinished finished = State.EnsureRoot<StateGameRaceFinished>();
        Assert.True(finished.IsActive());
        StateGameRaceSummary summary = State.EnsureRoot<StateGameRaceSummary>();

        SingleRoundData run = skier.RaceSource.FirstRaceData();
        // A first run on this track is reported as a new best time.
        Assert.Equal("New best time!", summary.LabelTitle.GetText());
        Assert.Equal(ModeGameRace.FormatTime(run.checkPointList[0]), summary.LabelTime1.GetText());
        // Sector 4 is the gap between checkpoints 2 and 3; for times 15000 and 20000 it formats
        // 5000 ms.
        Assert.Equal(StateGameRaceSummary.convertSectorTime(run.checkPointList[3] - run.checkPointList[2]), summary.LabelSector4.GetText());
        Assert.Equal(ModeGameRace.FormatTime(run.finalTime), summary.LabelTime6.GetText());
        // The personal best stored under "DEFAULTAlpineSUN" is the whole list of checkpoint times.
        Assert.Equal(run.checkPointList, State.EnsureRoot<UserConfigManager>().Config.get_PB("DEFAULTAlpineSUN"));

        XmlGameProfile profile = (XmlGameProfile)State.EnsureRoot<ProfileManager>().CurrentProfile;
        // Stats count one start and one completion, plus the distance and the time in whole
        // seconds; integer division turns 27500 ms into 27.
        Assert.Equal(new[] { 1, 1, run.distance, run.finalTime / 1000 }, new[] { profile.Stats.Get("starts"), profile.Stats.Get("comp"), profile.Stats.Get("dist"), profile.Stats.Get("time") });
        XmlGameOfflineProfile offline = (XmlGameOfflineProfile)State.EnsureRoot<OfflineProfileManager>().CurrentProfile;
        // The offline profile keeps the run as the training ghost for this track, weather and
        // mode.
        Assert.Equal(run.finalTime, offline.GetTrainingGhost("Alpine", Weather.SUN, GameMode.DEFAULT).Time);

        // Choosing ranking replaces the summary with the ranking screen.
        Click(finished.RadioButtonRanking);
        StateGameRaceRanking ranking = State.EnsureRoot<StateGameRaceRanking>();
        Assert.True(ranking.IsActive());
        Assert.False(summary.IsActive());
        // The ranking shows a single row: rank 1, the player's name and the final time.
        Assert.Equal(new[] { "1", "Racer_7", ModeGameRace.FormatTime(run.finalTime) }, new[] { "LabelRank", "LabelName", "LabelResult" }.Select(id => ranking.CanvasRank.GetControlById<Magic.Gui.Unity.Controls.Label>(id).GetText()));

        // back to the menu: the ad manager's figures of the run are kept and found again at the next start
        Click(finished.ButtonBack);
        Click(State.EnsureRoot<StateGameRaceStartMenu>().ButtonBack);
        // The test waits up to 600 frames for play mode to close.
        Assert.True(GameStart.RunUntil(() => !State.EnsureRoot<ModePlay>().IsActive(), 600));
        Geometry.ProfileStats figures = State.EnsureRoot<AdManagerIga>().GetProfile().GetCurrentProfile();
        Assert.Equal("Racer_7", figures.GetProfileName());
        Assert.True(figures.HasStats());
        string kept = figures.ToCommandString();
        // The frame loop is reset and the game restarted, so the figures must have been kept
        // somewhere that outlives the session.
        FrameLoop.Reset();
        GameStart.StartIntoMainMenu();
        Assert.Equal(kept, State.EnsureRoot<AdManagerIga>().GetProfile().GetCurrentProfile().ToCommandString());
    }

    [Fact]
    public void APauseHoldsTheRunTheResumeCountsDownThreeSecondsAndARestartSetsOffAFreshRun()
    {
        // This race starts with the extra "Snow" argument.
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT, "Snow");
        Click(State.EnsureRoot<StateGameRaceStartMenu>().ButtonStart);
        TapToStart();
        // The run goes for 120 frames so the skier is well under way before the pause.
        for (int i = 0; i < 120; i++) FrameLoop.RunFrame();
        // the pause button in the top right corner of the HUD
        Mouse(new Vector2(Screen.width * 0.95f, Screen.height * 0.05f), true);
        Mouse(new Vector2(Screen.width * 0.95f, Screen.height * 0.05f), false);
        StateGameRacePaused paused = State.EnsureRoot<StateGameRacePaused>();
        Assert.IsType<StateGameMobileRacePaused>(paused);
        Assert.True(paused.IsActive() && State.EnsureRoot<StateGameRaceOverlay>().IsActive());
        Assert.True(race.IsPaused);
        // While paused, the race clock must not advance over 60 frames.
        double held = race.RaceWorld.Clock().ElapsedTime;
        for (int i = 0; i < 60; i++) FrameLoop.RunFrame();
        Assert.Equal(held, race.RaceWorld.Clock().ElapsedTime);

        Click(State.EnsureRoot<StateGameRaceOverlay>().ButtonResume);
        StateGameRaceResume resume = State.EnsureRoot<StateGameRaceResume>();
        Assert.True(resume.IsActive());
        // The resume countdown starts at 3 and still reads 1 after 150 frames, with the race still
        // paused.
        Assert.Equal("3", resume.LabelResumeCountdown.GetText());
        for (int i = 0; i < 150; i++) FrameLoop.RunFrame();
        Assert.Equal("1", resume.LabelResumeCountdown.GetText());
        Assert.True(race.IsPaused);
        // Forty more frames end the countdown and the race goes on, its clock moving past the held
        // value.
        for (int i = 0; i < 40; i++) FrameLoop.RunFrame();
        Assert.False(resume.IsActive());
        Assert.False(race.IsPaused);
        Assert.True(race.RaceWorld.Clock().ElapsedTime > held);

        // Pausing again opens the pause screen, which holds the restart button.
        Mouse(new Vector2(Screen.width * 0.95f, Screen.height * 0.05f), true);
        Mouse(new Vector2(Screen.width * 0.95f, Screen.height * 0.05f), false);
        Skiing.SkierPhysics first = race.RaceWorld.getLiveSkier();
        Assert.True(first.Distance() > 10);
        // The ski sound plays this clip in this run.
        Assert.Equal("ski_weich_langsamb_loop", first.BaseSetup.SoundSki.GetComponent<AudioSource>().clip.name);
        Click(paused.ButtonRestart);
        for (int i = 0; i < 10; i++) FrameLoop.RunFrame();
        Assert.True(State.EnsureRoot<StateGameRaceRacing>().IsActive());
        Assert.False(race.IsPaused);
        // After a restart the world is back in its waiting state, with a new skier object.
        Assert.False(race.RaceWorld.IsRunning());
        Assert.NotSame(first, race.RaceWorld.getLiveSkier());
        // back at the track's start (its SplineStartPos)
        Assert.Equal(5, race.RaceWorld.getLiveSkier().Distance(), 3);
    }

    [Fact]
    public void TheNextRaceIsSkiedAgainstTheRecordedRunAndTheGhostScreenPlaysItBack()
    {
        // The first race records a run; the second is skied against it; then the ghost screen
        // replays it.
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", GameMode.DEFAULT);
        StateGameRaceStartMenu menu = State.EnsureRoot<StateGameRaceStartMenu>();
        Click(menu.ButtonStart);
        List<int> recorded = new List<int>(SkiToTheFinish().RaceSource.FirstRaceData().checkPointList);
        Click(State.EnsureRoot<StateGameRaceFinished>().ButtonBack);
        // Back from the finish, the start menu is active again.
        Assert.True(menu.IsActive());

        Click(menu.ButtonStart);
        // The second start adds the recorded run as a second skier, one that is not live.
        Assert.Equal(2, race.RaceWorld.Skiers().Count);
        Skiing.SkierPhysics ghost = race.RaceWorld.Skiers()[1];
        Assert.False(ghost.isLiveSkier);
        // The ghost's HUD line shows its final time, which is the sixth checkpoint time.
        Assert.Equal("Racer_7:     " + ModeGameRace.FormatTime(recorded[5]), HudText("HudGhost"));
        SkiToTheFinish();
        // The ghost skis its recorded checkpoint times exactly, even with the live skier in the
        // race.
        Assert.Equal(recorded, ghost.RaceSource.FirstRaceData().checkPointList);

        Click(State.EnsureRoot<StateGameRaceFinished>().ButtonBack);
        Click(menu.ButtonGhost);
        StateGameMobileRaceGhostTraining ghosts = (StateGameMobileRaceGhostTraining)State.EnsureRoot<StateGameRaceGhostTraining>();
        // Once a run has been recorded, the option to replay your own ghost is enabled.
        Assert.True(ghosts.ButtonReplayOwnGhost.IsEnabled());
        Click(ghosts.ButtonReplayOwnGhost);
        Assert.True(race.IsReplay);
        Assert.True(State.EnsureRoot<StateGameRaceRacing>().IsActive());
        // In a replay the followed skier is taken from the camera, since no skier is live.
        Skiing.SkierPhysics replayed = race.RaceWorld.getCamSkier();
        for (int i = 0; i < 3000 && !replayed.GetData().GetDone(); i++) FrameLoop.RunFrame();
        Assert.Equal(recorded, replayed.RaceSource.FirstRaceData().checkPointList);
    }
}
