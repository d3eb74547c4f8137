namespace SpatialGrid
{
    using System.Collections.Generic;

    /// <summary>
    /// Returning false rejects this hit; the search then goes on to other bodies.
    /// </summary>
    public delegate bool RaycastFilter(ColliderShape body, PhysVector normal, double fraction);

    /// <summary>
    /// The collision system of the physics engine: the bodies that rays can hit.
    /// </summary>
    public abstract class PhysicsWorld
    {
        /// <summary>Whether contacts with triangle meshes take the triangle's own normal.</summary>
        public bool yN = true;

        /// <summary>
        /// Bodies are kept in insertion order, and duplicates are allowed.
        /// </summary>
        protected readonly List<ColliderShape> Bodies = new List<ColliderShape>();

        public void Add(ColliderShape body)
        {
            this.Bodies.Add(body);
        }

        public void Remove(ColliderShape body)
        {
            this.Bodies.Remove(body);
        }

        /// <summary>
        /// Casts a ray from start along dir (fraction 1 at its end) and returns the hit body, its normal and the fraction;
        /// closest asks for the nearest hit rather than the first found. The filter may refuse a hit.
        /// </summary>
        public abstract bool A(PhysVector start, PhysVector dir, RaycastFilter filter, out ColliderShape body, out PhysVector normal, out double fraction, bool closest);
    }
}
