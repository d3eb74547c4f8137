/*
 * Tests for the numeric and physics layers, plus the race world built on them. They check that
 * rotations agree across vectors, matrices and quaternions, and they exercise a collider world's
 * contacts, raycasts and gravity steps. Other tests cover a test vehicle's drivetrain and
 * suspension, a terrain grid that survives protobuf cloning, rigid-body integration and ski
 * surface profiles. The remaining classes load the shipped track, run a skier through the race
 * world frame by frame and drive a ragdoll rig. Bodies are made by the world's shape factory and
 * placed through Place, and expected values are worked out from radii, masses and step counts.
 */
using System;
using Geometry;
using Mechanisms;
using Physics;
using System.Collections.Generic;
using dp;
using SpatialGrid;
using Xunit;

public class PhysicsTests
{
    /// <summary>
    /// Nine decimal places absorb the rounding in trigonometry and square roots.
    /// </summary>
    static void Near(double expected, double actual) { Assert.Equal(expected, actual, 9); }

    [Fact]
    public void RotationsOfVectorsMatricesAndQuaternionsAgree()
    {
        // A quarter turn of +X about +Y lands on -Z, so X becomes 0 and Z becomes -1. The matrix
        // and quaternion forms must reproduce the same point.
        Vector3D turned = Vector3D.UnitX.RotateAround(Vector3D.UnitY, Math.PI / 2);
        Near(0, turned.X); Near(-1, turned.Z);

        Matrix3 m = Matrix3.RotationAroundAxis(Vector3D.UnitY, Math.PI / 2);
        Vector3D byRow = Vector3D.Transform(Vector3D.UnitX, m);
        Near(-1, byRow.Z);
        Near(1, m.Determinant());

        DoubleQuaternion q = DoubleQuaternion.FromRotationMatrix(m);
        Vector3D byQuaternion = q * Vector3D.UnitX;
        Near(byRow.X, byQuaternion.X); Near(byRow.Z, byQuaternion.Z);
        // Slerp halfway from identity to the quarter turn is a 45° turn. AngleBetween gives half
        // the rotation angle here, so twice its value must equal π/4.
        DoubleQuaternion half = DoubleQuaternion.Slerp(new DoubleQuaternion(0, 0, 0, 1), q, 0.5);
        Near(Math.PI / 4, 2 * DoubleQuaternion.AngleBetween(new DoubleQuaternion(0, 0, 0, 1), half));

        // The axis (0, 0.6, 0.8) already has unit length, since 0.36 + 0.64 = 1, so ToAxisAngle
        // must return it unchanged along with 0.7 rad.
        Skiing.Matrix3 s = Skiing.Matrix3.FromAxisAngle(new Vector3D(0, 0.6, 0.8), 0.7);
        Vector3D axis; double angle;
        s.ToAxisAngle(out axis, out angle);
        Near(0.7, angle); Near(0.6, axis.Y); Near(0.8, axis.Z);
        Near(1, s.Determinant());

        // (3, 4) normalizes to (0.6, 0.8) and returns 5, so its dot product with Up is 0.8.
        Vector2d v = new Vector2d(3, 4);
        Near(5, v.NormalizeInPlace());
        Near(0.8, Vector2d.Dot(v, Vector2d.Up));
        Vector2d a = new Vector2d(1, 5), b = new Vector2d(4, 2);
        Assert.Equal(new Vector2d(4, 5), Vector2d.Maximum(a, b));
        Assert.Equal(new Vector2d(1, 2), Vector2d.Minimum(a, b));
        Assert.Equal(new Vector2d(-3, 3), Vector2d.Subtract2(a, b));
    }

    /// <summary>
    /// The quaternion (0, 0, 0, 1) is the identity, with w last. The pose is set and g() is called
    /// before the body joins the world.
    /// </summary>
    static Collider2 Place(PhysicsManager world, AirModel shape, Vector3D position, bool gravity = false, bool excluded = false)
    {
        Collider2 body = world.Cast(shape, gravity, excluded);
        body.BcM.SetPose(position, new DoubleQuaternion(0, 0, 0, 1));
        body.g();
        world.AddObject(body);
        return body;
    }

    [Fact]
    public void ShapesMadeByTheFactoryFindTheirContacts()
    {
        ColliderWorld world = new ColliderWorld(30.0);
        world.IsReady();
        AirModel ball = world.Config.CreateCircle(1.0);
        // The factory returns the same shape object for the same radius, so all three bodies share
        // one circle.
        Assert.Same(ball, world.Config.CreateCircle(1.0));

        // Unit circles sit at x 1.5 and x 5 around a probe at the origin. Only the first overlaps,
        // by 2 - 1.5 = 0.5, with the normal along X and the contact point at 0.75, halfway between
        // the centres.
        Collider2 near = Place(world, ball, new Vector3D(1.5, 0, 0));
        Place(world, ball, new Vector3D(5, 0, 0));
        Collider2 probe = Place(world, ball, Vector3D.Zero, false, true);
        world.OnObjectAdded(probe);

        Assert.True(probe.BcN);
        Contact contact = Assert.Single(probe.Bcm);
        Assert.Same(near, contact.Body);
        Assert.Equal(0.5, contact.Interval, 6);
        Assert.Equal(1.0, Math.Abs(contact.Normal.X), 6);
        Assert.Equal(0.75, contact.Point.X, 6);
    }

    [Fact]
    public void TheWorldCastsRaysOnFlatAndCompoundShapesAndStepsBodiesUnderGravity()
    {
        ColliderWorld world = new ColliderWorld(30.0);
        world.IsReady();
        Collider2 ground = Place(world, world.Config.CreateRectangle(10, 10), Vector3D.Zero);
        JointState hit;
        // The vertical ray from y 10 to y -10 hits halfway along, so Stiffness holds 0.5 and
        // AnchorB has Y 1. At x 8 the ray passes outside the rectangle. After ground.a(true), the
        // first ray no longer hits either.
        Assert.True(world.Raycast(out hit, new Vector3D(1, 10, 2), new Vector3D(1, -10, 2)));
        Assert.Same(ground, hit.Collider);
        Assert.Equal(0.5, hit.Stiffness, 6);
        Assert.Equal(1.0, hit.AnchorB.Y, 6);
        Assert.False(world.Raycast(out hit, new Vector3D(8, 10, 0), new Vector3D(8, -10, 0)));
        ground.a(true);
        Assert.False(world.Raycast(out hit, new Vector3D(1, 10, 2), new Vector3D(1, -10, 2)));

        // The compound places a unit circle 20 along X. A point probe at x 20.5 lies 0.5 from its
        // centre, which gives an interval of 0.5.
        AirModel pair = world.Config.CreateCompound(world.Config.CreateCircle(1.0), new Vector3D(20, 0, 0), new DoubleQuaternion(0, 0, 0, 1));
        Place(world, pair, Vector3D.Zero);
        Collider2 probe = Place(world, world.Config.CreatePoint(new Vector3D(20.5, 0, 0)), Vector3D.Zero, false, true);
        world.OnObjectAdded(probe);
        Assert.Equal(0.5, Assert.Single(probe.Bcm).Interval, 6);

        // Thirty steps of 1/30 s, with velocity updated before position. After step k the velocity
        // is -9.81k/30, so it reaches -9.81 at 1 s, and the drop is 9.81 × (1 + … + 30)/900 = 9.81
        // × 465/900 ≈ 5.07.
        Collider2 falling = Place(world, world.Config.CreateCircle(0.5), new Vector3D(0, 100, 0), true);
        for (int i = 0; i < 30; i++)
        {
            world.Step();
        }
        Assert.Equal(-9.81, falling.GetVelocity().Y, 6);
        Assert.Equal(100 - 9.81 * 465 / 900, falling.BcM.CurrentPosition().Y, 6);
        Assert.Equal(1.0, world.ElapsedTime, 6);
    }

    /// <summary>
    /// The engine feeds the gearbox, which feeds only Axles[0]. Wheel i hangs on axle i/2 at output
    /// slot i%2, so wheels 0 and 1 are driven, while 2 and 3 sit on an axle with no input. All four
    /// wheels use the rear suspension data.
    /// </summary>
    class TestCar : VehicleController
    {
        public TestCar(ColliderWorld world) : base(world)
        {
            Data = new VehicleData();
            Data.EngineTorque.RpmPoints.AddRange(new float[] { 1000, 3000, 6000 });
            Data.EngineTorque.TorquePoints.AddRange(new float[] { 200, 300, 250 });
            Data.PowerUnit.TorqueCurve.AddRange(new float[] { 3.5f, 2f, 1.3f });
            Body = world.Cast(world.Config.CreateCircle(1.0), true);
            Body.SetMass(Data.Weight);
            world.AddObject(Body);
            Powertrain = new EngineController();
            Powertrain.Bind(this);
            Transmission = new Gearbox();
            Transmission.Bind(this);
            Powertrain.SetOutput(0, Transmission);
            for (int i = 0; i < 2; i++)
            {
                Axles[i] = new AverageConnection();
                Axles[i].Bind(this);
            }
            Transmission.SetOutput(0, Axles[0]);
            for (int i = 0; i < 4; i++)
            {
                WheelSims[i] = new Rotor();
                WheelSims[i].Attach(Axles[i / 2], Data.ChassisPart);
                Axles[i / 2].SetOutput(i % 2, WheelSims[i]);
                Wheels[i] = new Suspension { Offset = Data.WheelOffsets[i] };
                Wheels[i].Initialize(Data.RearSuspension, WheelSims[i], this);
            }
        }

        public EngineController Engine { get { return Powertrain; } }

        /// <summary>
        /// Each tick updates the engine, then each wheel's rotor, then the suspensions and the
        /// contact timers. After that it steps the physics world and finally runs the controller's
        /// own Update.
        /// </summary>
        public override void OnTick(float deltaTime)
        {
            Powertrain.Update(deltaTime);
            foreach (Rotor wheel in WheelSims)
            {
                wheel.Step(deltaTime);
            }
            foreach (Suspension wheel in Wheels)
            {
                wheel.Update(deltaTime);
            }
            UpdateContactTimers(deltaTime);
            World.Step();
            Update(deltaTime);
        }
    }

    [Fact]
    public void TorqueFlowsFromTheEngineThroughTheGearsToTheWheelsAndBrakesTakeTheirShare()
    {
        TestCar car = new TestCar(new ColliderWorld(30.0));
        car.Engine.Throttle = 1f;
        // One 0.1 s update at full throttle leaves first gear and 10 rpm. Wheel 0 gets 200/3.5 ≈
        // 57.14, halved to ≈ 28.57, and a rear wheel gets none. One 0.1 s rotor step turns that
        // into 28.57/15/1.5 × 0.1 ≈ 0.127.
        car.Engine.Update(0.1f);

        Assert.Equal(1, car.Gear);
        Assert.Equal(10f, car.EngineRpm, 4);
        Assert.Equal(200f / 3.5f * 0.5f, car.WheelSims[0].Speed, 4);
        Assert.Equal(0f, car.WheelSims[2].Speed);
        car.WheelSims[0].Step(0.1f);
        Assert.Equal(200f / 3.5f * 0.5f / 15f / 1.5f * 0.1f, car.WheelSims[0].AngularVelocity, 5);

        // A new brake gives no force until ApplySettings loads the vehicle's brake data. With it,
        // full pressure at speed 10 gives 4800, and with IsForward false, half pressure gives
        // 1600.
        Brake brake = new Brake();
        Assert.Equal(0f, brake.ComputeBrakeForce(1f, 10f));
        brake.ApplySettings(car.Data.BrakeData);
        Assert.Equal(4800f, brake.ComputeBrakeForce(1f, 10f), 2);
        brake.IsForward = false;
        Assert.Equal(1600f, brake.ComputeBrakeForce(0.5f, 10f), 2);
    }

    [Fact]
    public void AVehiclePlacedOnTheGroundSettlesOnItsSpringsAndKeepsItsSpeed()
    {
        ColliderWorld world = new ColliderWorld(30.0);
        world.IsReady();
        Place(world, world.Config.CreateRectangle(200, 200), Vector3D.Zero);
        TestCar car = new TestCar(world);
        // The car is set on a 200 × 200 ground at z -50 and given 90 ticks of 1/30 s, three
        // seconds, to settle.
        car.PlaceOnGround(new Vector3D(0, 0, -50), Matrix3.Identity, Vector3D.Zero);
        VehicleState state = car.StateView;
        for (int i = 0; i < 90; i++)
        {
            car.OnTick(1f / 30f);
        }
        // 1600 × 9.81 × 0.45 / (4 × 49000) ≈ 0.036, so the expected resting height is 0.45 - 0.036
        // ≈ 0.414.
        double compression = 1600 * 9.81 * 0.45 / (4 * 49000);
        Assert.Equal(0.45 - compression, car.Position.Y, 3);
        Assert.All(state.GroundContacts, Assert.True);
        Assert.False(car.IsAirborneFor(0.1f));

        // 10 per second along Z for 30 ticks of 1/30 s moves the car from z -50 to -40 in one
        // second, and 10 m/s reads as 36 km/h.
        car.Body.SetLinearVelocity(new Vector3D(0, car.GetVelocity().Y, 10));
        for (int i = 0; i < 30; i++)
        {
            car.OnTick(1f / 30f);
        }
        Assert.Equal(36f, car.SpeedKph, 1);
        Assert.Equal(-40, car.Position.Z, 1);
    }

    [Fact]
    public void TheTerrainGridFindsTheTrianglesUnderAPointAndSurvivesSerialization()
    {
        // Triangle 0 lies flat at y 0 over x and z from 0 to 10. Triangle 1 lies at y 5, spans x
        // 11 to 20 and reaches z 20, which sets the bounds' max Z.
        Vector3D[] vertices = { new Vector3D(0, 0, 0), new Vector3D(10, 0, 0), new Vector3D(0, 0, 10), new Vector3D(11, 5, 0), new Vector3D(20, 5, 0), new Vector3D(20, 5, 20) };
        TriangleIndices[] triangles = { new TriangleIndices { I0 = 0, I1 = 1, I2 = 2 }, new TriangleIndices { I0 = 3, I1 = 4, I2 = 5 } };
        TriangleGrid grid = new TriangleGrid(vertices, triangles, 5.0);
        Assert.Equal(20, grid.GetBounds().Max.Z);

        List<int> found = new List<int>();
        // The query near (18, 18) finds only triangle 1. The one at x 9 with an X component of 4
        // finds both triangles.
        grid.QueryBox(found, new Vector3D(18, 50, 18), new Vector3D(0, -100, 0));
        Assert.Equal(new[] { 1 }, found);
        found.Clear();
        grid.QueryBox(found, new Vector3D(9, 50, 1), new Vector3D(4, -100, 0));
        Assert.Contains(0, found);
        Assert.Contains(1, found);

        // The protobuf deep clone keeps the triangles and vertices, and the copy still answers
        // queries: near (1, 1) it finds only triangle 0.
        TriangleGrid copy = ProtoBuf.Serializer.DeepClone(grid);
        Assert.Equal(2, copy.GetTriangleCount());
        Assert.Equal(5, copy.GetVertex(4).Y);
        found.Clear();
        copy.QueryBox(found, new Vector3D(1, 50, 1), new Vector3D(0, -100, 0));
        Assert.Equal(new[] { 0 }, found);
    }

    [Fact]
    public void ARigidBodyMovesAndTurnsUnderItsForcesAndTorques()
    {
        // Mass 4 under force -8 accelerates at -2, so after 0.5 s the velocity is -1 and the
        // position, moved with the new velocity, is 10 - 0.5 = 9.5. Inertia 2 under torque π gives
        // angular velocity π/4 and a turn of π/8 about Y, which takes +X to (cos π/8, 0, -sin
        // π/8).
        Skiing.RigidBody body = new Skiing.RigidBody(Skiing.Matrix3.Diagonal(2, 2, 2), 4.0, new Vector3D(0, 10, 0), Skiing.Matrix3.Identity());
        body.ApplyForce(new Vector3D(0, -8, 0));
        body.Torque = new Vector3D(0, Math.PI, 0);
        body.IntegrateForces(0.5);
        body.IntegrateMotion(0.5);

        Near(-1, body.GetLinearVelocity().Y);
        Near(9.5, body.Position.Y);
        Vector3D forward = body.Orientation * Vector3D.UnitX;
        Near(Math.Cos(Math.PI / 8), forward.X);
        Near(-Math.Sin(Math.PI / 8), forward.Z);
    }
}

public class SnowProfileTests
{
    [Fact]
    public void TheSkiSettingsShapeTheSnowsFrictionForEachWeather()
    {
        // Two extreme settings, all grip and all speed, are compared per weather. Grip raises the
        // first damping value and adds drag, ice lowers damping, and a blend at 96/255 falls
        // between the ice and sun profiles.
        Skiing.SkiProfileSet grippy = new Skiing.SkiProfileSet();
        grippy.ApplySettings(new RaceControls.SkiSettings { carve = 0, grip = 100, speed = 0 });
        Skiing.SkiProfileSet fast = new Skiing.SkiProfileSet();
        fast.ApplySettings(new RaceControls.SkiSettings { carve = 0, grip = 0, speed = 100 });

        Skiing.SurfaceProfile sun = grippy.ForWeather(Magic.Game.Common.User.Weather.SUN);
        Assert.Equal(4.0, sun.Damping[0], 9);
        Assert.True(sun.Damping[0] > fast.ForWeather(Magic.Game.Common.User.Weather.SUN).Damping[0]);
        Assert.True(grippy.ForWeather(Magic.Game.Common.User.Weather.ICE).Damping[0] < sun.Damping[0]);
        Assert.Equal(0.0, fast.ForWeather(Magic.Game.Common.User.Weather.SUN).Drag, 9);
        Assert.Equal(0.015, grippy.ForWeather(Magic.Game.Common.User.Weather.SUN).Drag, 9);
        Skiing.SurfaceProfile between = grippy.BlendProfile(96.0 / 255.0);
        Assert.InRange(between.Damping[0], grippy.ForWeather(Magic.Game.Common.User.Weather.ICE).Damping[0], sun.Damping[0]);
    }
}

public class TrackTests : GameTest
{
    [Fact]
    public void TheShippedTrackLoadsItsCurveAndItsTerrainAnswersTheGroundUnderIt()
    {
        // The Alpine curve is 250 long. The point at length 100 maps back to 100 within 0.1, and
        // the tangent there falls 0.4 in Y per unit of Z.
        Skiing.TrackCurveLoader loader = new Skiing.TrackCurveLoader("Alpine");
        Assert.True(loader.Load());
        App.Serialization.SplineCurve curve = Assert.Single(loader.TrackCurves);
        Assert.Equal(250, curve.GetLength(), 6);
        Vector3D at100 = curve.GetPosition(100.0);
        Assert.Equal(100.0, curve.GetLengthFromPosition(at100), 1);
        Vector3D tangent;
        Assert.True(curve.TryGetFrame(out tangent, curve.GetParamFromLength(100.0)));
        Assert.Equal(-0.4, tangent.Y / tangent.Z, 2);

        ColliderWorld world = new ColliderWorld(30.0);
        world.IsReady();
        // The ground 3 to the side of that point lies at the same height. A slope of -0.4 gives
        // AnchorB a Y of 1/√(1 + 0.4²) = 1/√1.16 ≈ 0.928, the Y of the unit normal. The track body
        // has key 0, and a track name with no data fails to load.
        Skiing.TrackPhysics track = new Skiing.TrackPhysics(world, "Alpine", false);
        Assert.True(track.A(true));
        track.A();
        JointState hit;
        Assert.True(world.Raycast(out hit, at100 + new Vector3D(3, 50, 0), at100 + new Vector3D(3, -50, 0)));
        Assert.Equal(at100.Y, hit.AnchorA.Y, 1);
        Assert.Equal(1.0 / Math.Sqrt(1.16), hit.AnchorB.Y, 3);
        Assert.Equal(0, hit.BodyRef.Key);
        Assert.False(new Skiing.TrackPhysics(world, "Nowhere", false).A(false));
    }
}

// The skier's body as a race world on the shipped track runs it: sounds, snow spray, gates and the physics engine's steps.
public class SkierBodyTests : GameTest
{
    // a run with a hard turn right then left, which makes the skis skid and throws the skier into the air
    private static Skiing.SkierPhysics TurnRun(Skiing.GameRaceWorld world)
    {
        Appearances.GhostData run = RaceScene.Run("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        run.FirstRaceData().raceData.addEvent(100, 1, 1000);
        run.FirstRaceData().raceData.addEvent(130, 1, -1000);
        run.FirstRaceData().raceData.addEvent(160, 1, 0);
        return RaceScene.Ski(world, run);
    }

    /// <summary>
    /// Runs at most 1500 frames, each a Unity frame followed by a race-world update, and stops
    /// early once done holds. It returns done checked once more, so it is false if the limit ran
    /// out.
    /// </summary>
    private static bool RunUntil(Skiing.GameRaceWorld world, Func<bool> done)
    {
        for (int i = 0; i < 1500 && !done(); i++)
        {
            UnityEngine.FrameLoop.RunFrame();
            world.Update();
        }
        return done();
    }

    [Fact]
    public void TheSkiSoundFollowsTheSpeedTheLandingSoundsAfterAJumpAndTheSkiSoundStopsAtTheFinish()
    {
        Skiing.GameRaceWorld world = RaceScene.Start("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        SoundGroupManager sounds = State.EnsureRoot<SoundGroupManager>();
        ControlNode.GetRoot().AddChild(sounds);
        // With the player group at volume 0.5, the ski sound's volume while racing is speed/30 ×
        // 0.5.
        sounds.ApplyVolume(SoundGroupManager.SoundGroup.PLAYER, 0.5f);
        Skiing.SkierPhysics skier = TurnRun(world);
        ScriptSoundGroup ski = skier.BaseSetup.SoundSki.GetComponent<ScriptSoundGroup>();
        ScriptSoundGroup landing = skier.BaseSetup.SoundLanding.GetComponent<ScriptSoundGroup>();

        Assert.True(RunUntil(world, () => skier.GetStatus() == Skiing.SkierBase.SkierStatus.RACING));
        Assert.True(ski.IsPlaying);
        Assert.Equal((float)skier.Speed() / 30f * 0.5f, ski.AudioSource.volume, 5);
        Assert.False(landing.IsPlaying);
        // The jump out of the turns starts the landing sound and records a jump event in the run's
        // data. At the finish the ski sound stops.
        Assert.True(RunUntil(world, () => landing.IsPlaying));
        Assert.Contains(skier.GetData().Events, e => e is RaceControls.EventJump);
        Assert.True(RunUntil(world, () => skier.GetData().GetDone()));
        Assert.False(ski.IsPlaying);
    }

    [Fact]
    public void SkiddingSkisInAHardTurnSprayTheSnow()
    {
        Skiing.GameRaceWorld world = RaceScene.Start("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        UnityEngine.ParticleEmitter spray = new UnityEngine.GameObject("Spray").AddComponent<UnityEngine.ParticleEmitter>();
        spray.minSize = 0.5f;
        // The test emitter replaces the skier model's snow particles so its sizes can be read. Its
        // minSize of 0.5 bounds the later value, which must stay within 0.5 × 1.25 = 0.625.
        UnityEngine.GameObject.Find("SkierModel").GetComponent<SkierSetup>().SkierSnowParticles = new[] { spray };
        Skiing.SkierPhysics skier = TurnRun(world);

        // There is no spray until the turn event at frame 100. Once the skis skid, maxSize is 1.2
        // times minSize and the particles get a velocity.
        Assert.True(RunUntil(world, () => skier.currentFrame >= 100));
        Assert.Equal(0f, spray.maxSize);
        Assert.True(RunUntil(world, () => spray.maxSize > 0f));
        Assert.InRange(spray.minSize, 0.001f, 0.5f * 1.25f);
        Assert.Equal(spray.minSize * 1.2f, spray.maxSize, 5);
        Assert.NotEqual(UnityEngine.Vector3.zero, spray.worldVelocity);
    }

    [Fact]
    public void AtACrashThePhysicsEngineTakesTheRagdollForAFrameAtItsFixedStepThenTheClockRunsAsBefore()
    {
        // An 8 × 1 area texture is white only in columns 2 to 4. The turn at frame 100 then leads
        // to a crash within 1000 frames.
        UnityEngine.Texture2D trackArea = new UnityEngine.Texture2D(8, 1);
        for (int x = 0; x < 8; x++) trackArea.SetPixel(x, 0, x >= 2 && x <= 4 ? UnityEngine.Color.white : UnityEngine.Color.clear);
        Skiing.GameRaceWorld world = RaceScene.Start("Alpine", Magic.Game.Common.User.GameMode.DEFAULT, trackArea);
        Appearances.GhostData run = RaceScene.Run("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        run.FirstRaceData().raceData.addEvent(100, 1, 1000);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, run);
        // The fixed step starts at 10.
        Assert.Equal(10f, UnityEngine.Time.fixedDeltaTime);

        Func<bool> frame = () =>
        {
            UnityEngine.FrameLoop.RunFrame();
            // the race mode's FixedUpdate, then its update
            world.ResetPhysicsTimer();
            world.Update();
            return skier.GetStatus() == Skiing.SkierBase.SkierStatus.CRASHING;
        };
        // Frames run until the skier is crashing. At that frame the fixed step is 0.02 and the
        // time scale is 99. One frame later the scale is back to 1, and after another the pending
        // flag clears and the fixed step is 10 again.
        for (int i = 0; i < 1000 && !frame(); i++) { }
        Assert.True(skier.PhysicsPending);
        Assert.Equal(0.02f, UnityEngine.Time.fixedDeltaTime);
        Assert.Equal(99f, UnityEngine.Time.timeScale);
        frame();
        Assert.Equal(1f, UnityEngine.Time.timeScale);
        frame();
        Assert.False(skier.PhysicsPending);
        Assert.Equal(10f, UnityEngine.Time.fixedDeltaTime);
    }

    [Fact]
    public void AGatePassedOutsideItsPolesIsSkiedAgainFromBeforeIt()
    {
        Skiing.GameRaceWorld world = RaceScene.Start("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        Appearances.GhostData run = RaceScene.Run("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        run.FirstRaceData().raceData.addEvent(110, 1, 200);
        run.FirstRaceData().raceData.addEvent(125, 1, 0);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, run);

        // the second gate stands 4 m either side of the line at z 111.4
        Assert.True(RunUntil(world, () => skier.GetCurrentPosition().Z > 111.4));
        // At x above 4.55 the skier passes outside the pole at 4, and only one flag is counted.
        // The skier is then put back before the line at x 0, and the rerun finishes with three
        // flags and no crash.
        Assert.True(skier.GetCurrentPosition().X > 4.55);
        Assert.Equal(1, skier.GetData().GetPassedFlagCount());
        Assert.True(RunUntil(world, () => skier.GetCurrentPosition().Z < 111.4));
        Assert.Equal(0, skier.GetCurrentPosition().X, 3);
        Assert.True(RunUntil(world, () => skier.GetData().GetDone()));
        Assert.Equal(3, skier.GetData().GetPassedFlagCount());
        Assert.Equal(0, run.FirstRaceData().crashCounter);
    }

    [Fact]
    public void TheShippedGatesStandAsPolesInThePhysicsWorldAndFlagsForOtherLanesAreRefused()
    {
        RaceScene.Build("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        ColliderWorld physics = new ColliderWorld(30.0);
        physics.IsReady();
        Skiing.TrackCurveLoader track = new Skiing.TrackCurveLoader("Alpine");
        Assert.True(track.Load());
        // For the single lane, lane 0's gates sit at offsets 50, 120 and 190 along the curve.
        Skiing.PhysicFlagSet flags = new Skiing.PhysicFlagSet(physics, "Alpine", track.TrackCurves, true);
        Assert.True(flags.LoadAndInitialize());

        RaceControls.TrackSegment gate = flags.Lanes[0].qg[1];
        Assert.Equal(new[] { 50.0, 120.0, 190.0 }, flags.Lanes[0].qg.ConvertAll(g => g.Offset));
        JointState hit;
        Vector3D pole = gate.GetEnd();
        // A ray from x -1 to x +1 across the second gate's end hits a body with key 1, at 0.05
        // short of the pole's x.
        Assert.True(physics.Raycast(out hit, pole + new Vector3D(-1, 0, 0), pole + new Vector3D(1, 0, 0)));
        Assert.Equal(1, hit.BodyRef.Key);
        Assert.Equal(pole.X - 0.05, hit.AnchorA.X, 6);

        List<App.Serialization.SplineCurve> twoLanes = new List<App.Serialization.SplineCurve>(track.TrackCurves);
        twoLanes.Add(track.TrackCurves[0]);
        // With two curves and false as the last argument, loading is refused and returns false.
        Assert.False(new Skiing.PhysicFlagSet(physics, "Alpine", twoLanes, false).LoadAndInitialize());
    }
}

// The ragdoll's rig: bones over a skeleton's transforms, rigid bodies at its joints linked by joint constraints. Nothing in
// the game builds one yet, so it is driven through its public calls.
public class RagdollTests : GameTest
{
    /// <summary>
    /// Makes a named child transform at (x, y, 0) in the parent's local space.
    /// </summary>
    private static UnityEngine.Transform Bone(UnityEngine.Transform parent, string name, float x, float y)
    {
        UnityEngine.Transform bone = new UnityEngine.GameObject(name).transform;
        bone.parent = parent;
        bone.localPosition = new UnityEngine.Vector3(x, y, 0f);
        return bone;
    }

    // hips at 1 m with the spine, the head on the spine and a leg
    private static UnityEngine.Transform Skeleton(string name)
    {
        UnityEngine.Transform hips = Bone(new UnityEngine.GameObject(name).transform, "Hips", 0f, 1f);
        Bone(Bone(hips, "Spine", 0f, 0.5f), "Head", 0f, 0.4f);
        Bone(hips, "Leg", 0.2f, -0.5f);
        return hips;
    }

    /// <summary>
    /// Builds the same skeleton twice, once as the pose source and once as the ragdoll, and adds
    /// one constraint per joint; only Spine also names Head. The constraints are then linked and
    /// initialized, in that order.
    /// </summary>
    private static Skiing.RigSolver Rig(out Skiing.BoneNode pose, out Skiing.BoneNode ragdoll)
    {
        ColliderWorld physics = new ColliderWorld(30.0);
        physics.IsReady();
        pose = Skiing.BoneNode.Build(Skeleton("Model"), null);
        ragdoll = Skiing.BoneNode.Build(Skeleton("Ragdoll"), null);
        Skiing.RigSolver rig = new Skiing.RigSolver(physics, pose, ragdoll, false);
        foreach (string joint in new[] { "Hips", "Spine", "Leg" })
        {
            rig.AddConstraint(joint, joint == "Spine" ? "Head" : null, Vector3D.Zero, 5.0, Skiing.Matrix3.Diagonal(1, 1, 1), Skiing.Matrix3.Identity(), false, 0, 0, false, new Vector3D(0.05, 0.05, 0.05), new Vector3D(100, 100, 100), true);
        }
        rig.LinkConstraints();
        rig.Initialize();
        return rig;
    }

    [Fact]
    public void TheRigsJointsCarryTheBodiesAlongAndPullASeparatedOneBackAndTheRagdollTakesTheirPose()
    {
        Skiing.BoneNode pose, ragdoll;
        Skiing.RigSolver rig = Rig(out pose, out ragdoll);
        Assert.Equal(3, rig.ConstraintCount());
        // The head's world height is 1 + 0.5 + 0.4 = 1.9. The spine's body, which reaches to the
        // head, sits at 1.7, midway between the spine at 1.5 and the head at 1.9.
        Assert.Equal(1.9, Skiing.RigSolver.FindNode(pose, "Head").WorldPosition.Y, 6);
        Skiing.SimulationNode hips = rig.GetConstraint(0), spine = rig.GetConstraint(1);
        Assert.Same(hips, spine.Parent);
        Assert.Equal(1.7, spine.Body.Position.Y, 6);

        // The root is placed at z 2 and the hips' body is shifted 1 along X, so after DisableRoot
        // the spine's body is at (1, 1.7, 2).
        rig.ApplyRootPose(new Vector3D(0, 0, 2), Skiing.Matrix3.Identity());
        hips.Body.Position += new Vector3D(1, 0, 0);
        rig.DisableRoot();
        Assert.Equal(0, (spine.Body.Position - new Vector3D(1, 1.7, 2)).Magnitude(), 6);

        // Lifting the spine's body 0.5 out of place makes StepLinks give it downward momentum,
        // back toward its joint.
        spine.Body.Position += new Vector3D(0, 0.5, 0);
        rig.StepLinks();
        Assert.True(spine.Body.Momentum.Y < 0);

        // After ResetPose and Evaluate, the ragdoll root's local position is (1, 1, 2): the hips'
        // height plus the shift along X and the root's z.
        rig.ResetPose();
        rig.Evaluate(1.0);
        Assert.Equal(new UnityEngine.Vector3(1, 1, 2), ragdoll.Transform.localPosition);
    }

    [Fact]
    public void APoseSnapshotPutsTheBonesBackWhereTheyWere()
    {
        Skiing.BoneNode pose, ragdoll;
        Skiing.RigSolver rig = Rig(out pose, out ragdoll);
        // Capture records the pose. After the head's transform is moved and turned, Restore puts
        // back its local position (0, 0.4, 0) and identity rotation.
        Skiing.RigSolver.PoseSnapshotter snapshot = new Skiing.RigSolver.PoseSnapshotter();
        snapshot.Capture(rig);
        UnityEngine.Transform head = Skiing.RigSolver.FindNode(pose, "Head").Transform;
        head.localPosition = new UnityEngine.Vector3(0.3f, 0.1f, 0f);
        head.localRotation = UnityEngine.Quaternion.Euler(0f, 90f, 0f);

        snapshot.Restore(rig);
        Assert.Equal(new UnityEngine.Vector3(0f, 0.4f, 0f), head.localPosition);
        Assert.Equal(UnityEngine.Quaternion.identity, head.localRotation);
    }
}
