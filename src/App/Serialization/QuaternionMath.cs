/*
 * Static helpers for DoubleQuaternion. SmoothRamp is an easing curve with sine-shaped ends and a
 * linear middle. The rest handle unit quaternions: conjugate, exponential, logarithm, spherical
 * interpolation and squad-style interpolation. ComputeTangent uses Log and Exp of the rotations
 * relative to a key to build its inner control point. SquadInterpolate blends between keys and
 * their control points with nested Slerp calls.
 */
using Scheduling;
using Geometry;
namespace App.Serialization
{
	internal class QuaternionMath
	{
		/// <summary>
		/// For value in [0,1), the curve eases in with a sine up to rampEnd, runs linear up to
		/// linearEnd and eases out with a sine up to 1. It is then divided by scale, its value at
		/// 1, so it ends at 1; values below 0 or from 1 up pass through unchanged. Example: rampEnd
		/// 0, linearEnd 1, value 0.4 → 0.4.
		/// </summary>
		public static double SmoothRamp(double value, double rampEnd, double linearEnd)
		{
			double scale = rampEnd * 2.0 / 3.1415926535 + linearEnd - rampEnd + (1.0 - linearEnd) * 2.0 / 3.1415926535;
			if (value < 0.0)
			{
				return value;
			}
			double ramp;
			if (value < rampEnd && rampEnd != 0.0)
			{
				ramp = rampEnd * (2.0 / 3.1415926535) * (MathUtil.Sin(value / rampEnd * 3.1415926535 / 2.0 - 1.57079632675) + 1.0);
			}
			else if (value < linearEnd)
			{
				ramp = 2.0 * rampEnd / 3.1415926535 + value - rampEnd;
			}
			else if (value < 1.0)
			{
				ramp = 2.0 * rampEnd / 3.1415926535 + linearEnd - rampEnd + (1.0 - linearEnd) * (2.0 / 3.1415926535) * MathUtil.Sin((value - linearEnd) / (1.0 - linearEnd) * 3.1415926535 / 2.0);
			}
			else
			{
				return value;
			}
			return ramp / scale;
		}
		public static DoubleQuaternion Conjugate(DoubleQuaternion q)
		{
			// Equals the inverse only when q has unit length.
			return new DoubleQuaternion(-q.X, -q.Y, -q.Z, q.W);
		}
		/// <summary>
		/// Treats the vector part as angle times axis and ignores the input W. When sin(angle) is
		/// tiny, X, Y and Z are kept as given, since sin(a)/a ≈ 1 there.
		/// </summary>
		public static DoubleQuaternion Exp(DoubleQuaternion q)
		{
			DoubleQuaternion result = q;
			double angle = MathUtil.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z);
			double sin = MathUtil.Sin(angle);
			result.W = MathUtil.Cos(angle);
			if (MathUtil.Abs(sin) > 0.0001)
			{
				double factor = sin / angle;
				result.X = factor * q.X;
				result.Y = factor * q.Y;
				result.Z = factor * q.Z;
			}
			return result;
		}
		public static double Norm(DoubleQuaternion q)
		{
			return MathUtil.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
		}
		public static DoubleQuaternion Log(DoubleQuaternion q)
		{
			DoubleQuaternion result = q;
			// Expects a unit quaternion; when |W| ≥ 1 or sin(angle) is tiny, the vector part is
			// copied unchanged.
			result.W = 0.0;
			if (MathUtil.Abs(q.W) < 1.0)
			{
				double angle = MathUtil.Acos(q.W);
				double sin = MathUtil.Sin(angle);
				if (MathUtil.Abs(sin) > 0.0001)
				{
					double factor = angle / sin;
					result.X = q.X * factor;
					result.Y = q.Y * factor;
					result.Z = q.Z * factor;
				}
			}
			return result;
		}
		public static DoubleQuaternion SquadInterpolate(double t, DoubleQuaternion from1, DoubleQuaternion to1, DoubleQuaternion from2, DoubleQuaternion to2)
		{
			// The weight is 0 at both ends and peaks at 0.5 when t = 0.5, so the result passes
			// exactly through from1 and to1.
			double weight = 2.0 * t * (1.0 - t);
			DoubleQuaternion first = QuaternionMath.Slerp(from1, to1, t);
			DoubleQuaternion second = QuaternionMath.Slerp(from2, to2, t);
			return QuaternionMath.Slerp(first, second, weight);
		}
		public static DoubleQuaternion ComputeTangent(DoubleQuaternion previous, DoubleQuaternion current, DoubleQuaternion next)
		{
			DoubleQuaternion inverse = QuaternionMath.Conjugate(current);
			DoubleQuaternion logPrevious = QuaternionMath.Log(inverse * previous);
			DoubleQuaternion logNext = QuaternionMath.Log(inverse * next);
			// Computes the squad control point current·exp(−¼(log(current⁻¹·previous) +
			// log(current⁻¹·next))).
			DoubleQuaternion sum = new DoubleQuaternion(-0.25 * (logPrevious.X + logNext.X), -0.25 * (logPrevious.Y + logNext.Y), -0.25 * (logPrevious.Z + logNext.Z), -0.25 * (logPrevious.W + logNext.W));
			return current * QuaternionMath.Exp(sum);
		}
		public static DoubleQuaternion Slerp(DoubleQuaternion from, DoubleQuaternion to, double t)
		{
			DoubleQuaternion result;
			double cos = DoubleQuaternion.Dot(from, to);
			// When cos is near -1 the inputs are almost opposite, and the else branch rotates from
			// toward the perpendicular (−Y, X, −W, Z) over a quarter turn. When cos is near 1, a
			// linear blend avoids dividing by a sine close to zero.
			if (1.0 + cos > 1E-05)
			{
				double scaleFrom;
				double scaleTo;
				if (1.0 - cos > 1E-05)
				{
					double angle = MathUtil.Acos(cos);
					double inverseSin = 1.0 / MathUtil.Sin(angle);
					scaleFrom = MathUtil.Sin((1.0 - t) * angle) * inverseSin;
					scaleTo = MathUtil.Sin(t * angle) * inverseSin;
				}
				else
				{
					scaleFrom = 1.0 - t;
					scaleTo = t;
				}
				result.X = scaleFrom * from.X + scaleTo * to.X;
				result.Y = scaleFrom * from.Y + scaleTo * to.Y;
				result.Z = scaleFrom * from.Z + scaleTo * to.Z;
				result.W = scaleFrom * from.W + scaleTo * to.W;
			}
			else
			{
				double scaleFrom = MathUtil.Sin((1.0 - t) * 3.1415926535 * 0.5);
				double scaleTo = MathUtil.Sin(t * 3.1415926535 * 0.5);
				result.X = scaleFrom * from.X - scaleTo * from.Y;
				result.Y = scaleFrom * from.Y + scaleTo * from.X;
				result.Z = scaleFrom * from.Z - scaleTo * from.W;
				result.W = scaleFrom * from.W + scaleTo * from.Z;
			}
			return result;
		}
	}
}
