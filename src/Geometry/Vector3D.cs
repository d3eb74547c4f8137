/*
 * A double-precision 3D vector that is a protobuf contract and converts to and from Unity's float
 * Vector3. Most operations come in pairs: a by-value form forwards to a static ref/out form that
 * does the arithmetic, and the operators reuse those same helpers. Changing a ref/out method
 * therefore changes every caller. Between two vectors, * is the dot product and % the cross
 * product; with a double, * and / scale.
 */
namespace Geometry
{
    using App.Serialization;
    using ProtoBuf;
    using Scheduling;
    using UnityEngine;

    [ProtoContract]
    public struct Vector3D
    {
        /// <summary>
        /// IsNearZero compares the squared magnitude, not the length, against this constant.
        /// </summary>
        private const double NearZeroThreshold = 1.4210854726936669E-24;
        [ProtoMember(1)]
        public double X;
        [ProtoMember(2)]
        public double Y;
        [ProtoMember(3)]
        public double Z;
        public static readonly Vector3D UnitZ = new Vector3D(0.0, 0.0, 1.0);

        public static readonly Vector3D NegativeUnitY = new Vector3D(0.0, -1.0, 0.0);

        public static readonly Vector3D NegativeUnitZ = new Vector3D(0.0, 0.0, -1.0);

        public static readonly Vector3D UnitX = new Vector3D(1.0, 0.0, 0.0);

        /// <summary>
        /// Maximum and Minimum fill every component with double.MaxValue or double.MinValue, the
        /// most negative finite double.
        /// </summary>
        public static readonly Vector3D Maximum = new Vector3D(double.MaxValue);

        public static readonly Vector3D Minimum = new Vector3D(double.MinValue);

        public static readonly Vector3D One = new Vector3D(1.0, 1.0, 1.0);

        public static readonly Vector3D NegativeUnitX = new Vector3D(-1.0, 0.0, 0.0);

        public static readonly Vector3D UnitY = new Vector3D(0.0, 1.0, 0.0);

        public static readonly Vector3D Zero = new Vector3D(0.0, 0.0, 0.0);
        /// <summary>
        /// Identity and Origin are internal and not readonly, so assigning to either changes it for
        /// every user.
        /// </summary>
        internal static Vector3D Identity = new Vector3D(1.0, 1.0, 1.0);

        internal static Vector3D Origin = Zero;

        public Vector3D(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector3D(double value)
        {
            this.X = value;
            this.Y = value;
            this.Z = value;
        }

        /// <summary>
        /// Copies from Unity's float vector, widening each component to double.
        /// </summary>
        public Vector3D(ref Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public Vector3D(Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public Vector3D(Vector3D other)
        {
            this.X = other.X;
            this.Y = other.Y;
            this.Z = other.Z;
        }

        /// <summary>
        /// Indices 0, 1 and 2 map to X, Y and Z. Any other index reads NaN, and writes to it are
        /// ignored.
        /// </summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return this.X;

                    case 1:
                        return this.Y;

                    case 2:
                        return this.Z;
                }
                return double.NaN;
            }
            set
            {
                switch (index)
                {
                    case 0:
                        this.X = value;
                        break;

                    case 1:
                        this.Y = value;
                        break;

                    case 2:
                        this.Z = value;
                        break;
                }
            }
        }

        public double A(int index) { return this[index]; }

        public void A(int index, double value) { this[index] = value; }

        public Vector3D Cross(Vector3D other)
        {
            Vector3D result;
            Cross(ref this, ref other, out result);
            return result;
        }

        public double Dot(Vector3D other)
        {
            return Dot(ref this, ref other);
        }

        /// <summary>
        /// Narrows each component to float, keeping about seven significant digits.
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3((float) this.X, (float) this.Y, (float) this.Z);
        }

        /// <summary>
        /// Rodrigues rotation: keeps the component along axis, turns the perpendicular part by
        /// angle, and adds the cross term. axis must be unit length, since the parallel part is
        /// axis * dot without dividing by its squared length. Example: rotating UnitX about UnitZ
        /// by a quarter turn gives UnitY.
        /// </summary>
        public Vector3D RotateAround(Vector3D axis, double angle)
        {
            Vector3D parallel = axis * Dot(axis, this);
            Vector3D perpendicular = this - parallel;
            Vector3D cross = Cross(axis, this);
            return (parallel + (perpendicular * MathUtil.Cos(angle))) + (cross * MathUtil.Sin(angle));
        }

        public void Set(ref Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        public void Set(ref Vector3D other)
        {
            this.X = other.X;
            this.Y = other.Y;
            this.Z = other.Z;
        }

        public void Set(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public void Negate()
        {
            this.X = -this.X;
            this.Y = -this.Y;
            this.Z = -this.Z;
        }

        public static Vector3D Negated(Vector3D value)
        {
            Vector3D result;
            Negate(ref value, out result);
            return result;
        }

        public static void Negate(ref Vector3D value, out Vector3D result)
        {
            double x = -value.X;
            double y = -value.Y;
            double z = -value.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3D Normalized(Vector3D value)
        {
            Vector3D result;
            Normalize(ref value, out result);
            return result;
        }

        /// <summary>
        /// Scales to unit length in place and returns the length before scaling. Lengths at or
        /// below 1.192092896E-12 zero the vector and return 0 instead of dividing by a tiny number.
        /// </summary>
        public double Normalize()
        {
            double squared = (this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z);
            double length = MathUtil.Sqrt(squared);
            if (length > 1.192092896E-12)
            {
                double inverse = 1.0 / length;
                this.X *= inverse;
                this.Y *= inverse;
                this.Z *= inverse;
            }
            else
            {
                length = 0.0;
                this.X = 0.0;
                this.Y = 0.0;
                this.Z = 0.0;
            }
            return length;
        }

        /// <summary>
        /// Has no small-length guard, so unlike the instance Normalize, a zero vector divides by
        /// zero here.
        /// </summary>
        public static void Normalize(ref Vector3D value, out Vector3D result)
        {
            double squared = ((value.X * value.X) + (value.Y * value.Y)) + (value.Z * value.Z);
            double inverse = 1.0 / MathUtil.Sqrt(squared);
            result.X = value.X * inverse;
            result.Y = value.Y * inverse;
            result.Z = value.Z * inverse;
        }

        /// <summary>
        /// Squared length, for comparing distances without a square root.
        /// </summary>
        public double SqrMagnitude()
        {
            return (((this.X * this.X) + (this.Y * this.Y)) + (this.Z * this.Z));
        }

        public double Magnitude()
        {
            double squared = ((this.X * this.X) + (this.Y * this.Y)) + (this.Z * this.Z);
            return MathUtil.Sqrt(squared);
        }

        public static void Swap(ref Vector3D first, ref Vector3D second)
        {
            double temp = first.X;
            first.X = second.X;
            second.X = temp;
            temp = first.Y;
            first.Y = second.Y;
            second.Y = temp;
            temp = first.Z;
            first.Z = second.Z;
            second.Z = temp;
        }

        public override int GetHashCode()
        {
            return ((this.X.GetHashCode() ^ this.Y.GetHashCode()) ^ this.Z.GetHashCode());
        }

        public static double Dot(Vector3D first, Vector3D second)
        {
            return Dot(ref first, ref second);
        }

        /// <summary>
        /// t is clamped, so Lerp(Zero, One * 10, 1.5) returns (10, 10, 10) rather than
        /// extrapolating.
        /// </summary>
        public static Vector3D Lerp(Vector3D from, Vector3D to, double t)
        {
            t = MathUtil.Clamp(t, 0.0, 1.0);
            return (from + ((to - from) * t));
        }

        public static double Dot(ref Vector3D first, ref Vector3D second)
        {
            return (((first.X * second.X) + (first.Y * second.Y)) + (first.Z * second.Z));
        }

        public static Vector3D Add(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Add(ref first, ref second, out result);
            return result;
        }

        public static Vector3D Scale(Vector3D value, double factor)
        {
            Vector3D result;
            Scale(ref value, factor, out result);
            return result;
        }

        public static void Scale(ref Vector3D value, double factor, out Vector3D result)
        {
            result.X = value.X * factor;
            result.Y = value.Y * factor;
            result.Z = value.Z * factor;
        }

        public static Vector3D Divide(Vector3D value, double divisor)
        {
            Vector3D result;
            Divide(ref value, divisor, out result);
            return result;
        }

        public static void Add(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            double x = first.X + second.X;
            double y = first.Y + second.Y;
            double z = first.Z + second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// A zero divisor gives double.MaxValue in every component rather than infinity or NaN.
        /// </summary>
        public static void Divide(ref Vector3D value, double divisor, out Vector3D result)
        {
            if (divisor != 0.0)
            {
                double inverse = 1.0 / divisor;
                result.X = value.X * inverse;
                result.Y = value.Y * inverse;
                result.Z = value.Z * inverse;
            }
            else
            {
                result.X = double.MaxValue;
                result.Y = double.MaxValue;
                result.Z = double.MaxValue;
            }
        }

        public static Vector3D Cross(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Cross(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Right-handed cross product: UnitX with UnitY gives UnitZ, and swapping the arguments
        /// negates the result.
        /// </summary>
        public static void Cross(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            double x = (first.Y * second.Z) - (first.Z * second.Y);
            double y = (first.Z * second.X) - (first.X * second.Z);
            double z = (first.X * second.Y) - (first.Y * second.X);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3D Subtract(Vector3D first, Vector3D second)
        {
            Vector3D result;
            double x = first.X - second.X;
            double y = first.Y - second.Y;
            double z = first.Z - second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
            return result;
        }

        public static void Subtract(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            double x = first.X - second.X;
            double y = first.Y - second.Y;
            double z = first.Z - second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public void SetZero()
        {
            this.X = 0.0;
            this.Y = 0.0;
            this.Z = 0.0;
        }

        /// <summary>
        /// Unlike IsZero, which needs an exact zero squared magnitude, this tolerates tiny rounding
        /// leftovers.
        /// </summary>
        public bool IsNearZero()
        {
            return (this.SqrMagnitude() < NearZeroThreshold);
        }

        public bool IsZero()
        {
            return (this.SqrMagnitude() == 0.0);
        }

        public static Vector3D Transform(Vector3D vector, Matrix3 matrix)
        {
            Vector3D result;
            Transform(ref vector, ref matrix, out result);
            return result;
        }

        /// <summary>
        /// Treats vector as a row vector multiplied by matrix on the right. Each result component
        /// is the dot product with one matrix column, so X uses M00, M10 and M20.
        /// </summary>
        public static void Transform(ref Vector3D vector, ref Matrix3 matrix, out Vector3D result)
        {
            double x = ((vector.X * matrix.M00) + (vector.Y * matrix.M10)) + (vector.Z * matrix.M20);
            double y = ((vector.X * matrix.M01) + (vector.Y * matrix.M11)) + (vector.Z * matrix.M21);
            double z = ((vector.X * matrix.M02) + (vector.Y * matrix.M12)) + (vector.Z * matrix.M22);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3D operator -(Vector3D value)
        {
            Vector3D result;
            Negate(ref value, out result);
            return result;
        }

        public static Vector3D operator %(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Cross(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Two vectors multiply to their dot product, a double, not a componentwise product.
        /// </summary>
        public static double operator *(Vector3D first, Vector3D second)
        {
            return Dot(ref first, ref second);
        }

        public static Vector3D operator *(Vector3D value, double factor)
        {
            Vector3D result;
            Scale(ref value, factor, out result);
            return result;
        }

        public static Vector3D operator *(double factor, Vector3D value)
        {
            Vector3D result;
            Scale(ref value, factor, out result);
            return result;
        }

        public static Vector3D operator /(Vector3D value, double divisor)
        {
            Vector3D result;
            Divide(ref value, divisor, out result);
            return result;
        }

        /// <summary>
        /// Divides the scalar by each component with no zero check, unlike Divide: 1 / (2, 4, 0.5)
        /// gives (0.5, 0.25, 2).
        /// </summary>
        public static Vector3D operator /(double divisor, Vector3D value)
        {
            Vector3D result;
            result.X = divisor / value.X;
            result.Y = divisor / value.Y;
            result.Z = divisor / value.Z;
            return result;
        }

        public static Vector3D operator -(Vector3D first, Vector3D second)
        {
            double x = first.X - second.X;
            double y = first.Y - second.Y;
            double z = first.Z - second.Z;
            Vector3D result = new Vector3D {
                X = x,
                Y = y,
                Z = z
            };
            return result;
        }

        public static Vector3D operator +(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Add(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Exact componentwise comparison with no tolerance, so a vector holding NaN never equals
        /// anything, itself included.
        /// </summary>
        public static bool operator ==(Vector3D first, Vector3D second)
        {
            return ((first.X == second.X) && (first.Y == second.Y) && (first.Z == second.Z));
        }

        public static bool operator !=(Vector3D first, Vector3D second)
        {
            return (((first.X != second.X) || (first.Y != second.Y)) || (first.Z != second.Z));
        }

        public override string ToString()
        {
            return string.Concat(new object[] { "X=", DoubleFormatter.ToDecimalString(this.X), " Y=", DoubleFormatter.ToDecimalString(this.Y), " Z=", DoubleFormatter.ToDecimalString(this.Z) });
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Vector3D))
            {
                return false;
            }
            Vector3D other = (Vector3D) obj;
            return (((this.X == other.X) && (this.Y == other.Y)) && (this.Z == other.Z));
        }

        public static Vector3D Min(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Min(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Componentwise minimum; when a comparison fails, as on ties or NaN, the second argument's
        /// component is taken.
        /// </summary>
        public static void Min(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            result.X = (first.X < second.X) ? first.X : second.X;
            result.Y = (first.Y < second.Y) ? first.Y : second.Y;
            result.Z = (first.Z < second.Z) ? first.Z : second.Z;
        }

        public static Vector3D Max(Vector3D first, Vector3D second)
        {
            Vector3D result;
            Max(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Componentwise maximum, taking the second argument's component on ties or NaN just as Min
        /// does.
        /// </summary>
        public static void Max(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            result.X = (first.X > second.X) ? first.X : second.X;
            result.Y = (first.Y > second.Y) ? first.Y : second.Y;
            result.Z = (first.Z > second.Z) ? first.Z : second.Z;
        }
    }
}
