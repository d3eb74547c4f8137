/*
 * Spring and damper settings for one strut, which Suspension.Update turns into force.
 */
namespace Mechanisms
{
	public class SuspensionSpec
	{
		public float Preload;

		public float SpringRate = 49000f;

		public float ReboundDamping = 6000f;

		public float CompressionDamping = 6000f;

		public float RestLength = 0.45f;
	}
}
