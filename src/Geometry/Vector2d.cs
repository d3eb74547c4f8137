/*
 * A double-precision 2D vector struct that protobuf-net serializes through its two numbered
 * fields, and that converts to and from Unity's float Vector2. Most operations come in two forms.
 * A by-value wrapper or operator copies its arguments and calls a ref/out worker that does the
 * arithmetic, so callers can use the worker directly and skip the struct copies. Instance methods
 * such as NormalizeInPlace, Negate and SetZero change the vector itself, while the static forms
 * leave their inputs untouched. Equality is exact, component by component.
 */
using ProtoBuf;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Geometry
{
    [ProtoContract]
    [DefaultMember("Item")]
    public struct Vector2d
    {
        /// <summary>
        /// Compared with the squared length in IsNearZero, so it bounds length squared, not length.
        /// </summary>
        private const double Epsilon = 1.4210854726936669e-24;

        [ProtoMember(1)]
        public double X;

        [ProtoMember(2)]
        public double Y;

        public static readonly Vector2d Down = new Vector2d(0.0, -1.0);

        public static readonly Vector2d Right = new Vector2d(1.0, 0.0);

        public static readonly Vector2d MaxValue = new Vector2d(double.MaxValue);

        public static readonly Vector2d MinValue = new Vector2d(double.MinValue);

        public static readonly Vector2d One = new Vector2d(1.0, 1.0);

        public static readonly Vector2d Left = new Vector2d(-1.0, 0.0);

        public static readonly Vector2d Up = new Vector2d(0.0, 1.0);

        public static readonly Vector2d Zero = new Vector2d(0.0, 0.0);

        /// <summary>
        /// The struct is copied on assignment, so writing through ZeroCopy or Ones never changes
        /// Zero or One.
        /// </summary>
        internal static Vector2d ZeroCopy = Zero;

        internal static Vector2d Ones = new Vector2d(1.0, 1.0);

        static Vector2d()
        {
        }

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2d(double value)
        {
            X = value;
            Y = value;
        }

        /// <summary>
        /// Widens Unity's float components to double, which is exact.
        /// </summary>
        public Vector2d(Vector2 vector)
        {
            X = vector.x;
            Y = vector.y;
        }

        /// <summary>
        /// Together with the Item default member this gives index access: 0 reads X and 1 reads Y.
        /// Any other index returns NaN instead of throwing.
        /// </summary>
        [SpecialName]
        public double GetAt(int index)
        {
            switch (index)
            {
                case 0:
                    return X;
                case 1:
                    return Y;
            }
            return double.NaN;
        }

        [SpecialName]
        public void SetAt(int index, double value)
        {
            switch (index)
            {
                case 0:
                    X = value;
                    break;
                case 1:
                    Y = value;
                    break;
            }
        }

        /// <summary>
        /// Narrows each component to float, so precision beyond float's roughly seven significant
        /// digits is lost, and values past float's range become infinity.
        /// </summary>
        public Vector2 ToVector2()
        {
            Vector2 result;
            result.x = (float)X;
            result.y = (float)Y;
            return result;
        }

        public void SetComponents(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
        }

        /// <summary>
        /// The parameter is a copy, so passing it by ref to NegateTo leaves the caller's vector
        /// unchanged.
        /// </summary>
        public static Vector2d Negated(Vector2d vector)
        {
            NegateTo(ref vector, out var result);
            return result;
        }

        public static void NegateTo(ref Vector2d vector, out Vector2d result)
        {
            double x = -vector.X;
            double y = -vector.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2d Normalized(Vector2d vector)
        {
            NormalizeTo(ref vector, out var result);
            return result;
        }

        /// <summary>
        /// Returns the length measured before normalizing. Example: (3, 4) has length squared 25,
        /// length 5 and scale 0.2, so it becomes (0.6, 0.8) and 5 is returned. A length at or below
        /// the threshold counts as zero: the vector is set to (0, 0) and 0 is returned, so callers
        /// can test the result to catch a degenerate input.
        /// </summary>
        public double NormalizeInPlace()
        {
            double lengthSquared = X * X + Y * Y;
            double length = Scheduling.MathUtil.Sqrt(lengthSquared);
            if (length > 1.192092896e-12)
            {
                double inverse = 1.0 / length;
                X *= inverse;
                Y *= inverse;
            }
            else
            {
                length = 0.0;
                X = 0.0;
                Y = 0.0;
            }
            return length;
        }

        /// <summary>
        /// Scales by the reciprocal of the length. Unlike NormalizeInPlace it has no threshold
        /// branch and reports no length.
        /// </summary>
        public static void NormalizeTo(ref Vector2d vector, out Vector2d result)
        {
            double lengthSquared = vector.X * vector.X + vector.Y * vector.Y;
            double inverse = 1.0 / Scheduling.MathUtil.Sqrt(lengthSquared);
            result.X = vector.X * inverse;
            result.Y = vector.Y * inverse;
        }

        /// <summary>
        /// Skips the square root, so it is cheaper than Length for comparing magnitudes.
        /// </summary>
        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        public double Length()
        {
            double lengthSquared = X * X + Y * Y;
            return Scheduling.MathUtil.Sqrt(lengthSquared);
        }

        /// <summary>
        /// Exchanges the two vectors one component at a time through a temporary; both arguments
        /// must be assignable variables.
        /// </summary>
        public static void Swap(ref Vector2d left, ref Vector2d right)
        {
            double temp = left.X;
            left.X = right.X;
            right.X = temp;
            temp = left.Y;
            left.Y = right.Y;
            right.Y = temp;
        }

        public static Vector2d Scaled(Vector2d vector, double scale)
        {
            ScaleTo(ref vector, scale, out var result);
            return result;
        }

        public static void ScaleTo(ref Vector2d vector, double scale, out Vector2d result)
        {
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
        }

        public override string ToString()
        {
            return "X=" + DoubleFormatter.ToDecimalString(X) + " Y=" + DoubleFormatter.ToDecimalString(Y);
        }

        /// <summary>
        /// A boxed value of another type, or null, gives false. Otherwise this is the same exact
        /// test as operator ==, so a NaN component never equals anything, not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Vector2d))
            {
                return false;
            }
            Vector2d other = (Vector2d)obj;
            if (X == other.X)
            {
                return Y == other.Y;
            }
            return false;
        }

        public static Vector2d Maximum(Vector2d left, Vector2d right)
        {
            MaximumTo(ref left, ref right, out var result);
            return result;
        }

        /// <summary>
        /// Takes the larger value per component independently, so the result can mix the inputs:
        /// (1, 5) and (4, 2) give (4, 5). Each component is written from reads of that same
        /// component only, so result may be the same variable as either input.
        /// </summary>
        public static void MaximumTo(ref Vector2d left, ref Vector2d right, out Vector2d result)
        {
            result.X = ((left.X > right.X) ? left.X : right.X);
            result.Y = ((left.Y > right.Y) ? left.Y : right.Y);
        }

        public static Vector2d Minimum(Vector2d left, Vector2d right)
        {
            MinimumTo(ref left, ref right, out var result);
            return result;
        }

        /// <summary>
        /// Takes the smaller value per component: (1, 5) and (4, 2) give (1, 2).
        /// </summary>
        public static void MinimumTo(ref Vector2d left, ref Vector2d right, out Vector2d result)
        {
            result.X = ((left.X < right.X) ? left.X : right.X);
            result.Y = ((left.Y < right.Y) ? left.Y : right.Y);
        }

        public void SetZero()
        {
            X = 0.0;
            Y = 0.0;
        }

        /// <summary>
        /// A tolerant test of squared length against Epsilon. IsZero below is exact and holds only
        /// when both components are zero, negative zero included.
        /// </summary>
        public bool IsNearZero()
        {
            return LengthSquared() < Epsilon;
        }

        public bool IsZero()
        {
            return LengthSquared() == 0.0;
        }

        public static Vector2d Transformed(Vector2d vector, Matrix3 matrix)
        {
            TransformTo(ref vector, ref matrix, out var result);
            return result;
        }

        /// <summary>
        /// Multiplies the vector, as a row, by the upper-left 2x2 block of the matrix: x' = x*M00 +
        /// y*M10 and y' = x*M01 + y*M11. Both values go into locals before result is written, so
        /// the same variable can be passed as vector and result.
        /// </summary>
        public static void TransformTo(ref Vector2d vector, ref Matrix3 matrix, out Vector2d result)
        {
            double x = vector.X * matrix.M00 + vector.Y * matrix.M10;
            double y = vector.X * matrix.M01 + vector.Y * matrix.M11;
            result.X = x;
            result.Y = y;
        }

        public static double Dot(Vector2d left, Vector2d right)
        {
            return Dot(ref left, ref right);
        }

        public static double Dot(ref Vector2d left, ref Vector2d right)
        {
            return left.X * right.X + left.Y * right.Y;
        }

        /// <summary>
        /// Gives the same difference as Subtract: (1, 5) minus (4, 2) is (-3, 3).
        /// </summary>
        public static Vector2d Subtract2(Vector2d left, Vector2d right)
        {
            Subtract(ref left, ref right, out var result);
            return result;
        }

        /// <summary>
        /// The locals are filled before result is assigned, so result may be the same variable as
        /// left or right.
        /// </summary>
        public static void Add(ref Vector2d left, ref Vector2d right, out Vector2d result)
        {
            double x = left.X + right.X;
            double y = left.Y + right.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2d Subtract(Vector2d left, Vector2d right)
        {
            Subtract(ref left, ref right, out var result);
            return result;
        }

        public static void Subtract(ref Vector2d left, ref Vector2d right, out Vector2d result)
        {
            double x = left.X - right.X;
            double y = left.Y - right.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2d Cross(Vector2d left, Vector2d right)
        {
            Cross(ref left, ref right, out var result);
            return result;
        }

        /// <summary>
        /// X holds the scalar 2D cross product left.X*right.Y - left.Y*right.X, and Y holds its
        /// negation, so (1, 0) and (0, 1) give (1, -1). Both are computed before writing, so result
        /// may be the same variable as an input.
        /// </summary>
        public static void Cross(ref Vector2d left, ref Vector2d right, out Vector2d result)
        {
            double x = left.X * right.Y - left.Y * right.X;
            double y = left.Y * right.X - left.X * right.Y;
            result.X = x;
            result.Y = y;
        }

        /// <summary>
        /// Combines the component hashes with XOR, so vectors that are equal under Equals hash the
        /// same.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public static Vector2d operator -(Vector2d vector)
        {
            NegateTo(ref vector, out var result);
            return result;
        }

        /// <summary>
        /// % is the cross product, and * between two vectors is the dot product, which returns a
        /// double.
        /// </summary>
        public static Vector2d operator %(Vector2d left, Vector2d right)
        {
            Cross(ref left, ref right, out var result);
            return result;
        }

        public static double operator *(Vector2d left, Vector2d right)
        {
            return Dot(ref left, ref right);
        }

        public static Vector2d operator *(Vector2d vector, double scale)
        {
            ScaleTo(ref vector, scale, out var result);
            return result;
        }

        public static Vector2d operator *(double scale, Vector2d vector)
        {
            ScaleTo(ref vector, scale, out var result);
            return result;
        }

        public static Vector2d operator -(Vector2d left, Vector2d right)
        {
            Subtract(ref left, ref right, out var result);
            return result;
        }

        public static Vector2d operator +(Vector2d left, Vector2d right)
        {
            Add(ref left, ref right, out var result);
            return result;
        }

        public static bool operator ==(Vector2d left, Vector2d right)
        {
            if (left.X == right.X)
            {
                return left.Y == right.Y;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as X differs and otherwise lets Y decide, so it is always the
        /// negation of ==, NaN cases included.
        /// </summary>
        public static bool operator !=(Vector2d left, Vector2d right)
        {
            if (left.X == right.X)
            {
                return left.Y != right.Y;
            }
            return true;
        }
    }
}
