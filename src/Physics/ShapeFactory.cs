/*
 * Creates physics shapes for PhysicsConfig. Points, segments, rectangles and circles are shared:
 * each request first asks base.A for a shape under the same key, and builds and stores a new one
 * only when that returns null. Equal arguments can therefore yield the same instance, and changing
 * that instance affects every holder. Compounds, meshes and trimeshes are built fresh on every
 * call.
 */
using Geometry;
using UnityEngine;

namespace Physics
{
    public class ShapeFactory : PhysicsConfig
    {
        public ShapeFactory()
        {
        }

        public override AirModel CreatePoint(Vector3D point)
        {
            AirModel cached = base.A(ref point);
            AirModel result;
            if (cached != null)
            {
                result = cached;
            }
            else
            {
                PointShape shape = new PointShape();
                shape.SetPoint(point);
                // Stored in BDD under the point just passed in. Dictionary.Add throws if the key
                // is already present, so this step relies on the lookup above having found
                // nothing.
                this.BDD.Add(point, shape);
                result = shape;
            }
            return result;
        }

        public override AirModel CreateSegment(double start, double end)
        {
            PhysicsConfig.JV key = default(PhysicsConfig.JV);
            key.BDi = start;
            key.BDJ = end;
            AirModel cached = base.A(ref key);
            AirModel result;
            if (cached != null)
            {
                result = cached;
            }
            else
            {
                SegmentShape shape = new SegmentShape();
                shape.SetEndpoints(key.BDi, key.BDJ);
                // Stored under the key that holds both endpoints, and the shape is built from that
                // key's fields.
                this.BDd.Add(key, shape);
                result = shape;
            }
            return result;
        }

        public override AirModel CreateCompound(AirModel shape, Vector3D position, DoubleQuaternion rotation)
        {
            // Holds a single part and is returned unbuilt; ShapeBody calls Build when it finds no
            // Bce.
            CompoundShape compound = new CompoundShape();
            compound.AddPart(shape, position, rotation);
            return compound;
        }

        public override AirModel CreateMesh(Mesh mesh, Transform transform)
        {
            MeshShape shape = new MeshShape();
            // SetMesh's false result is discarded, so a missing or empty mesh still yields a
            // MeshShape.
            shape.SetMesh(mesh, transform);
            return shape;
        }

        public override AirModel CreateRectangle(double width, double height)
        {
            PhysicsConfig.Ju key = default(PhysicsConfig.Ju);
            key.BDh = width;
            key.BDI = height;
            AirModel cached = base.A(ref key);
            AirModel result;
            if (cached != null)
            {
                result = cached;
            }
            else
            {
                RectangleShape shape = new RectangleShape();
                shape.SetSize(key.BDh, key.BDI);
                this.BDe.Add(key, shape);
                result = shape;
            }
            return result;
        }

        public override AirModel CreateCircle(double radius)
        {
            AirModel cached = base.A(ref radius);
            AirModel result;
            if (cached != null)
            {
                result = cached;
            }
            else
            {
                CircleShape shape = new CircleShape();
                shape.SetRadius(radius);
                this.BDE.Add(radius, shape);
                result = shape;
            }
            return result;
        }

        public override AirModel CreateTrimesh(Mesh mesh, Transform transform)
        {
            Jl shape = new Jl();
            // The Jl is filled through a(mesh, transform) and is not cached.
            shape.a(mesh, transform);
            return shape;
        }
    }
}
