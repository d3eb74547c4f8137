/*
 * Joins several placed shapes into one MultiShape. The parts list, fixed at construction, gives
 * the part count and the box of each part, while SupportMapping answers only for the part last
 * chosen by SelectPart. The chosen part is the only mutable state, so calls for different parts
 * must not interleave between SelectPart and SupportMapping.
 */
using System.Collections.Generic;
using CollisionDetection;
using SpatialGrid;

namespace D
{
    /// <summary>
    /// A shape made of placed shapes (parts).
    /// </summary>
    public class DR : MultiShape
    {
        /// <summary>A part: a shape turned by an orientation and moved to a position.</summary>
        public class Dr
        {
            private readonly SweepShape shape;

            /// <summary>
            /// Public and mutable, and boxes and support points read it on every call, so a change
            /// shows at once.
            /// </summary>
            public PhysTransform Orientation;

            public PhysVector Position;

            public Dr(SweepShape shape, PhysTransform orientation, PhysVector position)
            {
                this.shape = shape;
                this.Orientation = orientation;
                this.Position = position;
            }

            public SweepShape A()
            {
                return this.shape;
            }
        }

        private readonly List<Dr> parts;

        private Dr current;

        public DR(List<Dr> parts)
        {
            this.parts = parts;
            // Starts on the first part so SupportMapping works before any SelectPart; an empty
            // list throws here.
            this.current = parts[0];
        }

        protected override int PartCount
        {
            get { return this.parts.Count; }
        }

        protected override void SelectPart(int part)
        {
            this.current = this.parts[part];
        }

        protected override void GetPartBox(int part, out TriangleBuffer box)
        {
            Dr entry = this.parts[part];
            entry.A().GetBoundingBox(ref entry.Orientation, out box);
            // The box is found in the part's orientation about its own origin, then both corners
            // are moved by Position.
            box.abK = box.abK + entry.Position;
            box.abk = box.abk + entry.Position;
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            PhysTransform inverse = PhysTransform.a(this.current.Orientation);
            PhysVector local;
            PhysVector.A(ref direction, ref inverse, out local);
            PhysVector point;
            this.current.A().SupportMapping(ref local, out point);
            // The point the shape returns is mapped through the part's own orientation and then
            // moved by Position.
            PhysVector.A(ref point, ref this.current.Orientation, out result);
            result = result + this.current.Position;
        }
    }
}
