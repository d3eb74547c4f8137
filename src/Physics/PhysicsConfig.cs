/*
 * Holds four caches of made shape descriptions, keyed by a point, a segment's two ends, a
 * rectangle's width and height, and a circle's radius. The protected A overloads look a key up in
 * its cache and give back the shape found there. Making shapes is left to the abstract Create
 * methods.
 */
using System.Collections.Generic;
using Geometry;
using UnityEngine;

namespace Physics
{
    /// <summary>
    /// Makes the shape descriptions of the physics world; equal points, segments, rectangles and circles are made once.
    /// </summary>
    public abstract class PhysicsConfig
    {
        /// <summary>The key of a segment: its two ends.</summary>
        public struct JV
        {
            public double BDi;
            public double BDJ;
        }

        /// <summary>The key of a rectangle: its width and height.</summary>
        public struct Ju
        {
            public double BDh;
            public double BDI;
        }

        protected Dictionary<Vector3D, AirModel> BDD = new Dictionary<Vector3D, AirModel>();

        protected Dictionary<JV, AirModel> BDd = new Dictionary<JV, AirModel>();

        protected Dictionary<Ju, AirModel> BDe = new Dictionary<Ju, AirModel>();

        /// <summary>
        /// Keyed by the exact radius, so 0.1 + 0.2 and 0.3 are two different keys.
        /// </summary>
        protected Dictionary<double, AirModel> BDE = new Dictionary<double, AirModel>();

        protected AirModel A(ref Vector3D point)
        {
            return Find(this.BDD, point);
        }

        protected AirModel A(ref JV segment)
        {
            return Find(this.BDd, segment);
        }

        protected AirModel A(ref Ju rectangle)
        {
            return Find(this.BDe, rectangle);
        }

        protected AirModel A(ref double radius)
        {
            return Find(this.BDE, radius);
        }

        /// <summary>
        /// When the key is absent, TryGetValue sets shape to null, so a miss returns null rather
        /// than throwing.
        /// </summary>
        private static AirModel Find<T>(Dictionary<T, AirModel> made, T key)
        {
            AirModel shape;
            made.TryGetValue(key, out shape);
            return shape;
        }

        public abstract AirModel CreatePoint(Vector3D point);

        public abstract AirModel CreateSegment(double start, double end);

        public abstract AirModel CreateCompound(AirModel shape, Vector3D position, DoubleQuaternion rotation);

        public abstract AirModel CreateMesh(Mesh mesh, Transform transform);

        public abstract AirModel CreateRectangle(double width, double height);

        public abstract AirModel CreateCircle(double radius);

        public abstract AirModel CreateTrimesh(Mesh mesh, Transform transform);
    }
}
