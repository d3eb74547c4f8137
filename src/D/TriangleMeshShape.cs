/*
 * Treats each consecutive triple of indices as one triangle part. A part's box comes from its
 * three corners, and SupportMapping answers for the triangle last given to SelectPart, which
 * starts at part 0.
 */
using System.Collections.Generic;
using CollisionDetection;
using SpatialGrid;

namespace D
{
    /// <summary>
    /// A shape made of the triangles of a mesh; each triangle is a part.
    /// </summary>
    public class TriangleMeshShape : MultiShape
    {
        private readonly List<PhysVector> vertices;

        private readonly int[] triangles;

        private int current;

        public TriangleMeshShape(List<PhysVector> vertices, int[] triangles)
        {
            this.vertices = vertices;
            this.triangles = triangles;
        }

        protected override int PartCount
        {
            // Integer division drops trailing indices: 7 indices give 2 parts and the seventh is
            // unused.
            get { return this.triangles.Length / 3; }
        }

        protected override void SelectPart(int part)
        {
            this.current = part;
        }

        protected override void GetPartBox(int part, out TriangleBuffer box)
        {
            // Part 1, for example, uses the vertices at triangles[3], triangles[4] and
            // triangles[5].
            box = TriangleBuffer.a(new PhysVector[] { this.vertices[this.triangles[part * 3]], this.vertices[this.triangles[part * 3 + 1]], this.vertices[this.triangles[part * 3 + 2]] });
        }

        public override void SupportMapping(ref PhysVector direction, out PhysVector result)
        {
            result = this.vertices[this.triangles[this.current * 3]];
            for (int corner = 1; corner < 3; corner++)
            {
                PhysVector vertex = this.vertices[this.triangles[this.current * 3 + corner]];
                // Strictly greater keeps the earlier corner when two corners are equally far.
                if (vertex.Dot(direction) > result.Dot(direction))
                {
                    result = vertex;
                }
            }
        }
    }
}
