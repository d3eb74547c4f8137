/*
 * Double-precision quaternion math for rotations. It covers component storage with protobuf field
 * numbers, conversion to and from Unity's float quaternion, construction from Euler angles or a
 * rotation matrix, the Hamilton product, vector rotation, spherical interpolation and
 * normalization. The ref/out static forms do the arithmetic, and the by-value overloads and
 * operators copy their arguments and forward to them. Rotate, ToVector, Slerp and AngleBetween
 * treat the quaternion as unit length and do not normalize their results, so callers renormalize
 * after long chains of products.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Geometry {
	// Quaternion
	[ProtoContract]
	[StructLayout(LayoutKind.Sequential)]
	public struct DoubleQuaternion {		
		/// <summary>
		/// Protobuf field numbers run W, X, Y, Z as 1 to 4, while the constructor takes x, y, z, w,
		/// so serialized order differs from argument order.
		/// </summary>
		[ProtoMember(1)]
		public double W;
		[ProtoMember(2)]
		public double X;
		[ProtoMember(3)]
		public double Y;
		[ProtoMember(4)]
		public double Z;

		public DoubleQuaternion(double x, double y, double z, double w) {
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		public DoubleQuaternion(UnityEngine.Quaternion quaternion) {
			this.X = quaternion.x;
			this.Y = quaternion.y;
			this.Z = quaternion.z;
			this.W = quaternion.w;
		}

		/// <summary>
		/// Negating the vector part gives the inverse only for a unit quaternion, and Rotate relies
		/// on that.
		/// </summary>
		public static DoubleQuaternion Conjugate(DoubleQuaternion value) {
			DoubleQuaternion result;
			result.X = -value.X;
			result.Y = -value.Y;
			result.Z = -value.Z;
			result.W = value.W;
			return result;
		}

		public static double Dot(DoubleQuaternion left, DoubleQuaternion right) {
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z + left.W * right.W;
		}

		public UnityEngine.Quaternion ToQuaternion() {
			UnityEngine.Quaternion result;
			// Components are narrowed to float here, so a round trip through Unity drops
			// precision.
			result.x = (float)this.X;
			result.y = (float)this.Y;
			result.z = (float)this.Z;
			result.w = (float)this.W;
			return result;
		}

		public void FromQuaternion(ref UnityEngine.Quaternion quaternion) {
			this.X = quaternion.x;
			this.Y = quaternion.y;
			this.Z = quaternion.z;
			this.W = quaternion.w;
		}

		public void CopyFrom(ref DoubleQuaternion other) {
			this.X = other.X;
			this.Y = other.Y;
			this.Z = other.Z;
			this.W = other.W;
		}

		/// <summary>
		/// Rotates the unit Z axis (0,0,1) by this quaternion with the expanded formula instead of
		/// a full product, assuming unit length; the identity (0,0,0,1) yields (0,0,1).
		/// </summary>
		public Vector3D ToVector() {
			// compute quaternion-rotated unit z vector
			double xx = this.X * this.X;
			double yy = this.Y * this.Y;
			double zx = this.Z * this.X;
			double yw = this.Y * this.W;
			double yz = this.Y * this.Z;
			double xw = this.X * this.W;
			double vectorX = 2d * (zx + yw);
			double vectorY = 2d * (yz - xw);
			double vectorZ = 1d - 2d * (yy + xx);
			return new Vector3D(vectorX, vectorY, vectorZ);
		}

		public void Normalize() {
			// Scales all four components by the reciprocal length, so the length must be nonzero.
			double squared = this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W;
			double inverseLength = 1d / Scheduling.MathUtil.Sqrt(squared);
			this.X *= inverseLength;
			this.Y *= inverseLength;
			this.Z *= inverseLength;
			this.W *= inverseLength;
		}

		public static DoubleQuaternion FromRotationMatrix(Matrix3 matrix) {
			DoubleQuaternion result;
			DoubleQuaternion.FromRotationMatrix(ref matrix, out result);
			return result;
		}
		
		public static void FromRotationMatrix(ref Matrix3 matrix, out DoubleQuaternion result) {
			// Each branch builds from the component with the largest square root, which keeps the
			// divisor 0.5/root away from zero. For the identity matrix the trace is 3, so root =
			// sqrt(4) = 2 and W = 1. The off-diagonal differences are zero, giving X = Y = Z = 0.
			double trace = matrix.M00 + matrix.M11 + matrix.M22;
			if (trace > 0d) {
				double root = Scheduling.MathUtil.Sqrt(trace + 1d);
				result.W = root * 0.5;
				root = 0.5 / root;
				result.X = (matrix.M12 - matrix.M21) * root;
				result.Y = (matrix.M20 - matrix.M02) * root;
				result.Z = (matrix.M01 - matrix.M10) * root;
			}
			else if ((matrix.M00 >= matrix.M11) && (matrix.M00 >= matrix.M22)) {
				double rootX = Scheduling.MathUtil.Sqrt(1d + matrix.M00 - matrix.M11 - matrix.M22);
				double scaleX = 0.5 / rootX;
				result.X = 0.5 * rootX;
				result.Y = (matrix.M01 + matrix.M10) * scaleX;
				result.Z = (matrix.M02 + matrix.M20) * scaleX;
				result.W = (matrix.M12 - matrix.M21) * scaleX;
			}
			else if (matrix.M11 > matrix.M22) {
				double rootY = Scheduling.MathUtil.Sqrt((1d + matrix.M11) - matrix.M00 - matrix.M22);
				double scaleY = 0.5 / rootY;
				result.X = (matrix.M10 + matrix.M01) * scaleY;
				result.Y = 0.5 * rootY;
				result.Z = (matrix.M21 + matrix.M12) * scaleY;
				result.W = (matrix.M20 - matrix.M02) * scaleY;
			}
			else {
				double rootZ = Scheduling.MathUtil.Sqrt((1d + matrix.M22) - matrix.M00 - matrix.M11);
				double scaleZ = 0.5 / rootZ;
				result.X = (matrix.M20 + matrix.M02) * scaleZ;
				result.Y = (matrix.M21 + matrix.M12) * scaleZ;
				result.Z = 0.5 * rootZ;
				result.W = (matrix.M01 - matrix.M10) * scaleZ;
			}
		}

		public double Magnitude() {
			double squared = this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W;
			return Scheduling.MathUtil.Sqrt(squared);
		}

		public double SquaredMagnitude() {
			return (this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W);
		}

		/// <summary>
		/// Inputs are expected to be unit length, so that their dot product is the cosine of the 4D
		/// angle between them.
		/// </summary>
		public static DoubleQuaternion Slerp(DoubleQuaternion from, DoubleQuaternion to, double amount) {
			const double epsilon = 0.000000000001192092896d;
			double cosine = from.X * to.X + from.Y * to.Y + from.Z * to.Z + from.W * to.W;
			// The absolute cosine measures the shorter arc, since q and -q encode the same
			// rotation.
			double angle = Scheduling.MathUtil.Acos(Scheduling.MathUtil.Abs(cosine));
			// Below epsilon the inputs are equal or opposite and the sine would be near zero, so
			// from is returned unchanged instead of dividing by it.
			if (Scheduling.MathUtil.Abs(angle) >= epsilon) {
				double sine = Scheduling.MathUtil.Sin(angle);
				double inverseSine = 1d / sine;
				// At amount 0 the weights are 1 and 0, giving from. At amount 1 they are 0 and 1,
				// giving to, or -to when the sign flips below.
				double fromWeight = Scheduling.MathUtil.Sin((1d - amount) * angle) * inverseSine;
				double toWeight = Scheduling.MathUtil.Sin(amount * angle) * inverseSine;
				// A negative cosine means to lies on the far hemisphere, so it is blended as -to
				// to follow the short path.
				if (cosine < 0d) {
					toWeight = -toWeight;
				}
				// The blend is not renormalized.
				return new DoubleQuaternion((fromWeight * from.X + toWeight * to.X), (fromWeight * from.Y + toWeight * to.Y), (fromWeight * from.Z + toWeight * to.Z), (fromWeight * from.W + toWeight * to.W));
			}
			return from;
		}

		public static DoubleQuaternion Add(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Add(ref left, ref right, out result);
			return result;
		}

		public static void Add(ref DoubleQuaternion left, ref DoubleQuaternion right, out DoubleQuaternion result) {
			result.X = left.X + right.X;
			result.Y = left.Y + right.Y;
			result.Z = left.Z + right.Z;
			result.W = left.W + right.W;
		}

		/// <summary>
		/// With pitch and roll zero, only Y and W are nonzero (the sine and cosine of half the
		/// yaw), so yaw turns about Y. Likewise pitch alone fills X and roll alone fills Z, and all
		/// zeros give the identity (0,0,0,1).
		/// </summary>
		public static void FromEulerAngles(double yaw, double pitch, double roll, out DoubleQuaternion result) {
			double halfRoll = roll * 0.5;
			double sinRoll = Scheduling.MathUtil.Sin(halfRoll);
			double cosRoll = Scheduling.MathUtil.Cos(halfRoll);
			double halfPitch = pitch * 0.5;
			double sinPitch = Scheduling.MathUtil.Sin(halfPitch);
			double cosPitch = Scheduling.MathUtil.Cos(halfPitch);
			double halfYaw = yaw * 0.5;
			double sinYaw = Scheduling.MathUtil.Sin(halfYaw);
			double cosYaw = Scheduling.MathUtil.Cos(halfYaw);
			result.X = (cosYaw * sinPitch) * cosRoll + (sinYaw * cosPitch) * sinRoll;
			result.Y = (sinYaw * cosPitch) * cosRoll - (cosYaw * sinPitch) * sinRoll;
			result.Z = (cosYaw * cosPitch) * sinRoll - (sinYaw * sinPitch) * cosRoll;
			result.W = (cosYaw * cosPitch) * cosRoll + (sinYaw * sinPitch) * sinRoll;
		}

		public static DoubleQuaternion Subtract(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Subtract(ref left, ref right, out result);
			return result;
		}

		public static void Subtract(ref DoubleQuaternion left, ref DoubleQuaternion right, out DoubleQuaternion result) {
			result.X = left.X - right.X;
			result.Y = left.Y - right.Y;
			result.Z = left.Z - right.Z;
			result.W = left.W - right.W;
		}

		public static DoubleQuaternion Multiply(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Multiply(ref left, ref right, out result);
			return result;
		}

		public static void Multiply(ref DoubleQuaternion left, ref DoubleQuaternion right, out DoubleQuaternion result) {
			// Operands are copied to locals before any write, so the call still works when result
			// is the same variable as left or right.
			double leftX = left.X;
			double leftY = left.Y;
			double leftZ = left.Z;
			double leftW = left.W;
			double rightX = right.X;
			double rightY = right.Y;
			double rightZ = right.Z;
			double rightW = right.W;
			// Hamilton product: the vector part is lv*rw + rv*lw + lv×rv and the scalar part is
			// lw*rw - lv·rv. The cross term makes the result depend on operand order.
			double crossX = leftY * rightZ - leftZ * rightY;
			double crossY = leftZ * rightX - leftX * rightZ;
			double crossZ = leftX * rightY - leftY * rightX;
			double dot = leftX * rightX + leftY * rightY + leftZ * rightZ;
			result.X = leftX * rightW + rightX * leftW + crossX;
			result.Y = leftY * rightW + rightY * leftW + crossY;
			result.Z = leftZ * rightW + rightZ * leftW + crossZ;
			result.W = leftW * rightW - dot;
		}

		public static DoubleQuaternion Scale(DoubleQuaternion value, double factor) {
			DoubleQuaternion result;
			DoubleQuaternion.Scale(ref value, factor, out result);
			return result;
		}

		public static void Scale(ref DoubleQuaternion value, double factor, out DoubleQuaternion result) {
			result.X = value.X * factor;
			result.Y = value.Y * factor;
			result.Z = value.Z * factor;
			result.W = value.W * factor;
		}

		public static Vector3D Rotate(DoubleQuaternion rotation, Vector3D vector) {
			// Computes q v q* with v as a pure quaternion (W = 0). The conjugate stands in for the
			// inverse, which holds for unit q, and the result's W is dropped.
			DoubleQuaternion pure = new DoubleQuaternion(vector.X, vector.Y, vector.Z, 0d);
			pure = pure * DoubleQuaternion.Conjugate(rotation);
			pure = rotation * pure;
			Vector3D result = new Vector3D(pure.X, pure.Y, pure.Z);
			return result;
		}

		/// <summary>
		/// Takes acos of the raw dot product, without the absolute value Slerp uses, so the inputs
		/// should be unit length.
		/// </summary>
		public static double AngleBetween(DoubleQuaternion left, DoubleQuaternion right) {
			double dot = DoubleQuaternion.Dot(left, right);
			return Scheduling.MathUtil.Acos(dot);
		}

		public static DoubleQuaternion operator *(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Multiply(ref left, ref right, out result);
			return result;
		}

		/// <summary>
		/// Rotates the vector rather than forming a quaternion product.
		/// </summary>
		public static Vector3D operator *(DoubleQuaternion rotation, Vector3D vector) {
			return DoubleQuaternion.Rotate(rotation, vector);
		}

		public static DoubleQuaternion operator +(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Add(ref left, ref right, out result);
			return result;
		}

		public static DoubleQuaternion operator -(DoubleQuaternion left, DoubleQuaternion right) {
			DoubleQuaternion result;
			DoubleQuaternion.Subtract(ref left, ref right, out result);
			return result;
		}

	}
}
