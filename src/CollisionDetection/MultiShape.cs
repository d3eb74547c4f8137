namespace CollisionDetection
{
    using System.Collections.Generic;
    using SpatialGrid;

    /// <summary>
    /// A shape made of many convex parts: collision tests pick the parts near a box (A), then test them one by one
    /// (A(index) makes a part the current one, whose support mapping the shape gives).
    /// </summary>
    public abstract class MultiShape : SweepShape
    {
        /// <summary>
        /// This holds the indices of parts picked by the last A(ref box); A(int) indexes into this
        /// list, not into all parts.
        /// </summary>
        private readonly List<int> selected = new List<int>();

        protected abstract int PartCount { get; }

        protected abstract void SelectPart(int part);

        protected abstract void GetPartBox(int part, out TriangleBuffer box);

        /// <summary>The shape to test with; the engine steps on one thread, so it is the shape itself.</summary>
        public MultiShape D()
        {
            return this;
        }

        /// <summary>Done with the shape that D gave.</summary>
        public void d()
        {
            this.selected.Clear();
        }

        /// <summary>Picks the parts whose boxes meet the box (in the shape's space) and returns how many.</summary>
        public int A(ref TriangleBuffer box)
        {
            // The list is cleared first so that picks from an earlier box never carry over.
            this.selected.Clear();
            for (int part = 0; part < this.PartCount; part++)
            {
                TriangleBuffer partBox;
                this.GetPartBox(part, out partBox);
                if (partBox.Overlaps(ref box))
                {
                    this.selected.Add(part);
                }
            }
            return this.selected.Count;
        }

        /// <summary>Makes the picked part at the index the current one.</summary>
        public void A(int index)
        {
            this.SelectPart(this.selected[index]);
        }

        /// <summary>
        /// Each part is selected in turn and its box corners are merged, so the result covers all
        /// parts. Afterwards the last part stays current, so call A(int) again before testing.
        /// </summary>
        public override void GetBoundingBox(ref PhysTransform orientation, out TriangleBuffer box)
        {
            box = TriangleBuffer.a(new PhysVector[0]);
            PhysVector[] corners = TriangleBuffer.abj.B();
            for (int part = 0; part < this.PartCount; part++)
            {
                this.SelectPart(part);
                TriangleBuffer partBox;
                base.GetBoundingBox(ref orientation, out partBox);
                partBox.A(corners);
                foreach (PhysVector corner in corners)
                {
                    box.Add(corner);
                }
            }
            TriangleBuffer.abj.A(corners);
        }
    }
}
