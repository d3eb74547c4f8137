/*
 * Computes one brake's force from shared settings, splitting torque between forward and rear by
 * the settings' efficiency.
 */
namespace Physics
{
	public class Brake
	{
		private BrakeSettings settings;

		public bool IsForward;

		public Brake()
		{
			IsForward = true;
		}

		/// <summary>
		/// Returns MaxTorque·2·share·amount, where share is Efficiency for a forward brake and 1 −
		/// Efficiency otherwise. With defaults 0.6 and 4000 and amount 0.5, forward gives 2400 and
		/// rear 1600. Without settings it returns 0.
		/// </summary>
		public float ComputeBrakeForce(float amount, float speed)
		{
			if (settings != null)
			{
				bool isForward = IsForward;
				float share = !isForward ? (1f - settings.Efficiency) : settings.Efficiency;
				float force = settings.MaxTorque * 2f * share * amount;
				return force;
			}
			return 0f;
		}

		public bool ClearSettings()
		{
			settings = null;
			return true;
		}

		public bool ApplySettings(BrakeSettings value)
		{
			settings = value;
			return true;
		}
	}
}
