/*
 * Simulates a board's rigid body moving over terrain, one fixed step at a time. StepPhysics sets
 * the order: it resets forces to gravity, updates the stance and the friction values picked from
 * it, adds steering, side-grip and drag forces, and integrates a tentative step. It then raycasts
 * down for ground and, when ground is reported, rewinds the pose and integrates again with
 * spring-damper impulses at the board's corner contacts. The ground point and normal from the
 * probe feed the next step's forces, and a seeded generator adds turn jitter so that equal seeds
 * repeat a run. PhysicsSnapshot copies this state out and writes it back.
 */
using System;
using System.Collections.Generic;
using Core;
using Geometry;
using Magic.Game.Common.User;
using Physics;
using Scheduling;
using Skiing;

namespace RaceControls
{
    public class BoardPhysics
    {
        /// <summary>
        /// Set at the end of each StepPhysics from GetHeightAboveGround, not from a speed value.
        /// </summary>
        public double previousSpeed;

        /// <summary>
        /// Vertical-speed value as it stood at the end of the last StepPhysics.
        /// </summary>
        public double previousVerticalSpeed;

        /// <summary>
        /// Per-unit-mass force that ApplySkiForces rebuilds each step; ApplyImpulse scales it by
        /// the body mass.
        /// </summary>
        public Vector3D accumulatedForce;

        /// <summary>
        /// Scales both air-friction values through (globalFriction - 1) * 2 + 1, so 1 leaves them
        /// unchanged and 1.5 doubles them.
        /// </summary>
        public double globalFriction;

        /// <summary>
        /// Copy of stance after UpdateBalance, in [0, 1].
        /// </summary>
        public double balance;

        public double edgeLimit = -1.0;

        /// <summary>
        /// Result of the last ground probe; false makes StepPhysics zero the velocity and stop
        /// early.
        /// </summary>
        public bool hasCollision;

        /// <summary>
        /// While positive, ApplySkiForces advances contactTimer; zero or below resets it.
        /// </summary>
        public double groundContactTime;

        /// <summary>
        /// Source of the turn factor when overrideFriction is zero; it is clamped to [-1, 1] before
        /// use.
        /// </summary>
        public double slipFriction;

        /// <summary>
        /// A nonzero value replaces slipFriction as the turn factor and turns off the spin
        /// correction.
        /// </summary>
        public double overrideFriction;

        /// <summary>
        /// Maps to a balance target of (1 - tiltInput) / 2: -1 gives 1, 0 gives 0.5 and 1 gives 0.
        /// </summary>
        public double tiltInput;

        /// <summary>
        /// True only on grounded steps where contactTimer lies between 0.7 and 1.0, which is when
        /// the extra downward push applies.
        /// </summary>
        public bool edgeHold;

        /// <summary>
        /// Magnitude of the side-grip force chosen in the last grounded step; zero while airborne.
        /// </summary>
        public double lateralForce;

        /// <summary>
        /// A frozen board gets no gravity, no ski forces and no ground probe, but it still
        /// integrates and updates its orientation.
        /// </summary>
        public bool isFrozen;

        public bool extraTraceBit;

        /// <summary>
        /// Enables diagnostic traces, but only during the manager's first two steps.
        /// </summary>
        public bool traceBit = false;

        /// <summary>
        /// Turn rate in degrees per second before random jitter, taken from the profile for the
        /// current stance state.
        /// </summary>
        private double agility;

        /// <summary>
        /// Quadratic drag coefficient while grounded; UpdateFriction recomputes it each step.
        /// </summary>
        private double airFriction;

        /// <summary>
        /// Four board corners in body space, 0.4 to each side, 0.1 down and 1.2 fore and aft, each
        /// tested for ground contact.
        /// </summary>
        private List<Vector3D> contactOffsets = new List<Vector3D>();

        /// <summary>
        /// Seconds left of the downward push that a hard landing starts.
        /// </summary>
        private double pushTimer;

        /// <summary>
        /// Board forward with Y zeroed and no renormalizing; GetBeamLoad projects velocity onto it.
        /// </summary>
        private Vector3D flatForward;

        private double terrainParameter;

        /// <summary>
        /// Damping on velocity along projectedForward, taken from the surface profile.
        /// </summary>
        private double sideDrag;

        /// <summary>
        /// Set by the last full ground probe when any corner was below the ground; UpdateAirborne
        /// uses it to detect a landing.
        /// </summary>
        private bool hasContacts;

        /// <summary>
        /// Board forward with its ground-normal component removed, not normalized.
        /// </summary>
        private Vector3D projectedForward;

        private double defaultAirFriction = 0.00025;

        private double defaultJumpAirFriction = 0.0015;

        /// <summary>
        /// Raw result of the last ground raycast; AnchorA is used as the hit point and AnchorB as
        /// the normal.
        /// </summary>
        private JointState groundHit;

        private Vector3D groundNormal = new Vector3D(0.0, 1.0, 0.0);

        /// <summary>
        /// Frame whose Y axis is the ground normal and whose X and Z axes are the board's right and
        /// forward flattened onto the ground; it maps corner offsets onto the ground.
        /// </summary>
        private Skiing.Matrix3 groundFrame;

        /// <summary>
        /// Seconds of continuous ground contact as signalled through groundContactTime; it drives
        /// stance shifts and the edge-hold push.
        /// </summary>
        private double contactTimer;

        private double jumpAirFriction;

        /// <summary>
        /// Set when a landing ends a flight longer than 30 units; ApplySkiForces consumes it.
        /// </summary>
        private bool landedHard;

        /// <summary>
        /// Height above groundPoint at which a grounded board counts as taking off.
        /// </summary>
        private double airborneThreshold;

        /// <summary>
        /// Ground Y minus body Y from the last full probe; positive when the body is below the
        /// ground point.
        /// </summary>
        private double penetration;

        private Vector3D groundPoint = Vector3D.Zero;

        /// <summary>
        /// Body position at takeoff, used to measure flight distance.
        /// </summary>
        private Vector3D airborneStart = Vector3D.Zero;

        /// <summary>
        /// Caps the side stopping force at 9.81 times this value.
        /// </summary>
        private double maxNoSlip;

        /// <summary>
        /// Count of consecutive probes that found nothing; a full ground hit or BeamTo resets it.
        /// </summary>
        private int missedGroundCount;

        private PhysicsManager physicsManager;

        /// <summary>
        /// Always 0, 1 or 2; it indexes the surface profile arrays and keeps its value while stance
        /// sits in a hysteresis band.
        /// </summary>
        private int stanceState;

        private Vector3D currentPosition;

        private Vector3D gravity = new Vector3D(0.0, -5.41, 0.0);

        private Vector3D previousPosition;

        /// <summary>
        /// Source of turn jitter; snapshot restores copy its state so a replay draws the same
        /// values.
        /// </summary>
        private SeededRandom random;

        /// <summary>
        /// Display orientation built by UpdateOrientation; it is blended toward the ground and does
        /// not feed back into the body.
        /// </summary>
        private DoubleQuaternion orientation;

        private List<JointState> contacts = new List<JointState>();

        /// <summary>
        /// Pose that SaveState stores before the tentative integration and RestoreState puts back
        /// once ground is found.
        /// </summary>
        private Skiing.Matrix3 backupOrientationConjugate;

        private Vector3D backupPosition;

        private Skiing.Matrix3 backupOrientation;

        private Skiing.Matrix3 backupInertiaTensor;

        /// <summary>
        /// Grip factor on lateral velocity for the current stance state.
        /// </summary>
        private double sideFriction;

        private SkiSettings settings;

        private Vector3D auxVector;

        private RigidBody body;

        protected double dragCoefficient;

        /// <summary>
        /// Displacement per second over the last step, or whatever SetBoardPosition last stored.
        /// </summary>
        private Vector3D velocity = Vector3D.Zero;

        private Weather weather;

        private double currentSpeed;

        private bool airborne;

        private bool wasAirborne;

        private double lateralSpeed;

        private double forwardSpeed;

        private double heightAboveGround;

        private double verticalSpeed;

        private double angularSpeed;

        /// <summary>
        /// Balance in [0, 1], with 0.5 as centered; UpdateBalance moves it and UpdateFriction
        /// quantizes it.
        /// </summary>
        private double stance = 0.5;

        private SkiProfileSet profiles = new SkiProfileSet();

        /// <summary>
        /// Starts with the default friction values, a takeoff height of 0.5 and a generator seeded
        /// from seed; the rigid body gets a diagonal inertia matrix of 80.
        /// </summary>
        public BoardPhysics(PhysicsManager physicsManager, Weather weather, int seed)
        {
            this.physicsManager = physicsManager;
            this.weather = weather;
            this.airFriction = this.defaultAirFriction;
            this.jumpAirFriction = this.defaultJumpAirFriction;
            this.airborneThreshold = 0.5;
            this.random = new SeededRandom(seed);
            Skiing.Matrix3 inertia = Skiing.Matrix3.Diagonal(80.0, 80.0, 80.0);
            this.body = new RigidBody(inertia, 40.0, Vector3D.Zero, Skiing.Matrix3.Zero());
            this.contactOffsets.Add(new Vector3D(0.4, -0.1, 1.2));
            this.contactOffsets.Add(new Vector3D(-0.4, -0.1, 1.2));
            this.contactOffsets.Add(new Vector3D(-0.4, -0.1, -1.2));
            this.contactOffsets.Add(new Vector3D(0.4, -0.1, -1.2));
        }

        public Vector3D GetBoardForward()
        {
            // Column 2 of the body orientation is the board's forward axis, column 0 its right
            // axis and column 1 its up axis.
            return this.body.Orientation.GetColumn(2);
        }

        public Vector3D GetBoardRight()
        {
            return this.body.Orientation.GetColumn(0);
        }

        public double GetCurrentSpeed()
        {
            return this.currentSpeed;
        }

        protected void SetCurrentSpeed(double value)
        {
            this.currentSpeed = value;
        }

        public Vector3D GetProjectedForward()
        {
            return this.projectedForward;
        }

        public JointState GetGroundHit()
        {
            return this.groundHit;
        }

        public Vector3D GetGroundUp()
        {
            return this.groundNormal;
        }

        public Vector3D GetGroundPoint()
        {
            return this.groundPoint;
        }

        public bool IsAirborne()
        {
            return this.airborne;
        }

        protected void SetAirborne(bool value)
        {
            this.airborne = value;
        }

        public bool WasAirborne()
        {
            return this.wasAirborne;
        }

        protected void SetWasAirborne(bool value)
        {
            this.wasAirborne = value;
        }

        public double GetLateralSpeed()
        {
            return this.lateralSpeed;
        }

        protected void SetLateralSpeed(double value)
        {
            this.lateralSpeed = value;
        }

        public double GetForwardSpeed()
        {
            return this.forwardSpeed;
        }

        protected void SetForwardSpeed(double value)
        {
            this.forwardSpeed = value;
        }

        public double GetHeightAboveGround()
        {
            return this.heightAboveGround;
        }

        private void SetHeightAboveGround(double value)
        {
            this.heightAboveGround = value;
        }

        public double GetVerticalSpeed()
        {
            return this.verticalSpeed;
        }

        private void SetVerticalSpeed(double value)
        {
            this.verticalSpeed = value;
        }

        public double GetAngularSpeed()
        {
            return this.angularSpeed;
        }

        protected void SetAngularSpeed(double value)
        {
            this.angularSpeed = value;
        }

        public Vector3D GetCurrentPosition()
        {
            return this.currentPosition;
        }

        public Vector3D GetPreviousPosition()
        {
            return this.previousPosition;
        }

        public DoubleQuaternion GetBoardOrientation()
        {
            return this.orientation;
        }

        public RigidBody GetBoardBody()
        {
            return this.body;
        }

        public double GetNormalLoad()
        {
            // Velocity component along the board's forward axis.
            return this.body.GetLinearVelocity().Dot(this.GetBoardForward());
        }

        public void SetRideForce(double value)
        {
            // Replaces the body velocity with value along the board's forward axis, dropping any
            // sideways or vertical motion.
            this.body.SetVelocity(this.GetBoardForward() * value);
        }

        public double GetBeamLoad()
        {
            return this.body.GetLinearVelocity().Dot(this.flatForward);
        }

        public Vector3D GetLastVelocityDelta()
        {
            return this.velocity;
        }

        public void SetBoardPosition(Vector3D value)
        {
            // Sets the body velocity, not its position, and records the same vector as the last
            // velocity.
            this.body.SetVelocity(value);
            this.velocity = value;
        }

        public void ApplyImpulse(Vector3D force)
        {
            // The force is mass times the argument, so callers pass acceleration-like values.
            this.body.ApplyForce(this.body.Mass * force);
        }

        public void BeamTo(Vector3D position, DoubleQuaternion rotation, bool raised = false)
        {
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "BoardPhysics.Beamto = " + position.ToString(), null);
            JointState hitInfo;
            // Casts straight down from Y 5000 to Y -5000 over the requested X and Z, so the given
            // height is ignored.
            Vector3D rayStart = position;
            rayStart.Y = 5000.0;
            Vector3D rayEnd = position;
            rayEnd.Y = -rayStart.Y;
            bool hit = this.physicsManager.Raycast(out hitInfo, rayStart, rayEnd, true);
            hitInfo.AnchorB.Normalize();
            if (hit)
            {
                // The body is placed 0.1 above the hit point.
                this.body.Position = hitInfo.AnchorA;
                if (raised)
                {
                    this.body.Position.Y += 0.1;
                }
                else
                {
                    this.body.Position.Y += 0.1;
                }
                Globals.TraceCategoryMessage(LogCat.PHYSICS, "BoardPhysics.BeamTo position = " + this.body.Position.ToString(), null);
                this.body.Orientation = new Skiing.Matrix3(rotation);
                // Refreshes currentPosition and the display orientation so that previousPosition
                // can match the new spot.
                this.UpdateOrientation();
                this.previousPosition = this.currentPosition;
                this.groundPoint = hitInfo.AnchorA;
                this.groundNormal = hitInfo.AnchorB;
                // The reported speed and the miss count are reset to match the new ground.
                this.SetCurrentSpeed(0.0);
                this.flatForward = this.body.Orientation.GetColumn(2);
                this.flatForward.Y = 0.0;
                this.missedGroundCount = 0;
            }
            else
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, "BoardPhysics.BeamTo: no ground hit at coords " + position, null);
            }
            // Airborne is cleared whether or not ground was hit.
            this.SetAirborne(false);
        }

        public void SetRandomSeed(int seed)
        {
            // Replaces the generator, which restarts its sequence.
            this.random = new SeededRandom(seed);
        }

        public void SetTerrain(SkiSettings settings, double terrainParameter)
        {
            this.settings = new SkiSettings(settings);
            this.terrainParameter = terrainParameter;
            // Profiles are rebuilt from the stored settings and terrain parameter; UpdateFriction
            // reads them each step.
            this.profiles.ApplySettings(this.settings, this.terrainParameter);
        }

        public void StepPhysics()
        {
            // Remembers where the step starts; the velocity at the end is measured from here.
            this.previousPosition = this.currentPosition;
            // Backs up the pose before the tentative integration so it can be rewound after the
            // ground probe.
            this.SaveState();
            this.ClearForces();
            // Friction uses the stance left by the previous step, because UpdateBalance runs after
            // it.
            this.UpdateFriction();
            this.UpdateBalance();
            // A frozen board gets no ski forces, and its vertical speed and height values are
            // zeroed.
            if (this.isFrozen)
            {
                this.SetVerticalSpeed(0.0);
                this.SetHeightAboveGround(0.0);
            }
            else
            {
                this.ApplySkiForces();
            }
            // Tentative integration, which gives the position that the ground probe starts from.
            this.body.IntegrateForces(this.physicsManager.StepDuration);
            this.body.IntegrateMotion(this.physicsManager.StepDuration);
            if (this.traceBit && this.physicsManager.stepCount < 2)
            {
                Globals.trace(LogCat.PHYSICS, "StepPhysic, updateimpulse, step = " + this.physicsManager.stepCount + "pos = " + this.body.Position);
            }
            if (this.extraTraceBit)
            {
                Globals.trace(LogCat.PHYSICS, string.Format("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(this.previousPosition.X), BitConverter.DoubleToInt64Bits(this.previousPosition.Y), BitConverter.DoubleToInt64Bits(this.previousPosition.Z)));
                Globals.trace(LogCat.PHYSICS, string.Format("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(this.body.Position.X), BitConverter.DoubleToInt64Bits(this.body.Position.Y), BitConverter.DoubleToInt64Bits(this.body.Position.Z)));
            }
            if (!this.isFrozen)
            {
                // With no ground under the body, the velocity is zeroed and the step ends before
                // the airborne, orientation and velocity bookkeeping, so currentPosition keeps its
                // old value.
                this.hasCollision = this.ProbeGround();
                if (!this.hasCollision)
                {
                    this.SetBoardPosition(Vector3D.Zero);
                    this.SetRideForce(0.0);
                    return;
                }
                // Rewinds to the saved pose, adds the contact impulses and integrates again from
                // there.
                this.RestoreState();
                this.ResolveContacts();
                this.body.IntegrateForces(this.physicsManager.StepDuration);
                this.body.IntegrateMotion(this.physicsManager.StepDuration);
                // Limits sinking to 0.1: a penetration of 0.25 raises the body by 0.15.
                if (this.penetration > 0.1)
                {
                    this.body.Position.Y += this.penetration - 0.1;
                }
            }
            if (this.traceBit && this.physicsManager.stepCount < 2)
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, "StepPhysic, aftercollision, step = " + this.physicsManager.stepCount + "pos = " + this.body.Position, null);
            }
            // The airborne update must follow the final integration, because it compares the new
            // position with the ground point.
            this.UpdateAirborne();
            this.UpdateOrientation();
            if (this.traceBit && this.physicsManager.stepCount < 2)
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, "StepPhysic, updatetransform, step = " + this.physicsManager.stepCount + "pos = " + this.body.Position, null);
            }
            // Flat forward for GetBeamLoad, taken from the final pose.
            this.flatForward = this.body.Orientation.GetColumn(2);
            this.flatForward.Y = 0.0;
            // Displacement over the step divided by its duration; UpdateOrientation reads this
            // value during the next step.
            this.velocity = (this.currentPosition - this.previousPosition) * (1.0 / (this.physicsManager.StepDuration * 1.0));
            this.previousVerticalSpeed = this.GetVerticalSpeed();
            // previousSpeed receives the height-above-ground value, not currentSpeed.
            this.previousSpeed = this.GetHeightAboveGround();
        }

        private bool ProbeGround()
        {
            Vector3D probe = new Vector3D(0.0, 100.0, 0.0);
            // Vertical ray from 100 above the body to 100 below it; the hit is stored in groundHit
            // even when nothing else uses it.
            bool found = this.physicsManager.Raycast(out this.groundHit, this.body.Position + probe, this.body.Position - probe, 4294967280u, true);
            bool result;
            // A miss only counts up missedGroundCount; the stored ground point and normal stay as
            // they were.
            if (!found)
            {
                this.missedGroundCount++;
                result = false;
            }
            else if (this.groundHit.BodyRef.Key != 0)
            {
                // A hit on a body with a nonzero key counts as ground but leaves the ground point,
                // normal, penetration and contact list from the previous full probe.
                result = true;
            }
            else
            {
                if (found)
                {
                    this.missedGroundCount = 0;
                    this.groundPoint = this.groundHit.AnchorA;
                    this.groundNormal = this.groundHit.AnchorB;
                    // The reported speed comes from the hit's Stiffness: 0.5 gives 0, 1 gives 100
                    // and 0 gives -100.
                    this.SetCurrentSpeed(this.groundHit.Stiffness * 200.0 - 100.0);
                }
                this.hasContacts = false;
                // Measured from the tentative pose, before RestoreState rewinds it.
                this.penetration = (this.groundPoint - this.body.Position).Y;
                this.contacts.Clear();
                Vector3D right = this.body.Orientation.GetColumn(0);
                Vector3D forward = this.body.Orientation.GetColumn(2);
                Vector3D normal = this.groundNormal;
                // The board's right and forward axes lose their normal components, so the frame
                // lies in the ground plane but keeps the board's heading.
                Vector3D frameRight = right - Vector3D.Dot(right, normal) * normal;
                frameRight.Normalize();
                Vector3D frameForward = forward - Vector3D.Dot(forward, normal) * normal;
                this.groundFrame = new Skiing.Matrix3(frameRight, normal, frameForward, true);
                // Each corner that sits below its projected ground position becomes a contact.
                foreach (Vector3D offset in this.contactOffsets)
                {
                    this.AddContactPoint(offset);
                }
                result = true;
            }
            return result;
        }

        private void AddContactPoint(Vector3D offset)
        {
            JointState contact = default(JointState);
            // Where this corner would sit if the board lay flat on the ground at groundPoint.
            Vector3D groundPosition = this.groundFrame * offset;
            groundPosition += this.groundPoint;
            // Where the corner actually is, using the tentative pose.
            Vector3D boardPosition = this.body.Orientation * offset + this.body.Position;
            // JointState fields are reused here: AnchorA holds the corner position, AnchorB the
            // ground normal and Stiffness the depth.
            contact.AnchorA = boardPosition;
            contact.AnchorB = this.groundNormal;
            // A contact is made only when the corner is lower: ground Y 10.0 and corner Y 9.95
            // give a depth of 0.05.
            if (boardPosition.Y < groundPosition.Y)
            {
                contact.Stiffness = groundPosition.Y - boardPosition.Y;
                this.contacts.Add(contact);
                this.hasContacts = true;
            }
        }

        private void ResolveContacts()
        {
            // Applies one impulse for each stored contact, in list order.
            using (List<JointState>.Enumerator enumerator = this.contacts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    JointState contact = enumerator.Current;
                    this.ApplyContact(contact.AnchorA, contact.AnchorB, contact.Stiffness);
                }
            }
        }

        private void ApplyContact(Vector3D point, Vector3D normal, double depth)
        {
            // Impulses act along the board's own up axis.
            Vector3D up = this.body.Orientation.GetColumn(1);
            // The mass the body presents to a push at this point along up; an inverse mass of zero
            // yields infinity.
            double effectiveMass = this.ComputeEffectiveMass(point, up);
            Vector3D arm = point - this.body.Position;
            Vector3D pointVelocity = this.body.GetPointVelocity(arm);
            double normalSpeed = Vector3D.Dot(pointVelocity, up);
            // Positive when the point moves into the ground.
            double approachSpeed = normalSpeed * -1.0;
            // The first 0.02 of depth gets no spring push: a depth of 0.06 becomes 0.04, which
            // gives 2.0 along up.
            depth = MathUtil.Max(0.0, depth - 0.02);
            // Damping cancels 7.5 percent of the approach speed and acts only while approaching,
            // so it never pulls the board down.
            Vector3D impulse = (approachSpeed > 0.0) ? (effectiveMass * approachSpeed * up * 0.075) : Vector3D.Zero;
            impulse += up * depth * 50.0;
            this.body.ApplyImpulseAt(arm, impulse);
        }

        private void ClearForces()
        {
            // Torque and force restart each step from zero plus gravity, and the step's other
            // forces are added on top.
            this.body.Torque = Vector3D.Zero;
            if (!this.isFrozen)
            {
                this.body.SetForce(this.gravity * this.body.Mass);
            }
            else
            {
                this.body.SetForce(Vector3D.Zero);
            }
        }

        private double ComputeEffectiveMass(Vector3D point, Vector3D direction)
        {
            Vector3D arm = point - this.body.Position;
            double inverseMass = this.body.EffectiveInverseMass(arm, direction);
            return 1.0 / inverseMass;
        }

        private void RestoreState()
        {
            // Only these four values are rewound; any other body state keeps what the tentative
            // integration left.
            this.body.OrientationConjugate = this.backupOrientationConjugate;
            this.body.Position = this.backupPosition;
            this.body.Orientation = this.backupOrientation;
            this.body.InertiaTensor = this.backupInertiaTensor;
        }

        private void SaveState()
        {
            this.backupPosition = this.body.Position;
            this.backupOrientation = this.body.Orientation;
            this.backupOrientationConjugate = this.body.OrientationConjugate;
            this.backupInertiaTensor = this.body.InertiaTensor;
        }

        private void UpdateFriction()
        {
            // Clamps first so that the profile index below stays in 0 to 2.
            if (this.stance > 1.0)
            {
                this.stance = 1.0;
            }
            if (this.stance < 0.0)
            {
                this.stance = 0.0;
            }
            double doubleState = this.stance * 2.0;
            double tolerance = 0.4;
            // doubleState lies in [0, 2]; the floor gives 0 or 1, with 2 folded to 1, so stance
            // 1.0 reaches state 2 through the upper band.
            double baseState = MathUtil.Floor(doubleState);
            if (baseState == 2.0)
            {
                baseState = 1.0;
            }
            // Hysteresis: a value within 0.4 of a whole step snaps to it, and the middle band
            // keeps the previous state. Stance 0.1 gives 0, 0.35 gives 1, and 0.25 keeps whatever
            // it was.
            if (doubleState - baseState < tolerance)
            {
                this.stanceState = (int)baseState;
            }
            else if (doubleState - baseState > 1.0 - tolerance)
            {
                this.stanceState = (int)baseState + 1;
            }
            // The profile depends on the current weather, and its arrays are indexed by
            // stanceState.
            SurfaceProfile profile = this.profiles.ForWeather(this.weather);
            this.sideFriction = profile.Damping[this.stanceState];
            this.agility = profile.Thresholds[this.stanceState];
            this.maxNoSlip = profile.Stiffness[this.stanceState];
            this.sideDrag = profile.Drag;
            if (this.traceBit && this.physicsManager.stepCount < 2)
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
                {
                    "sidewardfrict ",
                    this.sideFriction,
                    ", agility = ",
                    this.agility,
                    ", maxnoslip = ",
                    this.maxNoSlip,
                    ", state = ",
                    this.stanceState,
                    ", doublestate = ",
                    doubleState
                }), null);
            }
            // Extra air friction per state: state 0 gives 0, state 1 gives 0.52 / 0.52 = 1, and
            // state 2 gives 1.37 / 0.52, about 2.63.
            double additionalFriction = (double)this.stanceState * 0.85 - 0.33;
            if (additionalFriction < 0.0)
            {
                additionalFriction = 0.0;
            }
            additionalFriction /= 0.52;
            this.airFriction = this.defaultAirFriction;
            // Both drags grow by 1.9 per unit of extra friction, so state 1 makes them 2.9 times
            // the defaults.
            this.airFriction *= 1.0 + additionalFriction * 1.9;
            this.jumpAirFriction = this.defaultJumpAirFriction * (1.0 + additionalFriction * 1.9);
            double globalFactor = (this.globalFriction - 1.0) * 2.0 + 1.0;
            this.airFriction *= globalFactor;
            this.jumpAirFriction *= globalFactor;
            if (this.traceBit && this.physicsManager.stepCount < 2)
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
                {
                    "airfrict = ",
                    this.airFriction,
                    ", jumpairfrict = ",
                    this.jumpAirFriction
                }), null);
                Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
                {
                    "globalairfrict1 = ",
                    this.globalFriction,
                    ", globalairfrict2 = ",
                    globalFactor,
                    ", additionalfrict = ",
                    additionalFriction,
                    ", defaultmobile = ",
                    this.defaultAirFriction,
                    ", defaultjump = ",
                    this.defaultJumpAirFriction
                }), null);
            }
        }

        private void UpdateBalance()
        {
            double dt = this.physicsManager.StepDuration;
            double target = MathUtil.Clamp((this.tiltInput * -1.0 + 1.0) * 0.5, 0.0, 1.0);
            // An input more than 0.1 from center moves stance toward the target at 1.35 per
            // second, and a step can pass the target by up to one increment.
            if (MathUtil.Abs(target - 0.5) > 0.1)
            {
                if (target < this.stance)
                {
                    this.stance -= dt * 1.35;
                }
                else if (target > this.stance)
                {
                    this.stance += dt * 1.35;
                }
            }
            else if (this.stance > 0.5)
            {
                // A near-center input eases stance back toward 0.5 at the same rate and stops
                // exactly at 0.5.
                this.stance -= dt * 1.35;
                if (this.stance < 0.5)
                {
                    this.stance = 0.5;
                }
            }
            else
            {
                this.stance += dt * 1.35;
                if (this.stance > 0.5)
                {
                    this.stance = 0.5;
                }
            }
            // contactTimer here is the previous step's value, since ApplySkiForces advances it
            // later. In the first 0.33 s stance is pushed up at 3 per second, then until 1 s it
            // drifts down at 1 per second.
            if (this.contactTimer > 0.0)
            {
                if (this.contactTimer <= 0.33)
                {
                    this.stance += dt * 3.0;
                }
                else if (this.contactTimer < 1.0)
                {
                    this.stance -= dt;
                }
            }
            // Final clamp after all adjustments; balance mirrors the result.
            this.stance = MathUtil.Min(1.0, this.stance);
            this.stance = MathUtil.Max(0.0, this.stance);
            this.balance = this.stance;
        }

        private void UpdateAirborne()
        {
            this.SetWasAirborne(this.IsAirborne());
            // lateralSpeed keeps the forwardSpeed value from before this update.
            this.SetLateralSpeed(this.GetForwardSpeed());
            if (this.IsAirborne())
            {
                if (!this.hasContacts)
                {
                    // In flight, forwardSpeed holds the straight-line distance from the takeoff
                    // point.
                    this.SetForwardSpeed((this.airborneStart - this.body.Position).Magnitude());
                }
                else
                {
                    // Any corner contact ends the flight, and a flight that covered more than 30
                    // units sets landedHard.
                    this.SetAirborne(false);
                    this.SetForwardSpeed((this.airborneStart - this.body.Position).Magnitude());
                    if (this.GetForwardSpeed() > 30.0)
                    {
                        this.landedHard = true;
                    }
                }
            }
            else if (this.body.Position.Y > this.groundPoint.Y + this.airborneThreshold)
            {
                // Takeoff happens when the body rises more than airborneThreshold above the ground
                // point; with ground Y at 10, the body must pass Y 10.5.
                this.SetAirborne(true);
                this.airborneStart = this.body.Position;
                this.SetForwardSpeed(0.0);
            }
        }

        private void ApplySkiForces()
        {
            double dt = this.physicsManager.StepDuration;
            double invDt = 1.0 / dt;
            this.accumulatedForce = Vector3D.Zero;
            this.lateralForce = 0.0;
            Vector3D right = this.body.Orientation.GetColumn(0);
            Vector3D forward = this.body.Orientation.GetColumn(2);
            Vector3D linearVelocity = this.body.GetLinearVelocity();
            Vector3D up = this.GetGroundUp();
            bool grounded = !this.IsAirborne();
            Vector3D dragDirection = linearVelocity;
            double speed = dragDirection.Normalize();
            // Angular velocity from the inertia tensor and the angular momentum, used by the spin
            // correction and the damping below.
            Vector3D angularVelocity = this.body.InertiaTensor * this.body.AngularMomentum;
            if (this.groundContactTime > 0.0)
            {
                // contactTimer counts seconds while the caller reports ground contact time.
                this.contactTimer += dt;
            }
            else
            {
                this.contactTimer = 0.0;
            }
            // A hard landing from UpdateAirborne starts a 0.3 s push toward the ground; the timer
            // is decremented before the check, so the push stops once it reaches zero.
            if (this.landedHard)
            {
                this.landedHard = false;
                this.pushTimer = 0.3;
            }
            if (this.pushTimer > 0.0)
            {
                this.pushTimer -= dt;
            }
            if (this.pushTimer > 0.0)
            {
                this.body.ApplyForce(up * -1.0 * this.body.Mass * 15.0);
            }
            // Forward direction flattened onto the ground plane and not normalized;
            // UpdateOrientation also reads it.
            this.projectedForward = forward - Vector3D.Dot(forward, up) * up;
            if (grounded)
            {
                // Between 0.7 and 1.0 s of contact the board is pressed down with 7 times its
                // mass.
                if (this.contactTimer > 0.7 && this.contactTimer < 1.0)
                {
                    this.body.ApplyForce(up * -1.0 * this.body.Mass * 7.0);
                    this.edgeHold = true;
                }
                else
                {
                    this.edgeHold = false;
                }
                // The board's right axis flattened onto the ground; its Y component reports how
                // far the board tilts across the slope.
                Vector3D sideways = right - Vector3D.Dot(right, up) * up;
                sideways.Normalize();
                this.SetAngularSpeed(-sideways.Y);
                // Lateral velocity in units per second.
                double sideMomentum = Vector3D.Dot(this.body.Momentum, sideways) * this.body.InverseMass;
                // Turn rate in degrees plus up to one degree of random jitter, converted to
                // radians for this step: agility 2, a draw of 0.5 and dt 0.02 give 2.5 degrees,
                // about 0.00087 rad.
                double turnAngle = (this.agility + (double)this.random.NextDouble()) * 3.1415926535 / 180.0 * dt;
                Vector3D turnTorque = this.body.Orientation * this.body.LocalInertia * this.body.OrientationConjugate * up * turnAngle;
                // overrideFriction wins when it is nonzero, and the clamped value scales the
                // steering torque.
                double friction = (this.overrideFriction == 0.0) ? this.slipFriction : this.overrideFriction;
                double turnFactor = MathUtil.Clamp(friction, -1.0, 1.0);
                Vector3D torque = turnTorque * turnFactor;
                this.body.Torque += torque * invDt;
                Vector3D expectedSpin = this.body.LocalInertia * Vector3D.UnitY * turnAngle * turnFactor * invDt;
                Vector3D localSpin = this.body.OrientationConjugate * angularVelocity;
                // Without an override, the turn factor is derived again from the current spin and
                // clamped to [-2, 2], and its difference from turnFactor is added as extra torque.
                if (turnFactor != 0.0 && this.overrideFriction == 0.0)
                {
                    Vector3D halfSpin = this.body.WorldInertia * expectedSpin / 2.0;
                    double correctedFactor = (((halfSpin - localSpin) * invDt + localSpin * 2.0) / (invDt * turnAngle)).Y;
                    correctedFactor = MathUtil.Min(2.0, correctedFactor);
                    correctedFactor = MathUtil.Max(-2.0, correctedFactor);
                    double factorDelta = correctedFactor - turnFactor;
                    if (factorDelta != 0.0)
                    {
                        Vector3D correction = turnTorque * factorDelta;
                        this.body.Torque += correction * invDt;
                    }
                }
                double grip = this.sideFriction;
                // Side grip uses the stronger of two forces: proportional friction, or the force
                // that would cancel lateral velocity in one step, capped at 9.81 * maxNoSlip.
                double maxForce = 9.81 * this.maxNoSlip;
                double frictionForce = -sideMomentum * grip;
                double frictionMagnitude = MathUtil.Abs(frictionForce);
                double stopForce = -sideMomentum * invDt;
                double stopMagnitude = MathUtil.Abs(stopForce);
                if (stopMagnitude > maxForce)
                {
                    stopForce = stopForce * maxForce / stopMagnitude;
                    stopMagnitude = maxForce;
                }
                double appliedForce;
                // Example: with lateral speed 2, dt 0.02, maxNoSlip 3 and grip 5, the stop force
                // of -100 is capped to -29.43, friction is -10, so -29.43 applies.
                if (stopMagnitude > frictionMagnitude)
                {
                    appliedForce = stopForce;
                }
                else
                {
                    appliedForce = frictionForce;
                }
                this.accumulatedForce += appliedForce * sideways;
                double forwardVelocity = Vector3D.Dot(this.projectedForward, linearVelocity);
                // Linear damping along the flattened forward direction.
                this.accumulatedForce += this.projectedForward * -1.0 * forwardVelocity * this.sideDrag;
                this.lateralForce = MathUtil.Abs(appliedForce);
                // Smoothed values: each keeps 90 percent of its old value and takes 10 percent of
                // the applied or stop force.
                this.SetVerticalSpeed(this.GetVerticalSpeed() * 0.9 + appliedForce * 0.1);
                this.SetHeightAboveGround(this.GetHeightAboveGround() * 0.9 + stopForce * 0.1);
                // Quadratic drag against the direction of motion.
                this.accumulatedForce += -speed * speed * this.airFriction * dragDirection;
            }
            else
            {
                // While airborne, only quadratic drag applies, using the jump coefficient.
                this.accumulatedForce += -speed * speed * this.jumpAirFriction * dragDirection;
            }
            // accumulatedForce is per unit mass, and ApplyImpulse multiplies it by the body mass.
            this.ApplyImpulse(this.accumulatedForce);
            // Angular damping torque proportional to twice the angular velocity, applied both
            // grounded and airborne.
            this.body.Torque -= this.body.Orientation * this.body.LocalInertia * this.body.Orientation.Transposed() * (angularVelocity * 2.0);
        }

        private void UpdateOrientation()
        {
            // currentPosition is taken here, so it reflects the final pose of the step.
            this.currentPosition = this.body.Position;
            Vector3D forward = this.body.Orientation.GetColumn(2);
            Vector3D up = this.body.Orientation.GetColumn(1);
            if (this.projectedForward.SqrMagnitude() != 0.0)
            {
                // The blend toward the ground-aligned forward grows with speed: a velocity
                // magnitude of 16 gives 0.5, 13 or less gives 0.2, and 18.5 or more gives 0.75.
                double blend = (this.velocity.Magnitude() - 11.0) / 10.0;
                blend = MathUtil.Max(0.2, blend);
                blend = MathUtil.Min(0.75, blend);
                forward = Vector3D.Lerp(forward, this.projectedForward, blend);
            }
            Vector3D zAxis = forward;
            // Rebuilds the axes around the blended forward: x comes from up cross forward, then y
            // from forward cross x.
            Vector3D xAxis = Vector3D.Cross(up, zAxis);
            xAxis.Normalize();
            Vector3D yAxis = Vector3D.Cross(zAxis, xAxis);
            Geometry.Matrix3 rotationMatrix = new Geometry.Matrix3(ref xAxis, ref yAxis, ref zAxis, false);
            // Only the orientation quaternion is written, and body.Orientation is left unchanged.
            DoubleQuaternion.FromRotationMatrix(ref rotationMatrix, out this.orientation);
        }

        /// <summary>
        /// Value-type record of the fields needed to return a BoardPhysics to an earlier step;
        /// saveData fills it and readData writes it back.
        /// </summary>
        public struct PhysicsSnapshot
        {
            public void readData(BoardPhysics physics)
            {
                physics.balance = this.savedBalance;
                physics.hasCollision = this.savedHasCollision;
                physics.SetAirborne(this.savedIsAirborne);
                physics.SetWasAirborne(this.savedWasAirborne);
                physics.SetLateralSpeed(this.savedLateralSpeed);
                physics.SetForwardSpeed(this.savedForwardSpeed);
                physics.edgeHold = this.savedEdgeHold;
                physics.lateralForce = this.savedLateralForce;
                physics.SetHeightAboveGround(this.savedHeight);
                physics.SetVerticalSpeed(this.savedVerticalSpeed);
                physics.SetAngularSpeed(this.savedAngularSpeed);
                physics.isFrozen = this.savedFrozen;
                physics.pushTimer = this.savedPushTimer;
                physics.groundNormal = this.savedGroundNormal;
                physics.groundPoint = this.savedGroundPoint;
                physics.contactTimer = this.savedContactTimer;
                physics.airborneStart = this.savedAirborneStart;
                physics.missedGroundCount = this.savedMissedGroundCount;
                physics.currentPosition = this.savedCurrentPosition;
                physics.previousPosition = this.savedPreviousPosition;
                physics.stanceState = this.savedStanceState;
                // readData needs an earlier saveData on this same struct; otherwise savedRandom is
                // null and CopyFrom throws.
                physics.random.CopyFrom(this.savedRandom);
                physics.orientation = this.savedOrientation;
                physics.body.CopyFrom(this.savedBody);
                physics.auxVector = this.savedAuxVector;
                physics.velocity = this.savedVelocity;
                physics.stance = this.savedStance;
                // SetTerrain runs last and rebuilds the profiles from the saved settings.
                physics.SetTerrain(this.savedSettings, this.savedTerrainParameter);
            }

            public void saveData(BoardPhysics physics)
            {
                this.savedBalance = physics.balance;
                this.savedHasCollision = physics.hasCollision;
                this.savedIsAirborne = physics.IsAirborne();
                this.savedWasAirborne = physics.WasAirborne();
                this.savedLateralSpeed = physics.GetLateralSpeed();
                this.savedForwardSpeed = physics.GetForwardSpeed();
                this.savedEdgeHold = physics.edgeHold;
                this.savedLateralForce = physics.lateralForce;
                this.savedHeight = physics.GetHeightAboveGround();
                this.savedVerticalSpeed = physics.GetVerticalSpeed();
                this.savedAngularSpeed = physics.GetAngularSpeed();
                this.savedFrozen = physics.isFrozen;
                this.savedPushTimer = physics.pushTimer;
                this.savedGroundNormal = physics.groundNormal;
                this.savedGroundPoint = physics.groundPoint;
                this.savedContactTimer = physics.contactTimer;
                this.savedAirborneStart = physics.airborneStart;
                this.savedMissedGroundCount = physics.missedGroundCount;
                this.savedCurrentPosition = physics.currentPosition;
                this.savedPreviousPosition = physics.previousPosition;
                this.savedStanceState = physics.stanceState;
                // A separate generator holds the state, so later draws by physics do not change
                // the saved sequence.
                this.savedRandom = new SeededRandom();
                this.savedRandom.CopyFrom(physics.random);
                this.savedOrientation = physics.orientation;
                // The body is captured through RigidBody's constructor and restored with CopyFrom.
                this.savedBody = new RigidBody(physics.body);
                this.savedAuxVector = physics.auxVector;
                this.savedVelocity = physics.velocity;
                this.savedStance = physics.stance;
                this.savedSettings = new SkiSettings(physics.settings);
                this.savedTerrainParameter = physics.terrainParameter;
            }

            public double savedBalance;

            public bool savedHasCollision;

            public bool savedIsAirborne;

            public bool savedWasAirborne;

            public double savedLateralSpeed;

            public double savedForwardSpeed;

            public bool savedEdgeHold;

            public double savedLateralForce;

            public double savedHeight;

            public double savedVerticalSpeed;

            public double savedAngularSpeed;

            public bool savedFrozen;

            private double savedPushTimer;

            private Vector3D savedGroundPoint;

            private Vector3D savedGroundNormal;

            private Vector3D savedAirborneStart;

            private int savedMissedGroundCount;

            private int savedStanceState;

            private Vector3D savedCurrentPosition;

            private Vector3D savedPreviousPosition;

            private double savedContactTimer;

            private SeededRandom savedRandom;

            private double savedStance;

            private Vector3D savedAuxVector;

            private RigidBody savedBody;

            private DoubleQuaternion savedOrientation;

            private Vector3D savedVelocity;

            private SkiSettings savedSettings;

            private double savedTerrainParameter;
        }
    }
}
