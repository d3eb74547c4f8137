/*
 * Builds a Ds point set from a Unity mesh's vertices, optionally moved into world space.
 */
using System.Collections.Generic;
using D;
using SpatialGrid;
using ProtoBuf;
using UnityEngine;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1002)]
    public class MeshShape : Jf, JS
    {
        public MeshShape()
        {
        }

        public bool SetMesh(Mesh mesh, Transform transform)
        {
            // A destroyed or missing mesh, or one with no vertices, returns false and leaves Bce
            // unchanged.
            if (mesh && mesh.vertices.Length > 0)
            {
                List<PhysVector> points = new List<PhysVector>();
                // In Unity, mesh.vertices returns a fresh copy on each access, so the loop reads
                // it once into a local.
                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    Vector3 vertex = vertices[i];
                    if (transform != null)
                    {
                        // TransformPoint applies the transform's position, rotation and scale.
                        // Without a transform, the mesh-local coordinates are used as they are.
                        vertex = transform.TransformPoint(vertex);
                    }
                    PhysVector point = PhysicsConverter.FromUnityVector(vertex);
                    points.Add(point);
                }
                this.Bce = new Ds(points);
                return true;
            }
            return false;
        }
    }
}
