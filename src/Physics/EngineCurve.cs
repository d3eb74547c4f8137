/*
 * Holds engine constants and a torque curve stored as parallel RpmPoints and TorquePoints lists,
 * which need equal lengths and ascending RPM. TorqueAt locates the surrounding pair with
 * FindRpmSegment and interpolates linearly, holding the end values outside the range.
 */
using System.Collections.Generic;
using Scheduling;

namespace Physics
{
	public class EngineCurve
	{
		public float DampingRate;

		public float FinalDrive;

		public float RollingDrag;

		public float TransmissionRatio;

		public float BlendRpm;

		public float RedlineRpm;

		public List<float> RpmPoints;

		public float ShiftRpm;

		public List<float> TorquePoints;

		public EngineCurve()
		{
			BlendRpm = 500f;
			DampingRate = 160f;
			FinalDrive = 4f;
			RollingDrag = 0.08f;
			TransmissionRatio = 1f;
			RedlineRpm = 6000f;
			RpmPoints = new List<float>();
			TorquePoints = new List<float>();
			ShiftRpm = 4500f;
		}

		/// <summary>
		/// Returns the RPM of the first point with the highest torque. With no points, or no
		/// positive torque, it returns 0.
		/// </summary>
		public float RpmAtPeakTorque()
		{
			float peakTorque = 0f;
			float result = 0f;
			int i = 0;
			int count = RpmPoints.Count;
			while (i < count)
			{
				if (peakTorque < TorquePoints[i])
				{
					peakTorque = TorquePoints[i];
					result = RpmPoints[i];
				}
				i++;
			}
			return result;
		}

		/// <summary>
		/// With points (1000, 100) and (3000, 200), rpm 2000 gives t = 0.5 and torque 150. Below
		/// 1000 it returns 100, and above 3000 it returns 200. The curve needs at least one point.
		/// </summary>
		public float TorqueAt(float rpm)
		{
			int lower;
			int upper;
			FindRpmSegment(out lower, out upper, rpm);
			if (lower == upper)
			{
				return TorquePoints[lower];
			}
			lower = ((lower >= RpmPoints.Count) ? (RpmPoints.Count - 1) : lower);
			upper = ((upper >= RpmPoints.Count) ? (RpmPoints.Count - 1) : upper);
			float lowerRpm = RpmPoints[lower];
			float upperRpm = RpmPoints[upper];
			float lowerTorque = TorquePoints[lower];
			float upperTorque = TorquePoints[upper];
			float t;
			if (lowerRpm == upperRpm)
			{
				t = 0f;
			}
			else
			{
				t = (rpm - lowerRpm) / (upperRpm - lowerRpm);
				t = (float)MathUtil.Min(1.0, (double)t);
				t = (float)MathUtil.Max(0.0, (double)t);
			}
			return lowerTorque * (1f - t) + upperTorque * t;
		}

		/// <summary>
		/// Scans for the first point strictly above rpm, so rpm equal to a point passes it. With
		/// points 1000 and 3000, rpm 3000 gives lower = upper = 1. Always returns true.
		/// </summary>
		public bool FindRpmSegment(out int lower, out int upper, float rpm)
		{
			int count = RpmPoints.Count;
			int index;
			for (index = 0; index < count; index++)
			{
				if (rpm < RpmPoints[index])
				{
					break;
				}
			}
			if (index == 0)
			{
				lower = index;
				upper = index;
			}
			else if (index >= count)
			{
				lower = count - 1;
				upper = count - 1;
			}
			else
			{
				lower = index - 1;
				upper = index;
			}
			return true;
		}
	}
}
