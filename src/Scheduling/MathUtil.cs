/*
 * Thin double wrappers over System.Math, plus a clamp and a float lerp, each a single expression
 * that keeps no state.
 */
namespace Scheduling
{
    using System;

    /// <summary>
    /// Double precision math helpers of the simulation.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// A negative value gives NaN.
        /// </summary>
        public static double Sqrt(double value) { return Math.Sqrt(value); }
        /// <summary>Inverse square root.</summary>
        public static double InverseSqrt(double value) { return 1.0 / Math.Sqrt(value); }
        public static double Sin(double angle) { return Math.Sin(angle); }
        public static double Cos(double angle) { return Math.Cos(angle); }
        /// <summary>
        /// A value outside -1..1 gives NaN.
        /// </summary>
        public static double Acos(double value) { return Math.Acos(value); }
        public static double Atan(double value) { return Math.Atan(value); }
        public static double Abs(double value) { return Math.Abs(value); }
        /// <summary>
        /// Rounds toward negative infinity: Floor(-1.5) is -2.
        /// </summary>
        public static double Floor(double value) { return Math.Floor(value); }
        public static double Pow(double value, double power) { return Math.Pow(value, power); }
        /// <summary>Remainder of a division, with the sign of the dividend.</summary>
        public static double Remainder(double value, double divisor) { return value % divisor; }
        /// <summary>
        /// Math.Sign throws on NaN.
        /// </summary>
        public static int Sign(double value) { return Math.Sign(value); }
        public static double Max(double first, double second) { return Math.Max(first, second); }
        public static int Max(int first, int second) { return Math.Max(first, second); }
        public static int Min(int first, int second) { return Math.Min(first, second); }
        public static double Min(double first, double second) { return Math.Min(first, second); }
        /// <summary>
        /// With NaN both tests fail, so NaN comes back. If min &gt; max, the min test wins:
        /// Clamp(5, 10, 0) gives 10.
        /// </summary>
        public static double Clamp(double value, double min, double max) { return value < min ? min : (value > max ? max : value); }
        /// <summary>
        /// t is not clamped: Lerp(2, 6, 1.5) gives 2 + 4 * 1.5 = 8.
        /// </summary>
        public static float Lerp(float from, float to, float t) { return from + (to - from) * t; }
    }
}
