/*
 * Holds tire model constants and a shaped force curve.
 */
using Scheduling;

namespace Mechanisms
{
	public class TireCurve
	{
		public float DeflectionRate = 5E-05f;

		public float MaxLoad = 3000f;

		public float LongStiffness = 25943f;

		public float CurvatureOffset = -0.2f;

		public float Exponent = 1.5f;

		public float CorneringStiffness = 25943f;

		public float PeakFactor = 1f;

		public float ShapeFactor = 1.2f;

		public float PeakSlip = 2.8f;

		/// <summary>
		/// Computes sin(scale·atan(x − curvature·(x − atan x))) with x = input/scale, so scale is
		/// both divisor and outer multiplier. An input of 0 gives 0.
		/// </summary>
		public float ComputeForce(float input, float scale, float curvature)
		{
			float ratio = input / scale;
			return (float)MathUtil.Sin(scale * MathUtil.Atan(ratio - curvature * (ratio - MathUtil.Atan(ratio))));
		}
	}
}
