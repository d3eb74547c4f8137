/*
 * Describes the engine and its gear set. Gearbox reads TorqueCurve through GetTorque as the ratio
 * for each forward gear and uses TorqueSampleCount as the highest gear.
 */
using System.Collections.Generic;

namespace Mechanisms
{
	public class Engine
	{
		public DriveType Drive;

		public float Friction;

		public float Inertia;

		public List<float> TorqueCurve;

		public TorqueMode Mode;

		public float Efficiency;

		public float EngineBrake;

		public int TorqueSampleCount()
		{
			return TorqueCurve.Count;
		}

		/// <summary>
		/// Any negative index returns EngineBrake (default -0.34). Index 0 or an empty curve
		/// returns 0. Index n returns TorqueCurve[n-1], so with a curve of 3.5 and 2.1, index 2
		/// gives 2.1. Callers must keep index at most TorqueSampleCount().
		/// </summary>
		public float GetTorque(int index)
		{
			if (0 > index)
			{
				return EngineBrake;
			}
			if (TorqueCurve.Count == 0 || index == 0)
			{
				return 0f;
			}
			return TorqueCurve[index - 1];
		}

		public Engine()
		{
			Inertia = 0.2388f;
			Friction = 0.2857143f;
			TorqueCurve = new List<float>();
			Efficiency = 1f;
			EngineBrake = -0.34f;
		}

		public enum DriveType
		{
			FrontWheel = 0,
			RearWheel = 1,
			AllWheel = 2
		}

		public enum TorqueMode
		{
			Default = 0,
			Curve = 1,
			Table = 2,
			Custom = 3
		}
	}
}
