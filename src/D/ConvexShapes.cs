/*
 * Support mappings for simple convex shapes: for a given direction, each SweepShape subclass
 * returns one of its points lying farthest along that direction. Each result comes only from
 * fields set in the constructor, so the shapes keep no state between calls.
 */
using System.Collections.Generic;
using CollisionDetection;
using SpatialGrid;

namespace D
{
    /// <summary>A point.</summary>
    public class DQ : SweepShape
    {
        private readonly PhysVector point;

        public DQ(PhysVector point)
        {
            this.point = point;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            // The direction is ignored, because a single point is its own farthest point in every
            // direction.
            result = this.point;
        }
    }

    /// <summary>A sphere (in the plane, a circle) about the origin.</summary>
    public class DV : SweepShape
    {
        private readonly double radius;

        public DV(double radius)
        {
            this.radius = radius;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            // The result has length radius and points along the direction: a radius of 2 and a
            // direction of (0,0,5) give (0,0,2).
            result = direction.Normalized() * this.radius;
        }
    }

    /// <summary>A rectangle on the ground plane about the origin: width along x, height along z.</summary>
    public class DT : SweepShape
    {
        private readonly double halfWidth;

        private readonly double halfHeight;

        public DT(double width, double height)
        {
            this.halfWidth = width * 0.5;
            this.halfHeight = height * 0.5;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            // Each half extent takes the sign of its component, and a zero component counts as
            // positive. Width 4 and height 2 give halves of 2 and 1, so a negative aCZ with a
            // positive acA yields (-2, 0, 1).
            result = new PhysVector(direction.aCZ < 0.0 ? -this.halfWidth : this.halfWidth, 0.0, direction.acA < 0.0 ? -this.halfHeight : this.halfHeight);
        }
    }

    /// <summary>A segment along the up axis, from height start to height end.</summary>
    public class Dq : SweepShape
    {
        private readonly double start;

        private readonly double end;

        public Dq(double start, double end)
        {
            this.start = start;
            this.end = end;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            // The end on the side the direction points to is returned, and ties go to end. With
            // start 0, end 2 and an aCz of -1 the product is -2, so start 0 is returned.
            result = new PhysVector(0.0, (direction.aCz * (this.end - this.start) >= 0.0) ? this.end : this.start, 0.0);
        }
    }

    /// <summary>The convex hull of points.</summary>
    public class Ds : SweepShape
    {
        private readonly List<PhysVector> points;

        public Ds(List<PhysVector> points)
        {
            this.points = points;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            // The search is seeded with the first point, so an empty list throws
            // ArgumentOutOfRangeException.
            result = this.points[0];
            double best = result.Dot(direction);
            foreach (PhysVector point in this.points)
            {
                double distance = point.Dot(direction);
                // Strictly greater keeps the earliest of equally far points, and visiting
                // points[0] again changes nothing.
                if (distance > best)
                {
                    best = distance;
                    result = point;
                }
            }
        }
    }
}
