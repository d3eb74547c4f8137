/*
 * Snapshot of a vehicle's driving state, filled by VehicleController.FillState. Both lists start
 * empty, and EnsureState gives them one entry per wheel before FillState indexes them.
 */
using System.Collections.Generic;
using Geometry;

namespace Mechanisms
{
	public class VehicleState
	{
		public float Heading;

		public int GearIndex;

		public float BlendRpm;

		public float RedlineRpm;

		public List<int> SurfaceIds;

		public bool IsAirborne;

		public List<bool> GroundContacts;

		public float ThrottleInput;

		public float MaxSlipRatio;

		public float ExtraPower;

		public float ForceSum;

		public float EngineRpm;

		public float AccumulatedLoad;

		public Vector3D Velocity;

		public VehicleState()
		{
			SurfaceIds = new List<int>();
			GroundContacts = new List<bool>();
		}
	}
}
