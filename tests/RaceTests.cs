using System.Linq;
using Appearances;
using Bitwise;
using Magic.Game.Common.User;
using RaceControls;
using Skiing;
using UnityEngine;
using Xunit;

public class RaceTests : GameTest
{
    [Fact]
    public void SkiSettingsAreSavedInTheProfileAndKeptEncryptedInARun()
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        App.Serialization.MagicSerializer.InitializeContractTypes();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ProfileManager>());
        SkiSettings fresh = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        Assert.Equal(70, fresh.carve);

        fresh.ApplyPreset(SkiSettings.Preset.EXTREME);
        fresh.SaveSettings();
        SkiSettings saved = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        Assert.True(saved.MatchesSettings(fresh));
        Assert.Equal(70, new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.ICE).carve);

        SkiSettings kept = SkiSettings.Decrypt(SkiSettings.Encrypt(saved));
        Assert.True(kept.MatchesSettings(saved));
        Assert.True(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Forest", Weather.SUN));
        kept.speed = 61;
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
    }

    [Fact]
    public void ASkierRunsDownTheShippedSlopePassingItsCheckpointsInOrderAndFinishes()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        Assert.Equal(0, world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false));
        world.StartAllSkiers();
        RaceScene.RaceUntilDone(world, 3000);
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceController run = skier.GetData();

        Assert.True(run.GetDone());
        Assert.Equal(SkierBase.SkierStatus.FINISHED, ((SkierBase)skier).GetStatus());
        EventCheckPoint[] passed = run.Events.OfType<EventCheckPoint>().Where(e => !e.isPreCheckPoint).ToArray();
        Assert.Equal(new[] { 0, 1, 2 }, passed.Select(e => e.number));
        Assert.Equal(passed.Select(e => e.time), skier.RaceSource.FirstRaceData().checkPointList);
        Assert.True(passed[0].time < passed[1].time && passed[1].time < passed[2].time);
        Assert.Equal(passed[2].time, skier.RaceSource.FirstRaceData().finalTime);
        Assert.Equal(3, run.GetPassedFlagCount());
        Assert.True(run.ValidateFlags());
    }

    [Fact]
    public void TimeAttackAddsBonusTimeAtEachCheckpointAndEndsOnTimeOut()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.MINIMODE_TIMEATTACK);
        world.CreateSkier(RaceScene.Run("Alpine", GameMode.MINIMODE_TIMEATTACK), false);
        world.StartAllSkiers();
        RaceScene.RaceUntilDone(world, 20000);
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceController run = skier.GetData();

        Assert.IsType<TimeAttackGame>(run);
        Assert.Equal(RaceController.ResultKind.TimeAttack, run.GetResultKind());
        float[] bonus = run.Events.OfType<EventAddBonusTime>().Select(e => e.bonusTime).ToArray();
        Assert.True(bonus.Length > 3, "a second lap was started");
        Assert.InRange(bonus[0], 7.5f, 8f);
        Assert.True(bonus[3] < bonus[0], "later laps give less");
        Assert.True(run.GetDone());
        Assert.True(run.LastTime <= 0.0);
        int expected = (int)((12 + bonus.Sum()) * 1000);
        Assert.InRange(skier.RaceSource.FirstRaceData().finalTime, expected - 50, expected + 50);
        Assert.Equal(SkierBase.SkierStatus.CRASHING, ((SkierBase)skier).GetStatus());
    }

    [Fact]
    public void AGhostIsKeptThroughProtobufAndACorruptOneIsRefused()
    {
        App.Serialization.MagicSerializer.InitializeContractTypes();
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        run.FirstRaceData().checkPointList.AddRange(new[] { 9000, 18000 });
        run.FirstRaceData().finalTime = 27000;
        run.FirstRaceData().raceData.addEvent(30, 0, -500);
        string kept = run.Serialize();

        GhostData loaded;
        Assert.True(GhostData.TryLoad(kept, out loaded));
        Assert.Equal(new[] { 9000, 18000 }, loaded.FirstRaceData().checkPointList);
        Assert.Equal(27000, loaded.TotalFinalTime());
        Assert.Equal("Alpine", loaded.GetSettings().track);
        int type, value;
        Assert.True(loaded.FirstRaceData().raceData.readEvent(30, out type, out value));
        Assert.Equal(-500, value);

        Assert.False(GhostData.TryLoad(kept.Substring(0, kept.Length / 2), out loaded));
        Assert.False(GhostData.TryLoad("not a ghost", out loaded));
        Assert.Null(new RaceInfo.SkierData("not a ghost", 0, false).data);
    }

    [Fact]
    public void ASnapshotRestoresTheSkiersStateExactly()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false);
        world.StartAllSkiers();
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceScene.RaceUntilDone(world, 200);
        Skiing.SkierPhysics.snapShot saved = default(Skiing.SkierPhysics.snapShot);
        saved.saveData(skier);
        int frame = skier.currentFrame;
        double raceTime = world.RaceTime;
        Geometry.Vector3D position = skier.StopShadow();
        RaceScene.RaceUntilDone(world, 300);
        int laterFrame = skier.currentFrame;
        Geometry.Vector3D later = skier.StopShadow();

        saved.readData(skier);
        world.Clock().stepCount = frame;
        world.RaceTime = raceTime;
        Assert.Equal(frame, skier.currentFrame);
        Assert.Equal(position, skier.StopShadow());
        RaceScene.RaceUntilDone(world, 300);
        Assert.Equal(laterFrame, skier.currentFrame);
        Assert.Equal(later, skier.StopShadow());
        Assert.NotEqual(position, later);
    }

    [Fact]
    public void LeavingTheTrackCrashesTheSkierWhoStartsAgainBackOnIt()
    {
        Texture2D trackArea = new Texture2D(8, 1);
        for (int x = 0; x < 8; x++)
        {
            trackArea.SetPixel(x, 0, x >= 2 && x <= 4 ? Color.white : Color.clear);
        }
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT, trackArea);
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        run.FirstRaceData().raceData.addEvent(100, 1, 1000);
        world.CreateSkier(run, false);
        world.StartAllSkiers();
        Skiing.SkierPhysics skier = world.getLiveSkier();
        int frames = 0;
        while (((SkierBase)skier).GetStatus() != SkierBase.SkierStatus.CRASHING && frames++ < 2000)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        Assert.True(System.Math.Abs(skier.StopShadow().X) > 10);
        Assert.Equal(1, run.FirstRaceData().crashCounter);
        Assert.Single(skier.GetData().Events.OfType<EventVibrate>());
        double crashedAt = skier.Distance();

        while (((SkierBase)skier).GetStatus() == SkierBase.SkierStatus.CRASHING && frames++ < 2000)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        Assert.Equal(SkierBase.SkierStatus.RACING, ((SkierBase)skier).GetStatus());
        Assert.InRange(skier.StopShadow().X, -1, 1);
        Assert.True(skier.Distance() < crashedAt);
    }

    [Fact]
    public void AtTheFinishLineTheSkierStopsThereAndCheers()
    {
        GameObject finish = new GameObject("EndPosition");
        finish.transform.position = new Vector3(0, -100, 250);
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false);
        world.StartAllSkiers();
        Skiing.SkierPhysics skier = world.getLiveSkier();
        RaceScene.RaceUntilDone(world, 3000);
        for (int i = 0; i < 120 && ((SkierBase)skier).GetStatus() != SkierBase.SkierStatus.FINISHANIMATION; i++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }

        Assert.Equal(SkierBase.SkierStatus.FINISHANIMATION, ((SkierBase)skier).GetStatus());
        Assert.Equal(250, skier.StopShadow().Z, 6);
        Assert.Equal(-99.9, skier.StopShadow().Y, 6);
        Assert.True(skier.SkierPhysics2.IsWin);
        Assert.True(skier.ModelSetup.SkierAnimationRoot.GetComponent<Animation>().IsPlaying("finish_win"));
    }

    [Fact]
    public void ARecordedRunRacedAsAGhostSkisTheSameRun()
    {
        GameRaceWorld world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        GhostData run = RaceScene.Run("Alpine", GameMode.DEFAULT);
        run.FirstRaceData().raceData.addEvent(100, 1, 300);
        run.FirstRaceData().raceData.addEvent(130, 1, -300);
        run.FirstRaceData().raceData.addEvent(160, 1, 0);
        world.CreateSkier(run, false);
        world.StartAllSkiers();
        RaceScene.RaceUntilDone(world, 3000);
        int[] times = run.FirstRaceData().checkPointList.ToArray();
        Assert.Equal(3, times.Length);

        FrameLoop.Reset();
        world = RaceScene.Start("Alpine", GameMode.DEFAULT);
        RaceInfo.SkierData ghost = new RaceInfo.SkierData(run.Serialize(), 0, false);
        world.CreateSkier(RaceScene.Run("Alpine", GameMode.DEFAULT), false);
        Assert.Equal(1, world.CreateSkier(ghost.eventData, true));
        world.StartAllSkiers();
        Skiing.SkierPhysics racer = world.Skiers()[1];
        for (int i = 0; i < 3000 && !racer.GetData().GetDone(); i++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        Assert.Equal(times, racer.RaceSource.FirstRaceData().checkPointList);
    }
}
