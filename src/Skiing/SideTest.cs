/*
 * Represents a 2D line as the points p with Normal·p equal to Offset, and reports which side of it
 * a point lies on.
 */
namespace Skiing
{
    using Geometry;

    public class SideTest
    {
        public double Offset;
        public Vector2d Normal;

        public SideTest(SideTest other)
        {
            this.Normal = other.Normal;
            this.Offset = other.Offset;
        }

        public SideTest(Vector2d normal, double offset)
        {
            this.Normal = normal;
            this.Offset = offset;
        }

        public SideTest(Vector2d normal, Vector2d point)
        {
            this.Normal = normal;
            this.Offset = Vector2d.Dot(normal, point);
        }

        /// <summary>
        /// The result is scaled by the normal's length, so it is a true distance only for a unit
        /// normal. Example: normal (0,1), offset 2 and point (5,3) give 1.
        /// </summary>
        public double SignedDistance(Vector2d point)
        {
            return (Vector2d.Dot(this.Normal, point) - this.Offset);
        }

        public int SideOf(Vector2d point)
        {
            double distance = this.SignedDistance(point);
            if (distance < 0.0)
            {
                return -1;
            }
            if (distance > 0.0)
            {
                return 1;
            }
            return 0;
        }
    }
}
