/*
 * Tuning data for one vehicle, with defaults set in the constructor: mass, brake and engine
 * settings, body offsets, four wheel offsets and speed-dependent steering limits. GetSteerAngle
 * and GetMaxSteerRate blend a low-speed value and a high-speed value along a quarter sine wave
 * between SpeedStart and SpeedEnd.
 */
using Geometry;
using Physics;
using Scheduling;

namespace Mechanisms
{
	public class VehicleData
	{
		public Engine.TorqueMode EngineMode;

		public Vector3D CenterOffset;

		public float BrakeForce;

		public ContactSettings Tuning;

		public float HandbrakeForce;

		public float MaxEngineForce;

		public float FrontalArea;

		public float RollResistance;

		public float AirDensity;

		public float TireFriction;

		public float BrakeTorqueLimit;

		public BrakeSettings BrakeData;

		public float Epsilon;

		public Vector3D PivotOffset;

		public Vector3D Centroid;

		public float WeightSplit;

		public Vector3D CenterOfMass;

		public EngineCurve EngineTorque;

		public Vector3D BodyOffset;

		public Vector3D TopOffset;

		public Vector3D BumperOffset;

		public Vector3D HeadlightOffset;

		public float Weight;

		public Vector3D SpawnOffset;

		public float TurnRate;

		public float ReturnRate;

		public Vector3D PitchPivot;

		public Vector3D CameraOffset;

		public float SteerScale;

		public float LowSpeedSteer;

		public float LowSpeedBrake;

		public float SpeedEnd;

		public Vector3D BoundsSize;

		public Engine PowerUnit;

		public ChassisSpec ChassisPart;

		public Vector3D[] WheelOffsets;

		public AirModel Aero;

		public float FrontTrack;

		public float RearTrack;

		public Vector3D RollPivot;

		public SuspensionSpec RearSuspension;

		public float CenterHeight;

		public float HighSpeedSteer;

		public float HighSpeedBrake;

		public float SpeedStart;

		/// <summary>
		/// Computes t = (speed − SpeedStart)/(SpeedEnd − SpeedStart), clamps it to [0,1], eases it
		/// with sin(t·π/2) and interpolates from LowSpeedSteer to HighSpeedSteer. With start 0, end
		/// 180 and speed 90, t = 0.5 eases to about 0.707, giving 35·0.293 + 10·0.707 ≈ 17.3. With
		/// both defaults at 180, any lower speed yields the low value and any higher speed the high
		/// value.
		/// </summary>
		public float GetSteerAngle(float speed)
		{
			float t = (speed - SpeedStart) / (SpeedEnd - SpeedStart);
			t = (float)MathUtil.Min(1.0, (double)t);
			t = (float)MathUtil.Max(0.0, (double)t);
			t = (float)MathUtil.Sin(t * 3.1415926535 / 2.0);
			return LowSpeedSteer * (1f - t) + HighSpeedSteer * t;
		}

		/// <summary>
		/// Uses the same easing as GetSteerAngle but between LowSpeedBrake and HighSpeedBrake. With
		/// the defaults, speeds below 180 give 180 and speeds above give 80.
		/// </summary>
		public float GetMaxSteerRate(float speed)
		{
			float t = (speed - SpeedStart) / (SpeedEnd - SpeedStart);
			t = (float)MathUtil.Min(1.0, (double)t);
			t = (float)MathUtil.Max(0.0, (double)t);
			t = (float)MathUtil.Sin(t * 3.1415926535 / 2.0);
			return LowSpeedBrake * (1f - t) + HighSpeedBrake * t;
		}

		public VehicleData()
		{
			Tuning = new ContactSettings();
			MaxEngineForce = 5000f;
			CenterOffset = Vector3D.Zero;
			FrontalArea = 0.21780002f;
			RollResistance = 0.6f;
			AirDensity = 1.2f;
			TireFriction = 0.9f;
			BrakeTorqueLimit = 40000f;
			BrakeData = new BrakeSettings();
			Epsilon = 1E-07f;
			PivotOffset = Vector3D.Zero;
			Centroid = new Vector3D(0.0, 1.600000023841858, 0.0);
			WeightSplit = 0.3f;
			CenterOfMass = Vector3D.Zero;
			EngineTorque = new EngineCurve();
			BodyOffset = Vector3D.Zero;
			TopOffset = new Vector3D(0.0, 3.0999999046325684, 0.0);
			BumperOffset = Vector3D.Zero;
			HeadlightOffset = new Vector3D(0.0, 0.675000011920929, 2.200000047683716);
			Weight = 1600f;
			SpawnOffset = Vector3D.Zero;
			TurnRate = 6f;
			ReturnRate = 5f;
			PitchPivot = Vector3D.Zero;
			RollPivot = Vector3D.Zero;
			CameraOffset = new Vector3D(0.0, 1.600000023841858, 0.0);
			RearSuspension = new SuspensionSpec();
			SteerScale = 1f;
			LowSpeedSteer = 35f;
			HighSpeedSteer = 10f;
			LowSpeedBrake = 180f;
			HighSpeedBrake = 80f;
			SpeedEnd = 180f;
			// SpeedStart equal to SpeedEnd makes both steering blends a step at that speed rather
			// than a curve.
			SpeedStart = 180f;
			BoundsSize = new Vector3D(1.899999976158142, 1.3200000524520874, 4.800000190734863);
			PowerUnit = new Engine();
			ChassisPart = new ChassisSpec();
			// Two wheels sit at Z 1.5 and two at Z -1.5, each pair at X ±1. Suspension pushes
			// negative-X mounts a further half track width toward -X.
			WheelOffsets = new Vector3D[4]
			{
				new Vector3D(-1.0, 0.0, 1.5),
				new Vector3D(1.0, 0.0, 1.5),
				new Vector3D(-1.0, 0.0, -1.5),
				new Vector3D(1.0, 0.0, -1.5)
			};
		}
	}
}
