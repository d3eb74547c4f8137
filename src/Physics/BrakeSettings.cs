/*
 * Default forward share and maximum torque read by Brake.ComputeBrakeForce.
 */
namespace Physics
{
	public class BrakeSettings
	{
		public float Efficiency = 0.6f;

		public float MaxTorque = 4000f;
	}
}
