/*
 * A 3×3 double-precision matrix value type with row-major fields named M<row><column>. It has
 * static builders for rotations from quaternions, Euler angles, a single axis or an arbitrary
 * axis, and arithmetic for multiply, add, scale, transpose, determinant and two inverse routines.
 * Most operations come in pairs: an Into method that takes ref inputs and writes an out result,
 * and a by-value wrapper or operator that copies its arguments and calls it. Vectors are
 * transformed as row vectors, so each output component is the dot product of the vector with one
 * column, and the rotation builders are laid out for that use.
 */
using System;
using UnityEngine;


namespace Geometry
{
	[System.Serializable]
	public struct Matrix3
	{
		/// <summary>
		/// Entries are named M&lt;row&gt;&lt;column&gt;, so M01 is row 0, column 1, which is how
		/// GetRow and GetColumn read them.
		/// </summary>
		public double M00;
		public double M01;
		public double M02;
		public double M10;
		public double M11;
		public double M12;
		public double M20;
		public double M21;
		public double M22;

		#region Constructor
		/// <summary>
		/// Places the three vectors as columns when asColumns is true and as rows otherwise. For
		/// example, first = (1,2,3) gives M00 = 1, M10 = 2, M20 = 3 as a column, but M00 = 1, M01 =
		/// 2, M02 = 3 as a row; the ref form avoids copying the vectors.
		/// </summary>
		public Matrix3(ref Vector3D first, ref Vector3D second, ref Vector3D third, bool asColumns)
		{
			if (asColumns)
			{
				M00 = first.X;
				M01 = second.X;
				M02 = third.X;
				M10 = first.Y;
				M11 = second.Y;
				M12 = third.Y;
				M20 = first.Z;
				M21 = second.Z;
				M22 = third.Z;
			}
			else
			{
				M00 = first.X;
				M01 = first.Y;
				M02 = first.Z;
				M10 = second.X;
				M11 = second.Y;
				M12 = second.Z;
				M20 = third.X;
				M21 = third.Y;
				M22 = third.Z;
			}
		}
		/// <summary>
		/// Same layout as the ref overload, working on copies of the vectors.
		/// </summary>
		public Matrix3(Vector3D first, Vector3D second, Vector3D third, bool asColumns)
		{
			if (asColumns)
			{
				M00 = first.X;
				M01 = second.X;
				M02 = third.X;
				M10 = first.Y;
				M11 = second.Y;
				M12 = third.Y;
				M20 = first.Z;
				M21 = second.Z;
				M22 = third.Z;
			}
			else
			{
				M00 = first.X;
				M01 = first.Y;
				M02 = first.Z;
				M10 = second.X;
				M11 = second.Y;
				M12 = second.Z;
				M20 = third.X;
				M21 = third.Y;
				M22 = third.Z;
			}
		}

		/// <summary>
		/// Diagonal matrix with every off-diagonal entry zero; (2,3,4) scales the three vector
		/// components by 2, 3 and 4 when transforming.
		/// </summary>
		public Matrix3(double m00, double m11, double m22)
		{
			M00 = m00;
			M01 = 0.0;
			M02 = 0.0;
			M10 = 0.0;
			M11 = m11;
			M12 = 0.0;
			M20 = 0.0;
			M21 = 0.0;
			M22 = m22;
		}

		/// <summary>
		/// Arguments are taken in row-major order.
		/// </summary>
		public Matrix3(double m00, double m01, double m02, double m10, double m11, double m12,
			double m20, double m21, double m22)
		{
			M00 = m00;
			M01 = m01;
			M02 = m02;
			M10 = m10;
			M11 = m11;
			M12 = m12;
			M20 = m20;
			M21 = m21;
			M22 = m22;
		}
		#endregion

		#region static fields

		/// <summary>
		/// The object initializer sets only the diagonal, and the six other entries keep their
		/// default of zero.
		/// </summary>
		public static readonly Matrix3 Identity = new Matrix3

		{
			M00 = 1.0,
			M11 = 1.0,
			M22 = 1.0
		};

		/// <summary>
		/// default(Matrix3) has all nine entries zero.
		/// </summary>
		public static readonly Matrix3 Zero = default(Matrix3);

		/// <summary>
		/// A separate writable static copy of Identity, taken when the type is initialised; since
		/// Matrix3 is a struct, assigning to this field never changes Identity.
		/// </summary>
		internal static Matrix3 IdentityCache = Identity;

		#endregion

		/// <summary>
		/// Widens the engine's single-precision quaternion to DoubleQuaternion, then expands it
		/// with FromRotationInto.
		/// </summary>
		public static Matrix3 FromQuaternion(Quaternion rotation)
		{
			Matrix3 result;
			DoubleQuaternion quaternion = new DoubleQuaternion(rotation);
			FromRotationInto(ref quaternion, out result);
			return result;
		}

		/// <summary>
		/// Doubles each component first so each entry needs one multiply; the entries equal those
		/// of FromRotationInto. The 1 − (…) diagonal terms assume a unit quaternion, and any other
		/// gives a matrix that is not a pure rotation; the identity quaternion (0,0,0,1) yields
		/// Identity, since every product except those with W alone vanishes.
		/// </summary>
		public static Matrix3 FromRotation(DoubleQuaternion rotation)
		{
			Matrix3 result;
			double twoX = 2.0 * rotation.X;
			double twoY = 2.0 * rotation.Y;
			double twoZ = 2.0 * rotation.Z;
			double xx = twoX * rotation.X;
			double xy = twoX * rotation.Y;
			double xz = twoX * rotation.Z;
			double xw = twoX * rotation.W;
			double yy = twoY * rotation.Y;
			double yz = twoY * rotation.Z;
			double yw = twoY * rotation.W;
			double zz = twoZ * rotation.Z;
			double zw = twoZ * rotation.W;
			result.M00 = 1.0 - (yy + zz);
			result.M01 = xy + zw;
			result.M02 = xz - yw;
			result.M10 = xy - zw;
			result.M11 = 1.0 - (zz + xx);
			result.M12 = yz + xw;
			result.M20 = xz + yw;
			result.M21 = yz - xw;
			result.M22 = 1.0 - (yy + xx);
			return result;
		}

		/// <summary>
		/// Euler order and units are whatever DoubleQuaternion.FromEulerAngles uses; the quaternion
		/// it produces is then expanded by FromRotationInto.
		/// </summary>
		public static Matrix3 FromEulerAngles(double x, double y, double z)
		{
			Matrix3 result;
			DoubleQuaternion rotation;
			DoubleQuaternion.FromEulerAngles(x, y, z, out rotation);
			FromRotationInto(ref rotation, out result);
			return result;
		}

		/// <summary>
		/// Rotation about X for row-vector transforms: TransformVector maps (0,1,0) to (0, cos,
		/// sin). The angle is in radians, as Math.Cos and Math.Sin expect.
		/// </summary>
		public static Matrix3 RotationX(double angle)
		{
			Matrix3 result;
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = 1.0;
			result.M01 = 0.0;
			result.M02 = 0.0;
			result.M10 = 0.0;
			result.M11 = cos;
			result.M12 = sin;
			result.M20 = 0.0;
			result.M21 = 0.0 - sin;
			result.M22 = cos;
			return result;
		}

		/// <summary>
		/// Same entries as RotationX, written into the caller's variable.
		/// </summary>
		public static void RotationXInto(double angle, out Matrix3 result)
		{
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = 1.0;
			result.M01 = 0.0;
			result.M02 = 0.0;
			result.M10 = 0.0;
			result.M11 = cos;
			result.M12 = sin;
			result.M20 = 0.0;
			result.M21 = 0.0 - sin;
			result.M22 = cos;
		}

		/// <summary>
		/// TransformVector with this matrix maps (1,0,0) to (cos, 0, −sin).
		/// </summary>
		public static Matrix3 RotationY(double angle)
		{
			Matrix3 result;
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = cos;
			result.M01 = 0.0;
			result.M02 = 0.0 - sin;
			result.M10 = 0.0;
			result.M11 = 1.0;
			result.M12 = 0.0;
			result.M20 = sin;
			result.M21 = 0.0;
			result.M22 = cos;
			return result;
		}

		public static void RotationYInto(double angle, out Matrix3 result)
		{
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = cos;
			result.M01 = 0.0;
			result.M02 = 0.0 - sin;
			result.M10 = 0.0;
			result.M11 = 1.0;
			result.M12 = 0.0;
			result.M20 = sin;
			result.M21 = 0.0;
			result.M22 = cos;
		}

		/// <summary>
		/// TransformVector with this matrix maps (1,0,0) to (cos, sin, 0).
		/// </summary>
		public static Matrix3 RotationZ(double angle)
		{
			Matrix3 result;
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = cos;
			result.M01 = sin;
			result.M02 = 0.0;
			result.M10 = 0.0 - sin;
			result.M11 = cos;
			result.M12 = 0.0;
			result.M20 = 0.0;
			result.M21 = 0.0;
			result.M22 = 1.0;
			return result;
		}

		public static void RotationZInto(double angle, out Matrix3 result)
		{
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);
			result.M00 = cos;
			result.M01 = sin;
			result.M02 = 0.0;
			result.M10 = 0.0 - sin;
			result.M11 = cos;
			result.M12 = 0.0;
			result.M20 = 0.0;
			result.M21 = 0.0;
			result.M22 = 1.0;
		}

		/// <summary>
		/// Takes the quaternion by value, so it can be passed by ref to FromRotationInto without
		/// touching the caller's copy.
		/// </summary>
		public static Matrix3 FromRotationViaRef(DoubleQuaternion rotation)
		{
			Matrix3 result;
			FromRotationInto(ref rotation, out result);
			return result;
		}

		/// <summary>
		/// Same expansion as FromRotation with the factor 2 pulled out of each pair of products;
		/// since doubling is exact in floating point, both give the same entries.
		/// </summary>
		public static void FromRotationInto(ref DoubleQuaternion rotation, out Matrix3 result)
		{
			double xx = rotation.X * rotation.X;
			double yy = rotation.Y * rotation.Y;
			double zz = rotation.Z * rotation.Z;
			double xy = rotation.X * rotation.Y;
			double zw = rotation.Z * rotation.W;
			double zx = rotation.Z * rotation.X;
			double yw = rotation.Y * rotation.W;
			double yz = rotation.Y * rotation.Z;
			double xw = rotation.X * rotation.W;
			result.M00 = 1.0 - 2.0 * (yy + zz);
			result.M01 = 2.0 * (xy + zw);
			result.M02 = 2.0 * (zx - yw);
			result.M10 = 2.0 * (xy - zw);
			result.M11 = 1.0 - 2.0 * (zz + xx);
			result.M12 = 2.0 * (yz + xw);
			result.M20 = 2.0 * (zx + yw);
			result.M21 = 2.0 * (yz - xw);
			result.M22 = 1.0 - 2.0 * (yy + xx);
		}

		public static Matrix3 Transpose(Matrix3 matrix)
		{
			Matrix3 result;
			TransposeInto(ref matrix, out result);
			return result;
		}

		/// <summary>
		/// Entries are copied straight from the source without buffering, so matrix and result must
		/// be different variables; otherwise M01 would be overwritten before M10 is read.
		/// </summary>
		public static void TransposeInto(ref Matrix3 matrix, out Matrix3 result)
		{
			result.M00 = matrix.M00;
			result.M01 = matrix.M10;
			result.M02 = matrix.M20;
			result.M10 = matrix.M01;
			result.M11 = matrix.M11;
			result.M12 = matrix.M21;
			result.M20 = matrix.M02;
			result.M21 = matrix.M12;
			result.M22 = matrix.M22;
		}

		/// <summary>
		/// Multiplies the vector as a row on the left, which is the same as multiplying by the
		/// transpose; for example, X is column 0 dotted with the vector. result is written one
		/// component at a time while vector is still being read, so the two must be different
		/// variables.
		/// </summary>
		public static void TransformVector(ref Matrix3 matrix, ref Vector3D vector, out Vector3D result)
		{
			result.X = matrix.M00 * vector.X + matrix.M10 * vector.Y + matrix.M20 * vector.Z;
			result.Y = matrix.M01 * vector.X + matrix.M11 * vector.Y + matrix.M21 * vector.Z;
			result.Z = matrix.M02 * vector.X + matrix.M12 * vector.Y + matrix.M22 * vector.Z;
		}

		/// <summary>
		/// Axis–angle rotation: diagonal terms are n² + cos(1 − n²) and off-diagonal terms mix (1 −
		/// cos) products with sin-weighted components; the 1 − xx terms assume a unit-length axis.
		/// For axis (0,0,1) this reduces to RotationZ: M00 = cos, M01 = sin, M10 = −sin, M22 = 1.
		/// </summary>
		public static void RotationAroundAxisInto(ref Vector3D axis, double angle, out Matrix3 result)
		{
			double x = axis.X;
			double y = axis.Y;
			double z = axis.Z;
			double sin = Math.Sin(angle);
			double cos = Math.Cos(angle);
			double xx = x * x;
			double yy = y * y;
			double zz = z * z;
			double xy = x * y;
			double xz = x * z;
			double yz = y * z;
			result.M00 = xx + cos * (1.0 - xx);
			result.M01 = xy - cos * xy + sin * z;
			result.M02 = xz - cos * xz - sin * y;
			result.M10 = xy - cos * xy - sin * z;
			result.M11 = yy + cos * (1.0 - yy);
			result.M12 = yz - cos * yz + sin * x;
			result.M20 = xz - cos * xz + sin * y;
			result.M21 = yz - cos * yz - sin * x;
			result.M22 = zz + cos * (1.0 - zz);
		}

		public static Matrix3 RotationAroundAxis(Vector3D axis, double angle)
		{
			Matrix3 result;
			RotationAroundAxisInto(ref axis, angle, out result);
			return result;
		}

		/// <summary>
		/// Any index other than 0 or 1, including negative or out-of-range values, falls to the
		/// default branch and returns row 2 rather than throwing.
		/// </summary>
		public Vector3D GetRow(int index)
		{
			switch (index)
			{
				case 0:
					return new Vector3D(M00, M01, M02);
				case 1:
					return new Vector3D(M10, M11, M12);
				default:
					return new Vector3D(M20, M21, M22);
			}
		}

		/// <summary>
		/// Same index rule as GetRow: anything but 0 or 1 returns column 2.
		/// </summary>
		public Vector3D GetColumn(int index)
		{
			switch (index)
			{
				case 0:
					return new Vector3D(M00, M10, M20);
				case 1:
					return new Vector3D(M01, M11, M21);
				default:
					return new Vector3D(M02, M12, M22);
			}
		}

		/// <summary>
		/// Same index rule: anything but 0 or 1 overwrites row 2.
		/// </summary>
		public void SetRow(int index, Vector3D row)
		{
			switch (index)
			{
				case 0:
					M00 = row.X;
					M01 = row.Y;
					M02 = row.Z;
					break;
				case 1:
					M10 = row.X;
					M11 = row.Y;
					M12 = row.Z;
					break;
				default:
					M20 = row.X;
					M21 = row.Y;
					M22 = row.Z;
					break;
			}
		}

		public static Matrix3 Multiply(Matrix3 left, Matrix3 right)
		{
			Matrix3 result;
			MultiplyInto(ref left, ref right, out result);
			return result;
		}

		/// <summary>
		/// Row-by-column product, so m01 is row 0 of left dotted with column 1 of right. All nine
		/// sums go into locals before any result field is written, so result may be the same
		/// variable as left or right, for example MultiplyInto(ref a, ref b, out a).
		/// </summary>
		public static void MultiplyInto(ref Matrix3 left, ref Matrix3 right, out Matrix3 result)
		{
			double m00 = left.M00 * right.M00 + left.M01 * right.M10 + left.M02 * right.M20;
			double m01 = left.M00 * right.M01 + left.M01 * right.M11 + left.M02 * right.M21;
			double m02 = left.M00 * right.M02 + left.M01 * right.M12 + left.M02 * right.M22;
			double m10 = left.M10 * right.M00 + left.M11 * right.M10 + left.M12 * right.M20;
			double m11 = left.M10 * right.M01 + left.M11 * right.M11 + left.M12 * right.M21;
			double m12 = left.M10 * right.M02 + left.M11 * right.M12 + left.M12 * right.M22;
			double m20 = left.M20 * right.M00 + left.M21 * right.M10 + left.M22 * right.M20;
			double m21 = left.M20 * right.M01 + left.M21 * right.M11 + left.M22 * right.M21;
			double m22 = left.M20 * right.M02 + left.M21 * right.M12 + left.M22 * right.M22;
			result.M00 = m00;
			result.M01 = m01;
			result.M02 = m02;
			result.M10 = m10;
			result.M11 = m11;
			result.M12 = m12;
			result.M20 = m20;
			result.M21 = m21;
			result.M22 = m22;
		}

		public static Matrix3 Add(Matrix3 left, Matrix3 right)
		{
			Matrix3 result;
			AddInto(ref left, ref right, out result);
			return result;
		}

		/// <summary>
		/// Element-wise, and each entry reads only its own inputs, so result may alias either
		/// input.
		/// </summary>
		public static void AddInto(ref Matrix3 left, ref Matrix3 right, out Matrix3 result)
		{
			result.M00 = left.M00 + right.M00;
			result.M01 = left.M01 + right.M01;
			result.M02 = left.M02 + right.M02;
			result.M10 = left.M10 + right.M10;
			result.M11 = left.M11 + right.M11;
			result.M12 = left.M12 + right.M12;
			result.M20 = left.M20 + right.M20;
			result.M21 = left.M21 + right.M21;
			result.M22 = left.M22 + right.M22;
		}

		/// <summary>
		/// Rule of Sarrus: three forward diagonal products minus three backward ones. A diagonal
		/// matrix (2,3,4) gives 24, since every other term contains a zero.
		/// </summary>
		public double Determinant() => M00 * M11 * M22 + M01 * M12 * M20 + M02 * M10 * M21 - M20 * M11 * M02 - M21 * M12 * M00 - M22 * M10 * M01;

		public static Matrix3 Inverse(Matrix3 matrix)
		{
			Matrix3 result;
			InverseInto(ref matrix, out result);
			return result;
		}

		/// <summary>
		/// Adjugate over determinant: each cNN is a cofactor already transposed into its result
		/// position. All cofactors are read before any write, so result may alias matrix. A
		/// singular matrix has a zero determinant, and the double division then gives infinities or
		/// NaN rather than an exception. Example: diag(2,4,5) has determinant 40 and c00 = 20, so
		/// M00 = 0.5.
		/// </summary>
		public static void InverseInto(ref Matrix3 matrix, out Matrix3 result)
		{
			double determinant = matrix.M00 * matrix.M11 * matrix.M22 - matrix.M00 * matrix.M12 * matrix.M21 - matrix.M01 * matrix.M10 * matrix.M22 + matrix.M01 * matrix.M12 * matrix.M20 + matrix.M02 * matrix.M10 * matrix.M21 - matrix.M02 * matrix.M11 * matrix.M20;
			double c00 = matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21;
			double c01 = matrix.M02 * matrix.M21 - matrix.M01 * matrix.M22;
			double c02 = matrix.M01 * matrix.M12 - matrix.M11 * matrix.M02;
			double c10 = matrix.M12 * matrix.M20 - matrix.M22 * matrix.M10;
			double c11 = matrix.M00 * matrix.M22 - matrix.M20 * matrix.M02;
			double c12 = matrix.M02 * matrix.M10 - matrix.M12 * matrix.M00;
			double c20 = matrix.M10 * matrix.M21 - matrix.M20 * matrix.M11;
			double c21 = matrix.M01 * matrix.M20 - matrix.M21 * matrix.M00;
			double c22 = matrix.M00 * matrix.M11 - matrix.M10 * matrix.M01;
			result.M00 = c00 / determinant;
			result.M01 = c01 / determinant;
			result.M02 = c02 / determinant;
			result.M10 = c10 / determinant;
			result.M11 = c11 / determinant;
			result.M12 = c12 / determinant;
			result.M20 = c20 / determinant;
			result.M21 = c21 / determinant;
			result.M22 = c22 / determinant;
		}

		/// <summary>
		/// Same adjugate as InverseInto, but takes the determinant from Determinant() and
		/// multiplies each cofactor by its reciprocal, so there is one division instead of nine.
		/// Entries are buffered in locals, so result may alias matrix.
		/// </summary>
		public static void InverseViaDeterminant(ref Matrix3 matrix, out Matrix3 result)
		{
			double inverseDeterminant = 1.0 / matrix.Determinant();
			double m00 = (matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21) * inverseDeterminant;
			double m01 = (matrix.M02 * matrix.M21 - matrix.M22 * matrix.M01) * inverseDeterminant;
			double m02 = (matrix.M01 * matrix.M12 - matrix.M11 * matrix.M02) * inverseDeterminant;
			double m10 = (matrix.M12 * matrix.M20 - matrix.M10 * matrix.M22) * inverseDeterminant;
			double m11 = (matrix.M00 * matrix.M22 - matrix.M02 * matrix.M20) * inverseDeterminant;
			double m12 = (matrix.M02 * matrix.M10 - matrix.M00 * matrix.M12) * inverseDeterminant;
			double m20 = (matrix.M10 * matrix.M21 - matrix.M11 * matrix.M20) * inverseDeterminant;
			double m21 = (matrix.M01 * matrix.M20 - matrix.M00 * matrix.M21) * inverseDeterminant;
			double m22 = (matrix.M00 * matrix.M11 - matrix.M01 * matrix.M10) * inverseDeterminant;
			result.M00 = m00;
			result.M01 = m01;
			result.M02 = m02;
			result.M10 = m10;
			result.M11 = m11;
			result.M12 = m12;
			result.M20 = m20;
			result.M21 = m21;
			result.M22 = m22;
		}

		public static Matrix3 Scale(Matrix3 matrix, double factor)
		{
			Matrix3 result;
			ScaleInto(ref matrix, factor, out result);
			return result;
		}

		public static void ScaleInto(ref Matrix3 matrix, double factor, out Matrix3 result)
		{
			double scale = factor;
			result.M00 = matrix.M00 * scale;
			result.M01 = matrix.M01 * scale;
			result.M02 = matrix.M02 * scale;
			result.M10 = matrix.M10 * scale;
			result.M11 = matrix.M11 * scale;
			result.M12 = matrix.M12 * scale;
			result.M20 = matrix.M20 * scale;
			result.M21 = matrix.M21 * scale;
			result.M22 = matrix.M22 * scale;
		}

		public static Matrix3 operator *(Matrix3 left, Matrix3 right)
		{
			Matrix3 result;
			MultiplyInto(ref left, ref right, out result);
			return result;
		}

		public static Vector3D operator *(Matrix3 matrix, Vector3D vector)
		{
			Vector3D result;
			TransformVector(ref matrix, ref vector, out result);
			return result;
		}

		public static Matrix3 operator +(Matrix3 left, Matrix3 right)
		{
			Matrix3 result;
			AddInto(ref left, ref right, out result);
			return result;
		}

		public static Matrix3 operator -(Matrix3 left, Matrix3 right)
		{
			// right is this operator's own copy, so scaling it in place by −1 leaves the caller's
			// matrix unchanged; ScaleInto works element by element, so the same variable can be
			// both input and output.
			ScaleInto(ref right, -1.0, out right);
			AddInto(ref left, ref right, out var result);
			return result;
		}

		/// <summary>
		/// Gives the same entries as Scale, built with an object initializer.
		/// </summary>
		public static Matrix3 operator *(Matrix3 matrix, double factor) => new Matrix3(){ M00 = factor * matrix.M00, M01 = factor * matrix.M01, M02 = factor * matrix.M02, M10 = factor * matrix.M10, M11 = factor * matrix.M11, M12 = factor * matrix.M12, M20 = factor * matrix.M20, M21 = factor * matrix.M21, M22 = factor * matrix.M22 };

		/// <summary>
		/// JointConstraint uses this to negate its skew matrices.
		/// </summary>
		public static Matrix3 operator -(Matrix3 matrix) => new Matrix3(){ M00 = -matrix.M00, M01 = -matrix.M01, M02 = -matrix.M02, M10 = -matrix.M10, M11 = -matrix.M11, M12 = -matrix.M12, M20 = -matrix.M20, M21 = -matrix.M21, M22 = -matrix.M22 };
	}
}
