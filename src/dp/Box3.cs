/*
 * An axis-aligned box given by two protobuf-stored corners, with a test against another box and a
 * test against a segment. SegmentIntersect uses the slab method: it narrows the segment's
 * parameter range [0,1] one axis at a time and stops at the first axis that leaves the range
 * empty.
 */
using Geometry;
using ProtoBuf;

namespace dp
{
    /// <summary>
    /// An axis-aligned box of the terrain grid.
    /// </summary>
    [ProtoContract]
    public struct Box3
    {
        [ProtoMember(1)]
        public Vector3D Min;
        [ProtoMember(2)]
        public Vector3D Max;

        public Box3(Vector3D min, Vector3D max)
        {
            Min = min;
            Max = max;
        }

        public ContainmentType Contains(ref Box3 box)
        {
            // A gap on any one axis rules out overlap. Faces that only touch, such as Max.X ==
            // box.Min.X, count as meeting, not disjoint.
            if (Max.X < box.Min.X || Min.X > box.Max.X || Max.Y < box.Min.Y || Min.Y > box.Max.Y || Max.Z < box.Min.Z || Min.Z > box.Max.Z)
            {
                return ContainmentType.Disjoint;
            }
            // Bounds are inclusive, so a box equal to this one gives Contains.
            if (Min.X <= box.Min.X && box.Max.X <= Max.X && Min.Y <= box.Min.Y && box.Max.Y <= Max.Y && Min.Z <= box.Min.Z && box.Max.Z <= Max.Z)
            {
                return ContainmentType.Contains;
            }
            return ContainmentType.Intersects;
        }

        /// <summary>Whether the segment from origin to origin + direction meets the box.</summary>
        public bool SegmentIntersect(ref Vector3D origin, ref Vector3D direction)
        {
            double enter = 0.0;
            double leave = 1.0;
            return Slab(origin.X, direction.X, Min.X, Max.X, ref enter, ref leave) && Slab(origin.Y, direction.Y, Min.Y, Max.Y, ref enter, ref leave) && Slab(origin.Z, direction.Z, Min.Z, Max.Z, ref enter, ref leave);
        }

        private static bool Slab(double origin, double direction, double min, double max, ref double enter, ref double leave)
        {
            // A segment parallel to this slab meets it only if its origin already lies between the
            // planes; enter and leave stay unchanged.
            if (direction == 0.0)
            {
                return origin >= min && origin <= max;
            }
            // Example: origin 0, direction 10 and slab 2..4 give 0.2 and 0.4, narrowing enter 0
            // and leave 1 to 0.2 and 0.4. A negative direction swaps the two values, hence the
            // Min/Max.
            double first = (min - origin) / direction;
            double second = (max - origin) / direction;
            enter = System.Math.Max(enter, System.Math.Min(first, second));
            leave = System.Math.Min(leave, System.Math.Max(first, second));
            return enter <= leave;
        }
    }
}
