/*
 * Tests two convex shapes, each placed in the world by an orientation and a position, for overlap
 * by Minkowski portal refinement on the difference of the second shape's points minus the first's.
 * Support gives a shape's world support point, and A builds every vertex from such a pair. A
 * starts from v0, the difference of the two centres, and searches for a portal of three vertices
 * v1, v2 and v3. It then refines the portal towards the surface. Each vertex keeps its two support
 * points, v11 and v12 for v1 and so on, so that the contact point can be rebuilt from them.
 */
namespace CollisionDetection
{
    using SpatialGrid;

    /// <summary>
    /// Collision of two convex shapes by Minkowski portal refinement: whether they meet and, if so, a contact point,
    /// the normal (from the first shape towards the second) and the depth of the overlap.
    /// </summary>
    public static class SweepTest
    {
        /// <summary>
        /// Counters are checked with "&gt;" before or after they are raised, so each phase can run
        /// 35 rounds before it gives up.
        /// </summary>
        private const int MaximumIterations = 34;
        /// <summary>
        /// Refinement stops once a new support point gains no more than this along the normal.
        /// </summary>
        private const double CollideEpsilon = 1E-6;

        /// <summary>
        /// Turns the world direction into the shape's space with the inverse orientation, takes the
        /// support point there, then turns it back and moves it by the position.
        /// </summary>
        private static void Support(SweepShape shape, ref PhysTransform orientation, ref PhysVector position, PhysVector direction, out PhysVector result)
        {
            PhysTransform inverse = PhysTransform.a(orientation);
            PhysVector local;
            PhysVector.A(ref direction, ref inverse, out local);
            PhysVector point;
            shape.SupportMapping(ref local, out point);
            PhysVector.A(ref point, ref orientation, out result);
            result = result + position;
        }

        public static bool A(SweepShape first, SweepShape second, ref PhysTransform firstOrientation, ref PhysTransform secondOrientation, ref PhysVector firstPosition, ref PhysVector secondPosition, out PhysVector point, out PhysVector normal, out double penetration)
        {
            point = new PhysVector(0.0, 0.0, 0.0);
            normal = point;
            penetration = 0.0;

            PhysVector v01, v02;
            first.SupportCenter(out v01);
            PhysVector.A(ref v01, ref firstOrientation, out v01);
            v01 = v01 + firstPosition;
            second.SupportCenter(out v02);
            PhysVector.A(ref v02, ref secondOrientation, out v02);
            v02 = v02 + secondPosition;
            PhysVector v0 = v02 - v01;
            // When the two centres nearly coincide, a squared distance under 1E-20, v0 is moved a
            // small step along x so that it can still serve as a search direction.
            if (v0.Dot(v0) < 1E-20)
            {
                v0 = new PhysVector(1E-5, 0.0, 0.0);
            }

            PhysVector v11, v12, v21, v22, v31, v32, v41, v42;
            normal = PhysVector.A(v0);
            Support(first, ref firstOrientation, ref firstPosition, v0, out v11);
            Support(second, ref secondOrientation, ref secondPosition, normal, out v12);
            PhysVector v1 = v12 - v11;
            // If the new vertex does not reach past the origin along the search direction, the
            // shapes are apart.
            if (v1.Dot(normal) <= 0.0)
            {
                return false;
            }

            normal = PhysVector.c(v1, v0);
            // When c of v1 and v0 is near zero, the answer is taken at once. The contact is the
            // midpoint of v11 and v12, the normal lies along v1 - v0, and the depth is v12 - v11
            // measured on it.
            if (normal.Dot(normal) < 1E-20)
            {
                normal = (v1 - v0).Normalized();
                point = (v11 + v12) * 0.5;
                penetration = (v12 - v11).Dot(normal);
                return true;
            }

            Support(first, ref firstOrientation, ref firstPosition, PhysVector.A(normal), out v21);
            Support(second, ref secondOrientation, ref secondPosition, normal, out v22);
            PhysVector v2 = v22 - v21;
            if (v2.Dot(normal) <= 0.0)
            {
                return false;
            }

            normal = PhysVector.c(v1 - v0, v2 - v0);
            // If the normal leans towards v0, the two vertices swap together with their support
            // pairs, and PhysVector.A of the normal is used from then on.
            if (normal.Dot(v0) > 0.0)
            {
                PhysVector swap = v1; v1 = v2; v2 = swap;
                swap = v11; v11 = v21; v21 = swap;
                swap = v12; v12 = v22; v22 = swap;
                normal = PhysVector.A(normal);
            }

            int phase1 = 0;
            int phase2 = 0;
            bool hit = false;
            while (true)
            {
                if (phase1 > MaximumIterations)
                {
                    return false;
                }
                phase1++;

                Support(first, ref firstOrientation, ref firstPosition, PhysVector.A(normal), out v31);
                Support(second, ref secondOrientation, ref secondPosition, normal, out v32);
                PhysVector v3 = v32 - v31;
                if (v3.Dot(normal) <= 0.0)
                {
                    return false;
                }

                // If this test fails, v3 takes the place of v2, or of v1 in the test below, and
                // the portal search starts again.
                if (PhysVector.c(v1, v3).Dot(v0) < 0.0)
                {
                    v2 = v3; v21 = v31; v22 = v32;
                    normal = PhysVector.c(v1 - v0, v3 - v0);
                    continue;
                }
                if (PhysVector.c(v3, v2).Dot(v0) < 0.0)
                {
                    v1 = v3; v11 = v31; v12 = v32;
                    normal = PhysVector.c(v3 - v0, v2 - v0);
                    continue;
                }

                while (true)
                {
                    phase2++;
                    normal = PhysVector.c(v2 - v1, v3 - v1);
                    if (normal.Dot(normal) < 1E-20)
                    {
                        // When the portal has collapsed, true is returned with point, normal and
                        // penetration as they stand.
                        return true;
                    }
                    normal = normal.Normalized();

                    // hit becomes true once the origin is on the inner side of the portal, and it
                    // stays true after that.
                    if (normal.Dot(v1) >= 0.0 && !hit)
                    {
                        hit = true;
                    }

                    Support(first, ref firstOrientation, ref firstPosition, PhysVector.A(normal), out v41);
                    Support(second, ref secondOrientation, ref secondPosition, normal, out v42);
                    PhysVector v4 = v42 - v41;
                    // delta is how far v4 gets beyond v3 along the normal, and penetration is how
                    // far v4 itself lies along it.
                    double delta = (v4 - v3).Dot(normal);
                    penetration = v4.Dot(normal);

                    if (delta <= CollideEpsilon || penetration <= 0.0 || phase2 > MaximumIterations)
                    {
                        if (hit)
                        {
                            // Weights b0 to b3 for v0 to v3 come from products of the other
                            // vertices. If they sum to zero or less, v0 is left out and the
                            // portal's three weights are measured against the normal.
                            double b0 = PhysVector.c(v1, v2).Dot(v3);
                            double b1 = PhysVector.c(v3, v2).Dot(v0);
                            double b2 = PhysVector.c(v0, v1).Dot(v3);
                            double b3 = PhysVector.c(v2, v1).Dot(v0);
                            double sum = b0 + b1 + b2 + b3;
                            if (sum <= 0.0)
                            {
                                b0 = 0.0;
                                b1 = PhysVector.c(v2, v3).Dot(normal);
                                b2 = PhysVector.c(v3, v1).Dot(normal);
                                b3 = PhysVector.c(v1, v2).Dot(normal);
                                sum = b1 + b2 + b3;
                            }
                            double inverse = 1.0 / sum;
                            // Each weight multiplies the sum of its vertex's two support points,
                            // and the 0.5 / sum factor turns these into a weighted mean of their
                            // midpoints. Without hit, point stays zero.
                            point = ((v01 + v02) * b0 + (v11 + v12) * b1 + (v21 + v22) * b2 + (v31 + v32) * b3) * (inverse * 0.5);
                        }
                        return hit;
                    }

                    // The value c gives for v4 and v0 chooses which portal vertex v4 replaces, and
                    // that vertex's support pair moves with it.
                    PhysVector divider = PhysVector.c(v4, v0);
                    if (divider.Dot(v1) >= 0.0)
                    {
                        if (divider.Dot(v2) >= 0.0)
                        {
                            v1 = v4; v11 = v41; v12 = v42;
                        }
                        else
                        {
                            v3 = v4; v31 = v41; v32 = v42;
                        }
                    }
                    else if (divider.Dot(v3) >= 0.0)
                    {
                        v2 = v4; v21 = v41; v22 = v42;
                    }
                    else
                    {
                        v1 = v4; v11 = v41; v12 = v42;
                    }
                }
            }
        }
    }
}
