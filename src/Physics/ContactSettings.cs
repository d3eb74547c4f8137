/*
 * Plain holder of contact tuning values whose defaults come from the field initializers; both
 * bounds start at the zero vector.
 */
using Geometry;

namespace Physics
{
    public class ContactSettings
    {
        public float MaxDistance = 6f;

        public float Friction = 0.3f;

        public float Slop = 0.1f;

        public float Bias = -0.2f;

        public Vector3D MinBounds = Vector3D.Zero;

        public Vector3D MaxBounds = Vector3D.Zero;

        public float Margin = 1.8f;

        public ContactSettings()
        {
        }
    }
}
