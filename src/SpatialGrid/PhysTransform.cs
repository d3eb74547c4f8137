/*
 * Holds 3×3 rotation matrices that act on row vectors. PhysVector.A multiplies a vector from the
 * left, A(dS) builds a matrix from a quaternion, and dS.A turns a matrix back into one. Products
 * compose from left to right, so v·(L·R) applies L first. The transpose serves as the inverse only
 * because rotation matrices are orthonormal.
 */
namespace SpatialGrid
{
    /// <summary>
    /// An orientation matrix of the physics engine, rows (aCC aCc aCD) (aCd aCE aCe) (aCF aCf aCG); row vectors are multiplied from the left.
    /// </summary>
    public struct PhysTransform
    {
        /// <summary>
        /// Each row is the image of one axis: for the vector (1,0,0), PhysVector.A returns the
        /// first row (aCC, aCc, aCD).
        /// </summary>
        public double aCC, aCc, aCD;
        public double aCd, aCE, aCe;
        public double aCF, aCf, aCG;

        /// <summary>The identity.</summary>
        public static readonly PhysTransform aCH = new PhysTransform { aCC = 1.0, aCE = 1.0, aCG = 1.0 };

        /// <summary>The rotation matrix of a quaternion.</summary>
        public static PhysTransform A(dS rotation)
        {
            // Expands a unit quaternion into its matrix. Example: a quarter turn about z, with z =
            // w ≈ 0.7071, gives aCC = 0, aCc = 1, aCd = -1, aCE = 0 and aCG = 1, so (1,0,0) maps
            // to (0,1,0).
            double x = rotation.aCv, y = rotation.aCW, z = rotation.aCw, w = rotation.aCX;
            PhysTransform result;
            result.aCC = 1.0 - 2.0 * (y * y + z * z);
            result.aCc = 2.0 * (x * y + z * w);
            result.aCD = 2.0 * (z * x - y * w);
            result.aCd = 2.0 * (x * y - z * w);
            result.aCE = 1.0 - 2.0 * (z * z + x * x);
            result.aCe = 2.0 * (y * z + x * w);
            result.aCF = 2.0 * (z * x + y * w);
            result.aCf = 2.0 * (y * z - x * w);
            result.aCG = 1.0 - 2.0 * (y * y + x * x);
            return result;
        }

        /// <summary>The inverse of a rotation: its transpose.</summary>
        public static PhysTransform a(PhysTransform matrix)
        {
            return new PhysTransform { aCC = matrix.aCC, aCc = matrix.aCd, aCD = matrix.aCF, aCd = matrix.aCc, aCE = matrix.aCE, aCe = matrix.aCf, aCF = matrix.aCD, aCf = matrix.aCe, aCG = matrix.aCG };
        }

        /// <summary>
        /// Entry (r, c) is the dot product of left's row r with right's column c.
        /// </summary>
        public static PhysTransform operator *(PhysTransform left, PhysTransform right)
        {
            return new PhysTransform
            {
                aCC = left.aCC * right.aCC + left.aCc * right.aCd + left.aCD * right.aCF,
                aCc = left.aCC * right.aCc + left.aCc * right.aCE + left.aCD * right.aCf,
                aCD = left.aCC * right.aCD + left.aCc * right.aCe + left.aCD * right.aCG,
                aCd = left.aCd * right.aCC + left.aCE * right.aCd + left.aCe * right.aCF,
                aCE = left.aCd * right.aCc + left.aCE * right.aCE + left.aCe * right.aCf,
                aCe = left.aCd * right.aCD + left.aCE * right.aCe + left.aCe * right.aCG,
                aCF = left.aCF * right.aCC + left.aCf * right.aCd + left.aCG * right.aCF,
                aCf = left.aCF * right.aCc + left.aCf * right.aCE + left.aCG * right.aCf,
                aCG = left.aCF * right.aCD + left.aCf * right.aCe + left.aCG * right.aCG
            };
        }
    }
}
