/*
 * Bundles three thresholds, stiffness and damping values with a drag coefficient, starting from
 * fixed defaults, and blends two profiles entry by entry.
 */
namespace Skiing
{
	public class SurfaceProfile
	{
		public double[] Thresholds = new double[]
		{
			30.0,
			100.0,
			150.0
		};
		public double Drag = 0.01;
		public double[] Stiffness = new double[]
		{
			0.4,
			1.0,
			3.0
		};
		public double[] Damping = new double[]
		{
			100.0,
			10.0,
			1.0
		};
		public SurfaceProfile()
		{
		}
		/// <summary>
		/// t weights from and 1 − t weights to, so t = 1 copies from and t = 0 copies to.
		/// </summary>
		public void Lerp(SurfaceProfile from, SurfaceProfile to, double t)
		{
			for (int i = 0; i < 3; i++)
			{
				Thresholds[i] = t * from.Thresholds[i] + (1.0 - t) * to.Thresholds[i];
				Damping[i] = t * from.Damping[i] + (1.0 - t) * to.Damping[i];
				Stiffness[i] = t * from.Stiffness[i] + (1.0 - t) * to.Stiffness[i];
			}
			Drag = t * from.Drag + (1.0 - t) * to.Drag;
		}
	}
}
