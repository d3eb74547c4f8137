using System.Collections.Generic;
using D;
using ProtoBuf;
using SpatialGrid;
using UnityEngine;

namespace Physics
{
    /// <summary>
    /// A shape made of the triangles of a mesh (a takes the mesh, A builds the engine's shape from it).
    /// </summary>
    [ProtoContract, ProtoIdForParent(IdForParent = 1005)]
    public class Jl : Jf
    {
        private List<PhysVector> vertices = new List<PhysVector>();

        private int[] triangles = new int[0];

        /// <summary>
        /// Replaces earlier data; points go to world space when a transform is given, else stay
        /// mesh-local.
        /// </summary>
        public void a(Mesh mesh, Transform transform)
        {
            this.vertices.Clear();
            foreach (Vector3 vertex in mesh.vertices)
            {
                this.vertices.Add(PhysicsConverter.FromUnityVector((transform != null) ? transform.TransformPoint(vertex) : vertex));
            }
            this.triangles = mesh.triangles;
        }

        public void A()
        {
            // Fewer than three indices leave Bce unchanged.
            if (this.triangles.Length >= 3)
            {
                this.Bce = new TriangleMeshShape(this.vertices, this.triangles);
            }
        }
    }
}
