using Geometry;

namespace Physics
{
    /// <summary>
    /// The axis about which flat (2D) shapes turn: they lie on the ground, so they turn about the up axis.
    /// </summary>
    public static class Bcl
    {
        /// <summary>
        /// The angle is ignored, and every call returns the up axis.
        /// </summary>
        public static Vector3D A(double angle)
        {
            return Vector3D.UnitY;
        }
    }
}
