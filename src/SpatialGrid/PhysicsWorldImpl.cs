/*
 * Answers ray casts by testing every registered body in turn, with the ray treated as the segment
 * from start to start + dir. CastConvex checks the whole segment with SweepTest.A, then bisects
 * the segment's length to find the smallest fraction still reported as touching. For a MultiShape,
 * Cast first moves the ray into the body's frame and bounds it with a box. It then casts once for
 * each index below the count that parts.A returns for that box, keeping the lowest fraction.
 */
namespace SpatialGrid
{
    using CollisionDetection;

    /// <summary>
    /// The collision system that tests a ray against every body: the ray, as a segment, is shortened by halves until
    /// it only just meets the shape.
    /// </summary>
    public class PhysicsWorldImpl : PhysicsWorld
    {
        private class RaySegment : SweepShape
        {
            public PhysVector End;

            /// <summary>
            /// Gives the support point of the segment from the origin to End: End when it lies
            /// ahead along direction, otherwise the origin. With End = (2,0,0), direction (1,0,0)
            /// gives End, while (-1,0,0) or (0,1,0) gives the origin.
            /// </summary>
            public override void SupportMapping(ref PhysVector direction, out PhysVector result)
            {
                result = (this.End.Dot(direction) > 0.0) ? this.End : new PhysVector(0.0, 0.0, 0.0);
            }
        }

        public override bool A(PhysVector start, PhysVector dir, RaycastFilter filter, out ColliderShape body, out PhysVector normal, out double fraction, bool closest)
        {
            body = null;
            normal = new PhysVector(0.0, 0.0, 0.0);
            fraction = double.MaxValue;
            foreach (ColliderShape candidate in this.Bodies)
            {
                if (candidate.i())
                {
                    continue;
                }
                double hitFraction;
                PhysVector hitNormal;
                // The filter is asked only about hits nearer than the best one accepted so far,
                // and a refused hit leaves that best unchanged. Without closest, the first
                // accepted hit ends the search, even if a later body is nearer.
                if (Cast(candidate, start, dir, out hitFraction, out hitNormal) && hitFraction < fraction && (filter == null || filter(candidate, hitNormal, hitFraction)))
                {
                    body = candidate;
                    normal = hitNormal;
                    fraction = hitFraction;
                    if (!closest)
                    {
                        break;
                    }
                }
            }
            // When nothing is hit, body stays null and fraction stays double.MaxValue.
            return body != null;
        }

        private static bool Cast(ColliderShape body, PhysVector start, PhysVector dir, out double fraction, out PhysVector normal)
        {
            fraction = double.MaxValue;
            normal = new PhysVector(0.0, 0.0, 0.0);
            SweepShape shape = body.d();
            PhysTransform orientation = body.h();
            PhysVector position = body.H();
            MultiShape parts = shape as MultiShape;
            if (parts == null)
            {
                return CastConvex(shape, ref orientation, ref position, start, dir, out fraction, out normal);
            }
            parts = parts.D();
            // The transpose undoes the body's rotation, so from and to end up in the body's own
            // frame, which is where the box around the ray is built.
            PhysTransform inverse = PhysTransform.a(orientation);
            PhysVector from = start - position;
            PhysVector to = from + dir;
            PhysVector.A(ref from, ref inverse, out from);
            PhysVector.A(ref to, ref inverse, out to);
            TriangleBuffer box = TriangleBuffer.a(new PhysVector[] { from, to });
            int count = parts.A(ref box);
            for (int i = 0; i < count; i++)
            {
                parts.A(i);
                double partFraction;
                PhysVector partNormal;
                if (CastConvex(parts, ref orientation, ref position, start, dir, out partFraction, out partNormal) && partFraction < fraction)
                {
                    fraction = partFraction;
                    normal = partNormal;
                }
            }
            parts.d();
            // When the count is zero or no index hits, fraction stays double.MaxValue and the
            // result is false.
            return fraction <= 1.0;
        }

        private static bool CastConvex(SweepShape shape, ref PhysTransform orientation, ref PhysVector position, PhysVector start, PhysVector dir, out double fraction, out PhysVector normal)
        {
            RaySegment ray = new RaySegment();
            PhysTransform identity = PhysTransform.aCH;
            PhysVector point;
            double depth;
            ray.End = dir;
            fraction = 1.0;
            if (!SweepTest.A(shape, ray, ref orientation, ref identity, ref position, ref start, out point, out normal, out depth))
            {
                return false;
            }
            double low = 0.0;
            // Each pass halves the interval between low, which misses, and fraction, which hits;
            // after 40 passes the interval is 2^-40 ≈ 9.1e-13 of the ray. Example with contact at
            // 0.3: 0.5 hits, 0.25 misses, 0.375 hits, 0.3125 hits, and so on toward 0.3 from
            // above.
            for (int i = 0; i < 40; i++)
            {
                double middle = (low + fraction) * 0.5;
                ray.End = dir * middle;
                PhysVector middleNormal;
                if (SweepTest.A(shape, ray, ref orientation, ref identity, ref position, ref start, out point, out middleNormal, out depth))
                {
                    fraction = middle;
                    normal = middleNormal;
                }
                else
                {
                    low = middle;
                }
            }
            normal = normal.Normalized();
            // Turns the normal to face against the ray, so its dot product with dir is never
            // positive.
            if (normal.Dot(dir) > 0.0)
            {
                normal = PhysVector.A(normal);
            }
            return true;
        }
    }
}
