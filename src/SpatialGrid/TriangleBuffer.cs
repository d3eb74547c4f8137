namespace SpatialGrid
{
    using System.Collections.Generic;

    /// <summary>
    /// An axis-aligned box of the physics engine (abK the lower corner, abk the upper one).
    /// </summary>
    public struct TriangleBuffer
    {
        public PhysVector abK;
        public PhysVector abk;

        /// <summary>The arrays of eight corners that collision tests borrow.</summary>
        public static readonly CornerPool abj = new CornerPool();

        /// <summary>Writes the eight corners of the box.</summary>
        public void A(PhysVector[] corners)
        {
            // Corner bits: bit 0 picks x, bit 1 y and bit 2 z, with 0 for lower and 1 for upper.
            // For example, i = 5 gives (upper x, lower y, upper z). The array needs at least 8
            // slots.
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new PhysVector((i & 1) == 0 ? this.abK.aCZ : this.abk.aCZ, (i & 2) == 0 ? this.abK.aCz : this.abk.aCz, (i & 4) == 0 ? this.abK.acA : this.abk.acA);
            }
        }

        /// <summary>The smallest box around the points.</summary>
        public static TriangleBuffer a(PhysVector[] points)
        {
            // The box starts inverted so the first point sets both corners; an empty array leaves
            // it inverted.
            TriangleBuffer box = new TriangleBuffer { abK = new PhysVector(double.MaxValue, double.MaxValue, double.MaxValue), abk = new PhysVector(double.MinValue, double.MinValue, double.MinValue) };
            foreach (PhysVector point in points)
            {
                box.Add(point);
            }
            return box;
        }

        public void Add(PhysVector point)
        {
            this.abK = new PhysVector(System.Math.Min(this.abK.aCZ, point.aCZ), System.Math.Min(this.abK.aCz, point.aCz), System.Math.Min(this.abK.acA, point.acA));
            this.abk = new PhysVector(System.Math.Max(this.abk.aCZ, point.aCZ), System.Math.Max(this.abk.aCz, point.aCz), System.Math.Max(this.abk.acA, point.acA));
        }

        public bool Overlaps(ref TriangleBuffer other)
        {
            // Boxes that only touch count as overlapping.
            return this.abK.aCZ <= other.abk.aCZ && other.abK.aCZ <= this.abk.aCZ && this.abK.aCz <= other.abk.aCz && other.abK.aCz <= this.abk.aCz && this.abK.acA <= other.abk.acA && other.abK.acA <= this.abk.acA;
        }

        public class CornerPool
        {
            private readonly Stack<PhysVector[]> free = new Stack<PhysVector[]>();

            /// <summary>Takes an array of eight corners.</summary>
            public PhysVector[] B()
            {
                // A reused array still holds the corners it had when it was given back.
                return (this.free.Count > 0) ? this.free.Pop() : new PhysVector[8];
            }

            /// <summary>Gives an array back.</summary>
            public void A(PhysVector[] corners)
            {
                // Arrays are pushed as given, so one array given back twice would be handed out
                // twice.
                this.free.Push(corners);
            }
        }
    }
}
