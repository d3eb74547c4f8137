/*
 * Models one strut as a ray cast downward from the wheel's mount along the body's negative up
 * axis. On a hit, Update turns the spring's compression and its change since the last step into a
 * force applied to the body at the mount. It records contact, wheel center and force on its Rotor,
 * which VehicleController reads for contact timers and state. On a miss the spring returns to rest
 * length and the wheel is marked off the ground.
 */
using System;
using Core;
using Geometry;
using Mechanisms;

namespace Physics
{
	public class Suspension
	{
		public Vector3D Offset;

		public VehicleController Vehicle;

		public Rotor WheelState;

		protected SuspensionSpec Spec;

		protected float Compression;

		protected float SpringLength2;

		private float previousLength;

		/// <summary>
		/// The setter moves the old value into PreviousLength, which the damping term uses;
		/// SetLengths writes both directly.
		/// </summary>
		public float SpringLength
		{
			get
			{
				return SpringLength2;
			}
			set
			{
				PreviousLength = SpringLength2;
				SpringLength2 = value;
			}
		}

		public float PreviousLength
		{
			get
			{
				return previousLength;
			}
			private set
			{
				previousLength = value;
			}
		}

		/// <summary>
		/// The ray length is the rest length plus the rotor's GetElapsedTime value.
		/// </summary>
		public float GetTotalLength()
		{
			return Spec.RestLength + WheelState.GetElapsedTime();
		}

		/// <summary>
		/// Moves the mount outward by half the track width, toward -X when Offset.X is negative,
		/// and puts the bottom straight below it at the total length. With TrackWidth 0.3 and
		/// offset X -1, top X is -1.15.
		/// </summary>
		public void GetEndpoints(out Vector3D top, out Vector3D bottom)
		{
			float halfTrack = WheelState.GetChassis().TrackWidth * 0.5f;
			if (Offset.X < 0.0)
			{
				halfTrack = 0f - halfTrack;
			}
			top = Offset + new Vector3D(halfTrack, 0.0, 0.0);
			bottom = top - Vector3D.UnitY * GetTotalLength();
		}

		public bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Must run before Update or Reset, because both read Spec and WheelState.
		/// </summary>
		public bool Initialize(SuspensionSpec spec, Rotor wheel, VehicleController vehicle)
		{
			Spec = spec;
			WheelState = wheel;
			Vehicle = vehicle;
			Reset();
			return true;
		}

		public void Reset()
		{
			SetLengths(Spec.RestLength, Spec.RestLength);
			Compression = 0f;
		}

		public void SetLengths(float length, float previous)
		{
			SpringLength2 = length;
			PreviousLength = previous;
		}

		public void Update(float timeStep)
		{
			float totalLength = GetTotalLength();
			Matrix3 rotation = Vehicle.Orientation;
			Vector3D rayStart = rotation * Offset + Vehicle.Position;
			Vector3D up = rotation.GetRow(1);
			Vector3D rayEnd = rayStart + up * -1.0 * (double)totalLength;
			WheelState.Anchor = rayStart;
			Vehicle.Body.a(true);
			JointState hit;
			bool hasHit = Vehicle.World.Raycast(out hit, rayStart, rayEnd, true);
			Vehicle.Body.a(false);
			if (!hasHit)
			{
				WheelState.IsClockwise = false;
				// A miss stores an empty contact, zero friction and equal lengths, so the next hit
				// has no damping carry-over.
				WheelState.Axle = new JointState(0.0, Vector3D.Zero, Vector3D.Zero, null, null);
				WheelState.Friction = 0f;
				SetLengths(Spec.RestLength, Spec.RestLength);
				WheelState.Center = rayStart - Vector3D.UnitY * SpringLength;
			}
			else
			{
				WheelState.IsClockwise = true;
				WheelState.Axle = hit;
				// hit.Stiffness scales the ray length: 0.5 with total 0.45 and GetElapsedTime 0
				// gives 0.225. Negative results clamp to 0.
				float length = (float)((double)totalLength * hit.Stiffness - WheelState.GetElapsedTime());
				if (length < 0f)
				{
					length = 0f;
				}
				SpringLength = length;
				WheelState.Center = rayStart - Vector3D.UnitY * SpringLength;
				// lengthChange is positive while compressing, which selects CompressionDamping;
				// extending selects ReboundDamping.
				float lengthChange = PreviousLength - SpringLength;
				float compression = Spec.RestLength - SpringLength;
				float damping = ((!(lengthChange < 0f)) ? Spec.CompressionDamping : Spec.ReboundDamping);
				// Spring force is linear in compression relative to rest length, so rest 0.45 and
				// length 0.225 give 0.5·49000 = 24500. Damping adds the length change per second
				// times the rate.
				float springForce = compression / Spec.RestLength * Spec.SpringRate;
				float dampingForce = lengthChange / timeStep * damping;
				float force = springForce + dampingForce;
				// Scales the force by the dot product of world up and body up, so an upright body
				// gets it all and a body on its side gets none.
				force = (float)((double)force * Vector3D.Dot(Vector3D.UnitY, up));
				Vector3D forceVector = up * (double)force;
				Vehicle.Body.A(rayStart, forceVector);
				WheelState.Friction = force;
				// Traces the exact bit patterns of the force and the ray start in hex.
				if (Vehicle.VerboseLog)
				{
					Globals.TraceMessage($"forceVec X={BitConverter.DoubleToInt64Bits(forceVector.X),16:X} Y={BitConverter.DoubleToInt64Bits(forceVector.Y),16:X} Z={BitConverter.DoubleToInt64Bits(forceVector.Z),16:X}", null);
					Globals.TraceMessage($"rayStart X={BitConverter.DoubleToInt64Bits(rayStart.X),16:X} Y={BitConverter.DoubleToInt64Bits(rayStart.Y),16:X} Z={BitConverter.DoubleToInt64Bits(rayStart.Z),16:X}", null);
				}
			}
		}
	}
}
