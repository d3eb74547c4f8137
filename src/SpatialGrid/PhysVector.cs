/*
 * Holds three-component double vectors with the arithmetic the collision code uses: dot, length,
 * normalizing, cross product, difference, negation, and multiplying a row vector by a
 * PhysTransform. The ref/out forms b and A write into a result variable; the operators either wrap
 * them or build new values.
 */
namespace SpatialGrid
{
    using System;

    /// <summary>
    /// A vector of the physics engine (x = aCZ, y = aCz, z = acA).
    /// </summary>
    public struct PhysVector
    {
        public double aCZ;
        public double aCz;
        public double acA;

        public PhysVector(double x, double y, double z)
        {
            this.aCZ = x;
            this.aCz = y;
            this.acA = z;
        }

        public double Dot(PhysVector other)
        {
            return this.aCZ * other.aCZ + this.aCz * other.aCz + this.acA * other.acA;
        }

        public double Length()
        {
            return Math.Sqrt(this.Dot(this));
        }

        public PhysVector Normalized()
        {
            double length = this.Length();
            // Vectors shorter than 1E-12, the zero vector included, come back unchanged instead of
            // being divided by a near-zero length, so the result is not always of unit length.
            return (length > 1E-12) ? this * (1.0 / length) : this;
        }

        /// <summary>The cross product.</summary>
        public static PhysVector c(PhysVector first, PhysVector second)
        {
            // Right-handed: c((1,0,0), (0,1,0)) gives (0,0,1), and swapping the arguments negates
            // the result.
            return new PhysVector(first.aCz * second.acA - first.acA * second.aCz, first.acA * second.aCZ - first.aCZ * second.acA, first.aCZ * second.aCz - first.aCz * second.aCZ);
        }

        /// <summary>Subtracts the second vector from the first.</summary>
        public static void b(ref PhysVector first, ref PhysVector second, out PhysVector result)
        {
            result = new PhysVector(first.aCZ - second.aCZ, first.aCz - second.aCz, first.acA - second.acA);
        }

        /// <summary>Transforms the (row) vector by the matrix.</summary>
        public static void A(ref PhysVector vector, ref PhysTransform matrix, out PhysVector result)
        {
            // All three components are computed before result is written, so the same variable may
            // be passed as vector and result, as Cast does when it moves the ray into a body's
            // frame.
            result = new PhysVector(vector.aCZ * matrix.aCC + vector.aCz * matrix.aCd + vector.acA * matrix.aCF,
                                    vector.aCZ * matrix.aCc + vector.aCz * matrix.aCE + vector.acA * matrix.aCf,
                                    vector.aCZ * matrix.aCD + vector.aCz * matrix.aCe + vector.acA * matrix.aCG);
        }

        /// <summary>The negated vector.</summary>
        public static PhysVector A(PhysVector vector)
        {
            return new PhysVector(-vector.aCZ, -vector.aCz, -vector.acA);
        }

        public static PhysVector operator +(PhysVector first, PhysVector second)
        {
            return new PhysVector(first.aCZ + second.aCZ, first.aCz + second.aCz, first.acA + second.acA);
        }

        public static PhysVector operator -(PhysVector first, PhysVector second)
        {
            PhysVector result;
            b(ref first, ref second, out result);
            return result;
        }

        public static PhysVector operator *(PhysVector vector, double factor)
        {
            return new PhysVector(vector.aCZ * factor, vector.aCz * factor, vector.acA * factor);
        }
    }
}
