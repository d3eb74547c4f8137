namespace CollisionDetection
{
    using SpatialGrid;

    /// <summary>
    /// A convex shape of the physics engine, known by its support mapping: the farthest point of the shape
    /// in a direction, in the shape's own space.
    /// </summary>
    public abstract class SweepShape
    {
        public abstract void SupportMapping(ref PhysVector direction, out PhysVector result);

        /// <summary>A point inside the shape: the middle of its extreme points along the axes.</summary>
        public virtual void SupportCenter(out PhysVector center)
        {
            // For a convex shape, the mean of its six axis extremes lies inside it; a box from
            // (0,0,0) to (2,2,2) gives (1,1,1).
            PhysVector sum = new PhysVector(0.0, 0.0, 0.0);
            for (int axis = 0; axis < 3; axis++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    PhysVector direction = new PhysVector(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
                    PhysVector point;
                    this.SupportMapping(ref direction, out point);
                    sum = sum + point;
                }
            }
            center = sum * (1.0 / 6.0);
        }

        /// <summary>The world-aligned box around the shape turned by the orientation.</summary>
        public virtual void GetBoundingBox(ref PhysTransform orientation, out TriangleBuffer box)
        {
            // SupportMapping works in shape space, so each world axis goes through inverse before
            // the call and the found point through orientation after it. The six points give the
            // box exactly, and position is not applied here.
            box = TriangleBuffer.a(new PhysVector[0]);
            PhysTransform inverse = PhysTransform.a(orientation);
            for (int axis = 0; axis < 3; axis++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    PhysVector direction = new PhysVector(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
                    PhysVector local;
                    PhysVector.A(ref direction, ref inverse, out local);
                    PhysVector point;
                    this.SupportMapping(ref local, out point);
                    PhysVector world;
                    PhysVector.A(ref point, ref orientation, out world);
                    box.Add(world);
                }
            }
        }
    }
}
