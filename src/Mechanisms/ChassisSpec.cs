/*
 * Plain holder for steering, wheelbase, track width and tire curve settings, with defaults.
 */
namespace Mechanisms
{
	public class ChassisSpec
	{
		public float SteerAngle;

		public float MaxSteerAngle = 15f;

		public float SteerSpeed = 0.3f;

		public float Wheelbase = 1.5f;

		public TireCurve TireModel = new TireCurve();

		public float TrackWidth = 0.3f;
	}
}
