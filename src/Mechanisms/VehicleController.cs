/*
 * Keeps a four-wheel vehicle's state around a physics body. Update copies the body's pose into
 * Position and Orientation, then FillState copies powertrain, wheel contact and force totals into
 * a cached VehicleState and clears the per-frame totals. AccumulateForces adds to those totals
 * between updates, and UpdateContactTimers tracks how long the wheels have lacked ground contact.
 * PlaceOnGround calls Reset to zero the wheels, axles, powertrain and gearbox before posing the
 * body. StateView must be read once to create the cache, because FillState does nothing while it
 * is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Core;
using Geometry;
using Physics;
using Scheduling;

namespace Mechanisms
{
	public class VehicleController
	{
		protected const float SlipRatioLimit = 1.2f;

		protected const int AxleCount = 2;

		private const int RotorCount = 4;

		protected const int WheelCount = 4;

		public float EngineScale = 1f;

		public bool LogSpeed;

		public bool IsPlaced;

		public bool ReverseEnabled;

		public bool ShowDebug;

		public bool AutoShift;

		public bool Handbrake;

		public bool InactiveFlag;

		public bool VerboseLog;

		public bool IsStalled;

		public float SlipAmount;

		public float TravelDistance;

		public float Drag;

		/// <summary>
		/// One suspension per wheel; Reset skips null entries.
		/// </summary>
		public Suspension[] Wheels = new Suspension[WheelCount];

		public VehicleData Data;

		/// <summary>
		/// UpdateContactTimers reads all four entries without a null check, while FillState and
		/// Reset skip nulls.
		/// </summary>
		public Rotor[] WheelSims = new Rotor[RotorCount];

		protected AverageConnection[] Axles = new AverageConnection[AxleCount];

		protected Brake[] Brakes = new Brake[2];

		protected float TotalForce;

		protected float Torque;

		protected EngineController Powertrain;

		protected Gearbox Transmission;

		/// <summary>
		/// Sum of magnitudes from AccumulateForces since the last Update. It starts at 1, but Reset
		/// and Update set it to 0.
		/// </summary>
		private float accumulatedLoad = 1f;

		protected float timeScale = 1f;

		private float frameAccumulator;

		private int contactIndex;

		protected bool hasInput = true;

		protected float TimeSinceContact;

		private int substeps = 1;

		protected float TimeSinceFullContact;

		protected SeededRandom Seed;

		private Rotor.RotorState[,] rotorHistory = new Rotor.RotorState[4, 2];

		private Rotor.RotorState[] rotorStates = new Rotor.RotorState[RotorCount];

		protected VehicleState StateCache;

		private Vector3D position;

		private Matrix3 orientation;

		private Collider2 body;

		private PhysicsManager world;

		public Vector3D Position
		{
			get
			{
				return position;
			}
			private set
			{
				position = value;
			}
		}

		public Matrix3 Orientation
		{
			get
			{
				return orientation;
			}
			private set
			{
				orientation = value;
			}
		}

		/// <summary>
		/// Multiplies per-second speed by 3600/1000, so 10 gives 36.
		/// </summary>
		public float SpeedKph
		{
			get
			{
				return CurrentSpeed() * 60f * 60f / 1000f;
			}
		}

		public int Gear
		{
			get
			{
				return Transmission.CurrentGear;
			}
		}

		/// <summary>
		/// The first read builds the cache; FillState only writes into it after that.
		/// </summary>
		public VehicleState StateView
		{
			get
			{
				return EnsureState();
			}
		}

		public bool IsActive
		{
			get
			{
				return !InactiveFlag;
			}
			set
			{
				InactiveFlag = !value;
			}
		}

		/// <summary>
		/// The setter goes through virtual ApplyInput so overrides see every change.
		/// </summary>
		public bool HasInput
		{
			get
			{
				return hasInput;
			}
			set
			{
				ApplyInput(value);
			}
		}

		public Collider2 Body
		{
			get
			{
				return body;
			}
			protected set
			{
				body = value;
			}
		}

		public PhysicsManager World
		{
			get
			{
				return world;
			}
			protected set
			{
				world = value;
			}
		}

		public float EngineRpm
		{
			get
			{
				return Powertrain.CurrentRpm;
			}
		}

		public VehicleController(PhysicsManager physics)
		{
			World = physics;
		}

		/// <summary>
		/// Casts a vertical ray from Y 5000 to Y -5000 at the given X and Z, filtering out this
		/// vehicle's own body. On a miss it reports an error and leaves the vehicle untouched. On a
		/// hit, Reset runs first, and then the body is posed at the hit's AnchorA plus offset, one
		/// unit up and Data.SpawnOffset.
		/// </summary>
		public void PlaceOnGround(Vector3D point, Matrix3 rotation, Vector3D offset)
		{
			Vector3D start = point;
			start.Y = 5000.0;
			Vector3D end = start;
			end.Y = -end.Y;
			JointState hit;
			if (!World.Raycast(out hit, start, end, uint.MaxValue, new PhysicsManager.FilterDelegate(IsOtherBody), true))
			{
				Globals.ReportError("Could not find somewhere to place vehicle on ground", null);
				return;
			}
			Reset();
			offset = offset + new Vector3D(0.0, 1.0, 0.0) + Data.SpawnOffset;
			Body.BcM.SetPose(hit.AnchorA + offset, DoubleQuaternion.FromRotationMatrix(rotation));
			IsPlaced = true;
		}

		/// <summary>
		/// Each timer drops to 0 when its condition holds and otherwise grows by deltaTime.
		/// TimeSinceContact uses "any wheel has IsClockwise", and TimeSinceFullContact uses "all
		/// four do". Suspension.Update sets IsClockwise to whether its ray hit.
		/// </summary>
		protected void UpdateContactTimers(float deltaTime)
		{
			bool anyContact = false;
			bool allContact = true;
			for (int i = 0; i < RotorCount; i++)
			{
				anyContact |= WheelSims[i].IsClockwise;
				allContact &= WheelSims[i].IsClockwise;
			}
			if (anyContact)
			{
				TimeSinceContact = 0f;
			}
			else
			{
				TimeSinceContact += deltaTime;
			}
			if (allContact)
			{
				TimeSinceFullContact = 0f;
			}
			else
			{
				TimeSinceFullContact += deltaTime;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public float CurrentSpeed()
		{
			// Projects Body.D() onto the third row of Orientation, so the sign follows that axis.
			// LogSpeed traces the exact bit pattern of the value, widened to double, in hex.
			Matrix3 rotation = Orientation;
			float speed = (float)Vector3D.Dot(Body.D(), rotation.GetRow(2));
			if (LogSpeed)
			{
				Globals.TraceMessage($"speed={BitConverter.DoubleToInt64Bits(speed):X}", null);
			}
			return speed;
		}

		/// <summary>
		/// Creates the cache lazily and copies BlendRpm and RedlineRpm from the powertrain curve
		/// only once. It sizes both lists to one entry per WheelSims slot so that FillState can
		/// index them. Powertrain must be set before the first call.
		/// </summary>
		protected VehicleState EnsureState()
		{
			if (StateCache == null)
			{
				StateCache = new VehicleState();
				StateCache.BlendRpm = Powertrain.EngineData.BlendRpm;
				StateCache.RedlineRpm = Powertrain.EngineData.RedlineRpm;
				StateCache.GroundContacts.Clear();
				StateCache.SurfaceIds.Clear();
				for (int i = 0; i < WheelSims.Length; i++)
				{
					StateCache.GroundContacts.Add(item: false);
					StateCache.SurfaceIds.Add(0);
				}
			}
			return StateCache;
		}

		public Vector3D GetVelocity()
		{
			return Body.D();
		}

		public Vector3D GetNormalizedPosition()
		{
			Vector3D normalized = Position;
			normalized.Normalize();
			return normalized;
		}

		public bool IsAirborneFor(float duration)
		{
			return TimeSinceContact >= duration;
		}

		/// <summary>
		/// For each point, adds the magnitude of Body.a(point) to accumulatedLoad and the matching
		/// magnitudes entry to TotalForce. magnitudes needs at least as many entries as points.
		/// </summary>
		public void AccumulateForces(Collider2 collider, List<Vector3D> points, List<Vector3D> forces, List<float> magnitudes)
		{
			float load = 0f;
			float total = 0f;
			for (int i = 0; i < points.Count; i++)
			{
				Vector3D force = Body.a(points[i]);
				load += (float)force.Magnitude();
				total += magnitudes[i];
			}
			accumulatedLoad += load;
			TotalForce += total;
		}

		public virtual void OnTick(float deltaTime)
		{
		}

		/// <summary>
		/// Raycast filter for PlaceOnGround; it rejects only this vehicle's body so the ray reaches
		/// what lies below.
		/// </summary>
		public bool IsOtherBody(Collider2 collider, Vector3D point, double distance)
		{
			if (collider == Body)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Zeroes distance, load, force, timers and slip, then resets each wheel, rotor, axle,
		/// powertrain and gearbox that exists. Body must be set, since it is used without a check.
		/// </summary>
		public virtual void Reset()
		{
			TravelDistance = 0f;
			accumulatedLoad = 0f;
			TotalForce = 0f;
			TimeSinceContact = 0f;
			TimeSinceFullContact = 0f;
			EngineScale = 1f;
			SlipAmount = 0f;
			for (int i = 0; i < WheelCount; i++)
			{
				if (WheelSims[i] != null)
				{
					WheelSims[i].Reset();
				}
				if (Wheels[i] != null)
				{
					Wheels[i].Reset();
				}
			}
			for (int i = 0; i < AxleCount; i++)
			{
				if (Axles[i] != null)
				{
					Axles[i].Reset();
				}
			}
			if (Powertrain != null)
			{
				Powertrain.Reset();
			}
			if (Transmission != null)
			{
				Transmission.Reset();
			}
			Body.c(Vector3D.Zero);
			Body.B(Vector3D.Zero);
			frameAccumulator = 0f;
			contactIndex = 0;
			IsStalled = false;
		}

		/// <summary>
		/// A seed of 0 keeps the previous generator, or none, so 0 never seeds one.
		/// </summary>
		public void SetSeed(int seed)
		{
			if (seed != 0)
			{
				Seed = new SeededRandom(seed);
			}
		}

		public virtual void ApplyInput(bool value)
		{
			hasInput = value;
		}

		/// <summary>
		/// The order matters. The pose is refreshed first, FillState then snapshots the totals
		/// gathered since the last Update, and only then are they cleared for the next frame.
		/// contactIndex becomes -1 here but 0 on Reset.
		/// </summary>
		public virtual void Update(float timeStep)
		{
			Position = Body.BcM.CurrentPosition();
			Orientation = Matrix3.FromRotationViaRef(Body.BcM.CurrentRotation());
			FillState(timeStep);
			accumulatedLoad = 0f;
			TotalForce = 0f;
			frameAccumulator = 0f;
			contactIndex = -1;
		}

		/// <summary>
		/// Returns false with no changes until EnsureState has created the cache. A surface id is
		/// only overwritten while its wheel touches, so a lifted wheel keeps its last id.
		/// MaxSlipRatio is the largest absolute GetGain among active rotors, so gains 0.2 and -0.5
		/// give 0.5.
		/// </summary>
		protected virtual bool FillState(float timeStep)
		{
			if (StateCache == null)
			{
				return false;
			}
			if (Powertrain != null)
			{
				StateCache.EngineRpm = Powertrain.CurrentRpm;
				StateCache.ThrottleInput = Powertrain.Throttle;
			}
			if (Transmission != null)
			{
				StateCache.GearIndex = Transmission.CurrentGear;
			}
			float maxSlip = 0f;
			for (int i = 0; i < RotorCount; i++)
			{
				Rotor rotor = WheelSims[i];
				if (rotor != null)
				{
					StateCache.GroundContacts[i] = rotor.IsClockwise;
					if (rotor.IsClockwise && rotor.Axle.BodyRef != null)
					{
						StateCache.SurfaceIds[i] = rotor.Axle.BodyRef.Key;
					}
					if (rotor.IsActive())
					{
						maxSlip = (float)MathUtil.Max((double)maxSlip, MathUtil.Abs((double)rotor.GetGain()));
					}
				}
			}
			StateCache.MaxSlipRatio = maxSlip;
			StateCache.AccumulatedLoad = accumulatedLoad;
			StateCache.ForceSum = TotalForce;
			StateCache.Velocity = GetVelocity();
			return true;
		}
	}
}
