/*
 * A mutable 3×3 double matrix whose fields are named by row then column, with constructors,
 * factory methods and operators for building, combining and breaking down rotations. Conversions
 * to and from Geometry.Matrix3 and quaternions go through a transpose: rows returned by GetRow are
 * stored as columns, SetFromMatrix swaps indices, and ToMatrix and ToQuaternion transpose before
 * building. Static methods that take a ref result write into an instance the caller already owns,
 * while the operators wrap them and allocate a new Matrix3 each time. TransformVector multiplies
 * each row by the vector, so the matrix acts on column vectors.
 */
using UnityEngine;

namespace Skiing
{
	public class Matrix3
	{
		public double M00;
		public double M01;
		public double M02;
		public double M10;
		public double M11;
		public double M12;
		public double M20;
		public double M21;
		public double M22;
		/// <summary>
		/// Leaves all nine fields at zero, so the result is the zero matrix, not the identity;
		/// Identity() or Matrix3(false) give the identity.
		/// </summary>
		public Matrix3()
		{
		}
		/// <summary>
		/// Copies the nine values, so later changes to other do not affect this instance.
		/// </summary>
		public Matrix3(Matrix3 other)
		{
			M00 = other.M00;
			M01 = other.M01;
			M02 = other.M02;
			M10 = other.M10;
			M11 = other.M11;
			M12 = other.M12;
			M20 = other.M20;
			M21 = other.M21;
			M22 = other.M22;
		}
		/// <summary>
		/// true gives the zero matrix and false gives the identity.
		/// </summary>
		public Matrix3(bool zero)
		{
			if (zero)
			{
				M00 = 0.0;
				M01 = 0.0;
				M02 = 0.0;
				M10 = 0.0;
				M11 = 0.0;
				M12 = 0.0;
				M20 = 0.0;
				M21 = 0.0;
				M22 = 0.0;
			}
			else
			{
				M00 = 1.0;
				M01 = 0.0;
				M02 = 0.0;
				M10 = 0.0;
				M11 = 1.0;
				M12 = 0.0;
				M20 = 0.0;
				M21 = 0.0;
				M22 = 1.0;
			}
		}
		/// <summary>
		/// Each row that GetRow returns becomes a column here, so the stored values are the
		/// transpose of those rows.
		/// </summary>
		public Matrix3(Geometry.DoubleQuaternion rotation)
		{
			M00 = 1.0;
			M01 = 0.0;
			M02 = 0.0;
			M10 = 0.0;
			M11 = 1.0;
			M12 = 0.0;
			M20 = 0.0;
			M21 = 0.0;
			M22 = 1.0;
			Geometry.Matrix3 matrix = Geometry.Matrix3.FromRotationViaRef(rotation);
			SetFromVectors(matrix.GetRow(0), matrix.GetRow(1), matrix.GetRow(2), true);
		}
		/// <summary>
		/// Same layout as the DoubleQuaternion constructor, but the Geometry matrix comes from
		/// Geometry.Matrix3.FromQuaternion on the Unity quaternion rather than from
		/// FromRotationViaRef.
		/// </summary>
		public Matrix3(Quaternion rotation)
		{
			M00 = 1.0;
			M01 = 0.0;
			M02 = 0.0;
			M10 = 0.0;
			M11 = 1.0;
			M12 = 0.0;
			M20 = 0.0;
			M21 = 0.0;
			M22 = 1.0;
			Geometry.Matrix3 matrix = Geometry.Matrix3.FromQuaternion(rotation);
			SetFromVectors(matrix.GetRow(0), matrix.GetRow(1), matrix.GetRow(2), true);
		}
		/// <summary>
		/// Arguments are in row-major order, so m01 is row 0, column 1.
		/// </summary>
		public Matrix3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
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
		/// <summary>
		/// values must hold at least nine entries or indexing throws, and only the first nine are
		/// read. With rowMajor false the array lists columns: values[1] lands in M10 and values[3]
		/// in M01, so {1,2,3,4,5,6,7,8,9} gives a first row of 1, 4, 7.
		/// </summary>
		public Matrix3(double[] values, bool rowMajor)
		{
			if (rowMajor)
			{
				M00 = values[0];
				M01 = values[1];
				M02 = values[2];
				M10 = values[3];
				M11 = values[4];
				M12 = values[5];
				M20 = values[6];
				M21 = values[7];
				M22 = values[8];
			}
			else
			{
				M00 = values[0];
				M01 = values[3];
				M02 = values[6];
				M10 = values[1];
				M11 = values[4];
				M12 = values[7];
				M20 = values[2];
				M21 = values[5];
				M22 = values[8];
			}
		}
		/// <summary>
		/// asColumns true places first, second and third as columns 0, 1 and 2; false places them
		/// as rows.
		/// </summary>
		public Matrix3(Geometry.Vector3D first, Geometry.Vector3D second, Geometry.Vector3D third, bool asColumns)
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
		/// Builds a diagonal matrix, the same as Diagonal(x, y, z).
		/// </summary>
		public Matrix3(double x, double y, double z)
		{
			M00 = x;
			M01 = 0.0;
			M02 = 0.0;
			M10 = 0.0;
			M11 = y;
			M12 = 0.0;
			M20 = 0.0;
			M21 = 0.0;
			M22 = z;
		}
		/// <summary>
		/// Rows are written left to right with each entry in braces and rows separated by a
		/// vertical bar; each double uses its default ToString form.
		/// </summary>
		public override string ToString()
		{
			string text = "{" + M00 + "} {" + M01 + "} {" + M02 + "} | ";
			string prefix = text;
			text = prefix + "{" + M10 + "} {" + M11 + "} {" + M12 + "} | ";
			prefix = text;
			text = prefix + "{" + M20 + "} {" + M21 + "} {" + M22 + "}";
			return text;
		}
		/// <summary>
		/// Works entry by entry, so result may be the same object as left or right.
		/// </summary>
		public static void Add(ref Matrix3 left, ref Matrix3 right, ref Matrix3 result)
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
		/// Writes each row of matrix as a column, the same transpose the constructors apply.
		/// </summary>
		public static Matrix3 FromMatrix(Geometry.Matrix3 matrix)
		{
			Matrix3 result = new Matrix3();
			result.SetFromVectors(matrix.GetRow(0), matrix.GetRow(1), matrix.GetRow(2), true);
			return result;
		}
		public static Matrix3 FromQuaternion(Geometry.DoubleQuaternion rotation)
		{
			Geometry.Matrix3 matrix = Geometry.Matrix3.FromRotationViaRef(rotation);
			Matrix3 result = new Matrix3();
			result.SetFromVectors(matrix.GetRow(0), matrix.GetRow(1), matrix.GetRow(2), true);
			return result;
		}
		/// <summary>
		/// Converts to DoubleQuaternion first, so it takes the FromRotationViaRef path, unlike the
		/// Matrix3(Quaternion) constructor, which uses Geometry.Matrix3.FromQuaternion.
		/// </summary>
		public static Matrix3 FromUnityQuaternion(Quaternion rotation)
		{
			return FromQuaternion(new Geometry.DoubleQuaternion(rotation));
		}
		/// <summary>
		/// Expands along the first row with the cofactors of M00, M01 and M02. For Diagonal(2, 3,
		/// 4), cofactor0 = 3·4 = 12, the others are 0, and the result is 2·12 = 24.
		/// </summary>
		public double Determinant()
		{
			double cofactor0 = M11 * M22 - M12 * M21;
			double cofactor1 = M12 * M20 - M10 * M22;
			double cofactor2 = M10 * M21 - M11 * M20;
			return M00 * cofactor0 + M01 * cofactor1 + M02 * cofactor2;
		}
		/// <summary>
		/// Rodrigues rotation about axis. The axis is used as given, so it must already be unit
		/// length for the result to be a pure rotation. With axis (0, 0, 1), cos 0 and sin 1, the
		/// entries are M01 = −1 and M10 = 1, so TransformVector turns (1, 0, 0) into (0, 1, 0).
		/// </summary>
		public static Matrix3 FromAxisAngle(Geometry.Vector3D axis, double angle)
		{
			double cos = Scheduling.MathUtil.Cos(angle);
			double sin = Scheduling.MathUtil.Sin(angle);
			double oneMinusCos = 1.0 - cos;
			double xx = axis.X * axis.X;
			double yy = axis.Y * axis.Y;
			double zz = axis.Z * axis.Z;
			double xy = axis.X * axis.Y * oneMinusCos;
			double xz = axis.X * axis.Z * oneMinusCos;
			double yz = axis.Y * axis.Z * oneMinusCos;
			double xSin = axis.X * sin;
			double ySin = axis.Y * sin;
			double zSin = axis.Z * sin;
			Matrix3 result = new Matrix3();
			result.M00 = xx * oneMinusCos + cos;
			result.M01 = xy - zSin;
			result.M02 = xz + ySin;
			result.M10 = xy + zSin;
			result.M11 = yy * oneMinusCos + cos;
			result.M12 = yz - xSin;
			result.M20 = xz - ySin;
			result.M21 = yz + xSin;
			result.M22 = zz * oneMinusCos + cos;
			return result;
		}
		/// <summary>
		/// Any index other than 0 or 1, including negative or out-of-range values, returns column 2
		/// instead of throwing.
		/// </summary>
		public Geometry.Vector3D GetColumn(int index)
		{
			if (index == 0)
			{
				return new Geometry.Vector3D(M00, M10, M20);
			}
			if (index == 1)
			{
				return new Geometry.Vector3D(M01, M11, M21);
			}
			return new Geometry.Vector3D(M02, M12, M22);
		}
		/// <summary>
		/// Fills a vector the caller owns instead of returning a new one; index handling matches
		/// GetColumn.
		/// </summary>
		public void GetColumnInto(int index, ref Geometry.Vector3D column)
		{
			if (index == 0)
			{
				column.X = M00;
				column.Y = M10;
				column.Z = M20;
			}
			else if (index == 1)
			{
				column.X = M01;
				column.Y = M11;
				column.Z = M21;
			}
			else
			{
				column.X = M02;
				column.Y = M12;
				column.Z = M22;
			}
		}
		/// <summary>
		/// Transposes first, undoing the transpose applied on the way in, then passes the nine
		/// entries in row-major field order to the Geometry.Matrix3 constructor.
		/// </summary>
		public Geometry.Matrix3 ToMatrix()
		{
			return this.Transposed().CreateMatrix();
		}
		/// <summary>
		/// Works on the transpose, so the entries CreateQuaternion reads are laid out as they were
		/// in the Geometry matrix.
		/// </summary>
		public Geometry.DoubleQuaternion ToQuaternion()
		{
			return this.Transposed().CreateQuaternion();
		}
		/// <summary>
		/// Same fallback as GetColumn: any index but 0 or 1 reads row 2.
		/// </summary>
		public Geometry.Vector3D GetRow(int index)
		{
			if (index == 0)
			{
				return new Geometry.Vector3D(M00, M01, M02);
			}
			if (index == 1)
			{
				return new Geometry.Vector3D(M10, M11, M12);
			}
			return new Geometry.Vector3D(M20, M21, M22);
		}
		/// <summary>
		/// Overwrites all nine entries of this existing instance; the arrangement matches the
		/// constructor with the same parameters.
		/// </summary>
		public void SetFromVectors(Geometry.Vector3D first, Geometry.Vector3D second, Geometry.Vector3D third, bool asColumns)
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
		/// Builds the adjugate, the transposed cofactor matrix, then gets the determinant as row 0
		/// dotted with adjugate column 0, reusing those cofactors. For Diagonal(2, 4, 8) the
		/// adjugate is diag(32, 16, 8), the determinant is 2·32 = 64, and the result is diag(0.5,
		/// 0.25, 0.125).
		/// </summary>
		public Matrix3 Inverse()
		{
			Matrix3 result = new Matrix3();
			result.M00 = M11 * M22 - M12 * M21;
			result.M01 = M02 * M21 - M01 * M22;
			result.M02 = M01 * M12 - M02 * M11;
			result.M10 = M12 * M20 - M10 * M22;
			result.M11 = M00 * M22 - M02 * M20;
			result.M12 = M02 * M10 - M00 * M12;
			result.M20 = M10 * M21 - M11 * M20;
			result.M21 = M01 * M20 - M00 * M21;
			result.M22 = M00 * M11 - M01 * M10;
			double determinant = M00 * result.M00 + M01 * result.M10 + M02 * result.M20;
			// A near-singular matrix yields the zero matrix rather than an exception or
			// infinities, so callers that need to detect singularity must check for an all-zero
			// result.
			if (Scheduling.MathUtil.Abs(determinant) <= 1.192092896E-12)
			{
				return Zero();
			}
			// Goes through operator /, which allocates a new matrix; the determinant passed the
			// threshold above, so it is nonzero and the double.MaxValue branch does not apply.
			result /= determinant;
			return result;
		}
		public static Matrix3 Diagonal(double x, double y, double z)
		{
			Matrix3 result = new Matrix3();
			result.M00 = x;
			result.M01 = 0.0;
			result.M02 = 0.0;
			result.M10 = 0.0;
			result.M11 = y;
			result.M12 = 0.0;
			result.M20 = 0.0;
			result.M21 = 0.0;
			result.M22 = z;
			return result;
		}
		public static Matrix3 Identity()
		{
			Matrix3 result = new Matrix3();
			result.M00 = 1.0;
			result.M01 = 0.0;
			result.M02 = 0.0;
			result.M10 = 0.0;
			result.M11 = 1.0;
			result.M12 = 0.0;
			result.M20 = 0.0;
			result.M21 = 0.0;
			result.M22 = 1.0;
			return result;
		}
		/// <summary>
		/// Entry (i, j) is left[i]·right[j], that is, left times right transposed. Left (1, 2, 0)
		/// and right (0, 0, 3) give M02 = 3 and M12 = 6, with every other entry zero.
		/// </summary>
		public static Matrix3 OuterProduct(Geometry.Vector3D left, Geometry.Vector3D right)
		{
			Matrix3 result = new Matrix3();
			result.M00 = left.X * right.X;
			result.M01 = left.X * right.Y;
			result.M02 = left.X * right.Z;
			result.M10 = left.Y * right.X;
			result.M11 = left.Y * right.Y;
			result.M12 = left.Y * right.Z;
			result.M20 = left.Z * right.X;
			result.M21 = left.Z * right.Y;
			result.M22 = left.Z * right.Z;
			return result;
		}
		public static Matrix3 Zero()
		{
			Matrix3 result = new Matrix3();
			result.M00 = 0.0;
			result.M01 = 0.0;
			result.M02 = 0.0;
			result.M10 = 0.0;
			result.M11 = 0.0;
			result.M12 = 0.0;
			result.M20 = 0.0;
			result.M21 = 0.0;
			result.M22 = 0.0;
			return result;
		}
		/// <summary>
		/// Standard row-by-column product. result must be a different object from left and right,
		/// because entries are written before later entries read the same fields: with result ==
		/// left, M00 is overwritten before M01 reads left.M00.
		/// </summary>
		public static void Multiply(ref Matrix3 left, ref Matrix3 right, ref Matrix3 result)
		{
			result.M00 = left.M00 * right.M00;
			result.M00 += left.M01 * right.M10;
			result.M00 += left.M02 * right.M20;
			result.M01 = left.M00 * right.M01;
			result.M01 += left.M01 * right.M11;
			result.M01 += left.M02 * right.M21;
			result.M02 = left.M00 * right.M02;
			result.M02 += left.M01 * right.M12;
			result.M02 += left.M02 * right.M22;
			result.M10 = left.M10 * right.M00;
			result.M10 += left.M11 * right.M10;
			result.M10 += left.M12 * right.M20;
			result.M11 = left.M10 * right.M01;
			result.M11 += left.M11 * right.M11;
			result.M11 += left.M12 * right.M21;
			result.M12 = left.M10 * right.M02;
			result.M12 += left.M11 * right.M12;
			result.M12 += left.M12 * right.M22;
			result.M20 = left.M20 * right.M00;
			result.M20 += left.M21 * right.M10;
			result.M20 += left.M22 * right.M20;
			result.M21 = left.M20 * right.M01;
			result.M21 += left.M21 * right.M11;
			result.M21 += left.M22 * right.M21;
			result.M22 = left.M20 * right.M02;
			result.M22 += left.M21 * right.M12;
			result.M22 += left.M22 * right.M22;
		}
		/// <summary>
		/// Works entry by entry, so result may be the same object as matrix.
		/// </summary>
		public static void ScaleInto(ref Matrix3 matrix, double factor, ref Matrix3 result)
		{
			result.M00 = matrix.M00 * factor;
			result.M01 = matrix.M01 * factor;
			result.M02 = matrix.M02 * factor;
			result.M10 = matrix.M10 * factor;
			result.M11 = matrix.M11 * factor;
			result.M12 = matrix.M12 * factor;
			result.M20 = matrix.M20 * factor;
			result.M21 = matrix.M21 * factor;
			result.M22 = matrix.M22 * factor;
		}
		/// <summary>
		/// Treats vector as a column vector; each result component is one matrix row dotted with
		/// vector.
		/// </summary>
		public static void TransformVector(ref Matrix3 matrix, ref Geometry.Vector3D vector, out Geometry.Vector3D result)
		{
			result.X = matrix.M00 * vector.X + matrix.M01 * vector.Y + matrix.M02 * vector.Z;
			result.Y = matrix.M10 * vector.X + matrix.M11 * vector.Y + matrix.M12 * vector.Z;
			result.Z = matrix.M20 * vector.X + matrix.M21 * vector.Y + matrix.M22 * vector.Z;
		}
		/// <summary>
		/// Works entry by entry, so negating in place by passing the same object twice works.
		/// </summary>
		public static void NegateInto(ref Matrix3 matrix, ref Matrix3 result)
		{
			result.M00 = -matrix.M00;
			result.M01 = -matrix.M01;
			result.M02 = -matrix.M02;
			result.M10 = -matrix.M10;
			result.M11 = -matrix.M11;
			result.M12 = -matrix.M12;
			result.M20 = -matrix.M20;
			result.M21 = -matrix.M21;
			result.M22 = -matrix.M22;
		}
		/// <summary>
		/// Gram–Schmidt on the columns, in place. It normalizes column 0, removes column 0's
		/// component from column 1 and normalizes that, then removes the components along both new
		/// columns from column 2 and normalizes it. Column 0 keeps its direction, so the result
		/// depends on column order.
		/// </summary>
		public void Orthonormalize()
		{
			double invLength = Scheduling.MathUtil.InverseSqrt(M00 * M00 + M10 * M10 + M20 * M20);
			M00 *= invLength;
			M10 *= invLength;
			M20 *= invLength;
			double dot = M00 * M01 + M10 * M11 + M20 * M21;
			M01 -= dot * M00;
			M11 -= dot * M10;
			M21 -= dot * M20;
			invLength = Scheduling.MathUtil.InverseSqrt(M01 * M01 + M11 * M11 + M21 * M21);
			M01 *= invLength;
			M11 *= invLength;
			M21 *= invLength;
			// Both projections onto column 2 are taken before column 2 changes, and dot is
			// recomputed because its earlier value belonged to column 1.
			double secondDot = M01 * M02 + M11 * M12 + M21 * M22;
			dot = M00 * M02 + M10 * M12 + M20 * M22;
			M02 -= dot * M00 + secondDot * M01;
			M12 -= dot * M10 + secondDot * M11;
			M22 -= dot * M20 + secondDot * M21;
			invLength = Scheduling.MathUtil.InverseSqrt(M02 * M02 + M12 * M12 + M22 * M22);
			M02 *= invLength;
			M12 *= invLength;
			M22 *= invLength;
		}
		/// <summary>
		/// Any index but 0 or 1 writes column 2.
		/// </summary>
		public void SetColumn(int index, Geometry.Vector3D column)
		{
			if (index == 0)
			{
				M00 = column.X;
				M10 = column.Y;
				M20 = column.Z;
			}
			else if (index == 1)
			{
				M01 = column.X;
				M11 = column.Y;
				M21 = column.Z;
			}
			else
			{
				M02 = column.X;
				M12 = column.Y;
				M22 = column.Z;
			}
		}
		/// <summary>
		/// Copies the values into this existing instance; other is not kept or referenced
		/// afterwards.
		/// </summary>
		public void CopyFrom(Matrix3 other)
		{
			M00 = other.M00;
			M01 = other.M01;
			M02 = other.M02;
			M10 = other.M10;
			M11 = other.M11;
			M12 = other.M12;
			M20 = other.M20;
			M21 = other.M21;
			M22 = other.M22;
		}
		/// <summary>
		/// Copies matrix transposed, reading its fields directly rather than through GetRow.
		/// </summary>
		public void SetFromMatrix(Geometry.Matrix3 matrix)
		{
			M00 = matrix.M00;
			M01 = matrix.M10;
			M02 = matrix.M20;
			M10 = matrix.M01;
			M11 = matrix.M11;
			M12 = matrix.M21;
			M20 = matrix.M02;
			M21 = matrix.M12;
			M22 = matrix.M22;
		}
		/// <summary>
		/// Reuses this instance; the conversion path is the same as FromUnityQuaternion.
		/// </summary>
		public void SetFromQuaternion(Quaternion rotation)
		{
			Geometry.Matrix3 matrix = Geometry.Matrix3.FromRotationViaRef(new Geometry.DoubleQuaternion(rotation));
			SetFromVectors(matrix.GetRow(0), matrix.GetRow(1), matrix.GetRow(2), true);
		}
		/// <summary>
		/// Any index but 0 or 1 writes row 2.
		/// </summary>
		public void SetRow(int index, Geometry.Vector3D row)
		{
			if (index == 0)
			{
				M00 = row.X;
				M01 = row.Y;
				M02 = row.Z;
			}
			else if (index == 1)
			{
				M10 = row.X;
				M11 = row.Y;
				M12 = row.Z;
			}
			else
			{
				M20 = row.X;
				M21 = row.Y;
				M22 = row.Z;
			}
		}
		/// <summary>
		/// Works entry by entry, so result may be the same object as either input.
		/// </summary>
		public static void Subtract(ref Matrix3 left, ref Matrix3 right, ref Matrix3 result)
		{
			result.M00 = left.M00 - right.M00;
			result.M01 = left.M01 - right.M01;
			result.M02 = left.M02 - right.M02;
			result.M10 = left.M10 - right.M10;
			result.M11 = left.M11 - right.M11;
			result.M12 = left.M12 - right.M12;
			result.M20 = left.M20 - right.M20;
			result.M21 = left.M21 - right.M21;
			result.M22 = left.M22 - right.M22;
		}
		/// <summary>
		/// Recovers the angle from the trace, since a rotation matrix has trace = 1 + 2·cos(angle).
		/// For the FromAxisAngle example about (0, 0, 1) with cos 0, trace = 1 and cos = 0, and the
		/// differences below are 0, 0 and 2, which normalize to the axis (0, 0, 1).
		/// </summary>
		public void ToAxisAngle(out Geometry.Vector3D axis, out double angle)
		{
			axis = default(Geometry.Vector3D);
			double trace = M00 + M11 + M22;
			double cos = 0.5 * (trace - 1.0);
			angle = Scheduling.MathUtil.Acos(cos);
			// An angle of 0 carries no axis information, so the else branch reports the x axis.
			if (angle > 0.0)
			{
				// Below a half turn, the antisymmetric differences M21−M12, M02−M20 and M10−M01
				// are proportional to the axis and are normalized. At a half turn those
				// differences vanish, so the branches below work from the diagonal instead. The
				// component for the largest diagonal entry is 0.5·sqrt(1 + 2·Mii − trace), which
				// keeps the later divisor as large as possible.
				if (angle < 3.1415926535)
				{
					axis.A(0, M21 - M12);
					axis.A(1, M02 - M20);
					axis.A(2, M10 - M01);
					axis.Normalize();
				}
				else if (M00 >= M11)
				{
					if (M00 >= M22)
					{
						axis.A(0, 0.5 * Scheduling.MathUtil.Sqrt(M00 - M11 - M22 + 1.0));
						// At a half turn M01 = 2·x·y, so multiplying by 0.5/x leaves y; the same
						// holds for M02 and z.
						double halfInverse = 0.5 / axis.A(0);
						axis.A(1, halfInverse * M01);
						axis.A(2, halfInverse * M02);
					}
					else
					{
						axis.A(2, 0.5 * Scheduling.MathUtil.Sqrt(M22 - M00 - M11 + 1.0));
						double halfInverse = 0.5 / axis.A(2);
						axis.A(0, halfInverse * M02);
						axis.A(1, halfInverse * M12);
					}
				}
				else if (M11 >= M22)
				{
					axis.A(1, 0.5 * Scheduling.MathUtil.Sqrt(M11 - M00 - M22 + 1.0));
					double halfInverse = 0.5 / axis.A(1);
					axis.A(0, halfInverse * M01);
					axis.A(2, halfInverse * M12);
				}
				else
				{
					axis.A(2, 0.5 * Scheduling.MathUtil.Sqrt(M22 - M00 - M11 + 1.0));
					double halfInverse = 0.5 / axis.A(2);
					axis.A(0, halfInverse * M02);
					axis.A(1, halfInverse * M12);
				}
			}
			else
			{
				axis.A(0, 1.0);
				axis.A(1, 0.0);
				axis.A(2, 0.0);
			}
		}
		/// <summary>
		/// result must be a different object from matrix. result.M01 is written from matrix.M10
		/// before result.M10 reads matrix.M01, so transposing in place would copy M10 into both
		/// slots.
		/// </summary>
		public static void Transpose(ref Matrix3 matrix, ref Matrix3 result)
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
		/// Allocates a new matrix and leaves this one unchanged.
		/// </summary>
		public Matrix3 Transposed()
		{
			Matrix3 result = new Matrix3();
			result.M00 = M00;
			result.M01 = M10;
			result.M02 = M20;
			result.M10 = M01;
			result.M11 = M11;
			result.M12 = M21;
			result.M20 = M02;
			result.M21 = M12;
			result.M22 = M22;
			return result;
		}
		private Geometry.Matrix3 CreateMatrix()
		{
			return new Geometry.Matrix3(M00, M01, M02, M10, M11, M12, M20, M21, M22);
		}
		/// <summary>
		/// Uses the trace when it is positive, otherwise the largest diagonal entry, so the
		/// square-root argument is at least 1 and the divisor stays away from zero. For the
		/// identity, trace = 3 and root = 2, giving W = 1 and X = Y = Z = 0. A tie between M11 and
		/// M22 falls to the Z branch.
		/// </summary>
		private Geometry.DoubleQuaternion CreateQuaternion()
		{
			Geometry.DoubleQuaternion result;
			result = default(Geometry.DoubleQuaternion);
			double trace = M00 + M11 + M22;
			if (trace > 0.0)
			{
				double root = Scheduling.MathUtil.Sqrt(trace + 1.0);
				result.W = root * 0.5;
				root = 0.5 / root;
				result.X = (M12 - M21) * root;
				result.Y = (M20 - M02) * root;
				result.Z = (M01 - M10) * root;
			}
			else if (M00 >= M11 && M00 >= M22)
			{
				double rootX = Scheduling.MathUtil.Sqrt(1.0 + M00 - M11 - M22);
				double halfInverseX = 0.5 / rootX;
				result.X = 0.5 * rootX;
				result.Y = (M01 + M10) * halfInverseX;
				result.Z = (M02 + M20) * halfInverseX;
				result.W = (M12 - M21) * halfInverseX;
			}
			else if (M11 > M22)
			{
				double rootY = Scheduling.MathUtil.Sqrt(1.0 + M11 - M00 - M22);
				double halfInverseY = 0.5 / rootY;
				result.X = (M10 + M01) * halfInverseY;
				result.Y = 0.5 * rootY;
				result.Z = (M21 + M12) * halfInverseY;
				result.W = (M20 - M02) * halfInverseY;
			}
			else
			{
				double rootZ = Scheduling.MathUtil.Sqrt(1.0 + M22 - M00 - M11);
				double halfInverseZ = 0.5 / rootZ;
				result.X = (M20 + M02) * halfInverseZ;
				result.Y = (M21 + M12) * halfInverseZ;
				result.Z = 0.5 * rootZ;
				result.W = (M01 - M10) * halfInverseZ;
			}
			return result;
		}
		/// <summary>
		/// Allocates a new result; the arithmetic is the same as Add.
		/// </summary>
		public static Matrix3 operator +(Matrix3 left, Matrix3 right)
		{
			Matrix3 result = new Matrix3();
			result.M00 = left.M00 + right.M00;
			result.M01 = left.M01 + right.M01;
			result.M02 = left.M02 + right.M02;
			result.M10 = left.M10 + right.M10;
			result.M11 = left.M11 + right.M11;
			result.M12 = left.M12 + right.M12;
			result.M20 = left.M20 + right.M20;
			result.M21 = left.M21 + right.M21;
			result.M22 = left.M22 + right.M22;
			return result;
		}
		/// <summary>
		/// Multiplies by the reciprocal. A divisor of exactly 0 fills every entry with
		/// double.MaxValue instead of producing infinities or NaN.
		/// </summary>
		public static Matrix3 operator /(Matrix3 matrix, double divisor)
		{
			Matrix3 result = new Matrix3();
			if (divisor != 0.0)
			{
				double inverse = 1.0 / divisor;
				result.M00 = matrix.M00 * inverse;
				result.M01 = matrix.M01 * inverse;
				result.M02 = matrix.M02 * inverse;
				result.M10 = matrix.M10 * inverse;
				result.M11 = matrix.M11 * inverse;
				result.M12 = matrix.M12 * inverse;
				result.M20 = matrix.M20 * inverse;
				result.M21 = matrix.M21 * inverse;
				result.M22 = matrix.M22 * inverse;
			}
			else
			{
				result.M00 = double.MaxValue;
				result.M01 = double.MaxValue;
				result.M02 = double.MaxValue;
				result.M10 = double.MaxValue;
				result.M11 = double.MaxValue;
				result.M12 = double.MaxValue;
				result.M20 = double.MaxValue;
				result.M21 = double.MaxValue;
				result.M22 = double.MaxValue;
			}
			return result;
		}
		/// <summary>
		/// The result is always a new object, so Multiply's no-aliasing rule holds even for m * m.
		/// </summary>
		public static Matrix3 operator *(Matrix3 left, Matrix3 right)
		{
			Matrix3 result = new Matrix3();
			Multiply(ref left, ref right, ref result);
			return result;
		}
		public static Matrix3 operator *(Matrix3 matrix, double factor)
		{
			Matrix3 result = new Matrix3();
			ScaleInto(ref matrix, factor, ref result);
			return result;
		}
		/// <summary>
		/// Matrix times column vector, as in TransformVector.
		/// </summary>
		public static Geometry.Vector3D operator *(Matrix3 matrix, Geometry.Vector3D vector)
		{
			Geometry.Vector3D result;
			TransformVector(ref matrix, ref vector, out result);
			return result;
		}
		public static Matrix3 operator -(Matrix3 left, Matrix3 right)
		{
			Matrix3 result = new Matrix3();
			result.M00 = left.M00 - right.M00;
			result.M01 = left.M01 - right.M01;
			result.M02 = left.M02 - right.M02;
			result.M10 = left.M10 - right.M10;
			result.M11 = left.M11 - right.M11;
			result.M12 = left.M12 - right.M12;
			result.M20 = left.M20 - right.M20;
			result.M21 = left.M21 - right.M21;
			result.M22 = left.M22 - right.M22;
			return result;
		}
		public static Matrix3 operator -(Matrix3 matrix)
		{
			Matrix3 result = new Matrix3();
			NegateInto(ref matrix, ref result);
			return result;
		}
	}
}
