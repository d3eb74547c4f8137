/*
 * Holds rotation quaternions and turns a PhysTransform back into one, the reverse of
 * PhysTransform.A. For a unit quaternion q, A(PhysTransform.A(q)) gives q or -q, which is the same
 * rotation.
 */
namespace SpatialGrid
{
    using System;

    /// <summary>
    /// A rotation quaternion of the physics engine (x = aCv, y = aCW, z = aCw, w = aCX).
    /// </summary>
    public struct dS
    {
        public double aCv;
        public double aCW;
        public double aCw;
        public double aCX;

        public dS(double x, double y, double z, double w)
        {
            this.aCv = x;
            this.aCW = y;
            this.aCw = z;
            this.aCX = w;
        }

        /// <summary>The quaternion of a rotation matrix.</summary>
        public static dS A(PhysTransform m)
        {
            double trace = m.aCC + m.aCE + m.aCG;
            // Each branch divides by a root built from the largest of w, x, y and z, so for a
            // rotation matrix the root is at least 1. The identity has trace 3, which gives root
            // 2, scale 0.25 and (0,0,0,1).
            if (trace > 0.0)
            {
                double root = Math.Sqrt(trace + 1.0);
                double scale = 0.5 / root;
                return new dS((m.aCe - m.aCf) * scale, (m.aCF - m.aCD) * scale, (m.aCc - m.aCd) * scale, root * 0.5);
            }
            // With trace ≤ 0, the largest diagonal entry marks the largest of x, y and z; in this
            // branch 4x² = 1 + aCC - aCE - aCG.
            if (m.aCC >= m.aCE && m.aCC >= m.aCG)
            {
                double root = Math.Sqrt(1.0 + m.aCC - m.aCE - m.aCG);
                double scale = 0.5 / root;
                return new dS(0.5 * root, (m.aCc + m.aCd) * scale, (m.aCD + m.aCF) * scale, (m.aCe - m.aCf) * scale);
            }
            if (m.aCE > m.aCG)
            {
                double root = Math.Sqrt(1.0 + m.aCE - m.aCC - m.aCG);
                double scale = 0.5 / root;
                return new dS((m.aCd + m.aCc) * scale, 0.5 * root, (m.aCf + m.aCe) * scale, (m.aCF - m.aCD) * scale);
            }
            double rootZ = Math.Sqrt(1.0 + m.aCG - m.aCC - m.aCE);
            double scaleZ = 0.5 / rootZ;
            return new dS((m.aCF + m.aCD) * scaleZ, (m.aCf + m.aCe) * scaleZ, 0.5 * rootZ, (m.aCc - m.aCd) * scaleZ);
        }
    }
}
