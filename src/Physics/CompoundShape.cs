/*
 * Collects other shapes' Bce values, each with a pose and an offset, and combines them into a
 * single DR only when Build runs.
 */
using System.Linq;
using System.Collections.Generic;
using Geometry;
using D;
using SpatialGrid;
using ProtoBuf;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1001)]
    public class CompoundShape : Jf, Jr
    {
        [ProtoMember(1)]
        private List<DR.Dr> parts;

        public CompoundShape()
        {
            this.parts = new List<DR.Dr>();
        }

        public void AddPart(AirModel shape, Vector3D position, DoubleQuaternion rotation)
        {
            // Shapes that are not Jf are ignored without any report.
            if (shape is Jf)
            {
                Jf part = shape as Jf;
                PhysVector offset = PhysicsConverter.ToInternalVector(position);
                PhysTransform pose = PhysicsConverter.RotationToPose(rotation);
                DR.Dr entry = new DR.Dr(part.Bce, pose, offset);
                this.parts.Add(entry);
            }
        }

        public void RemovePartsOf(AirModel shape)
        {
            if (shape is Jf)
            {
                Jf filter = shape as Jf;
                // Matches entries by reference to the shape's Bce. The ToList snapshot lets
                // entries be removed while the loop iterates.
                foreach (DR.Dr entry in this.parts.Where(p => object.ReferenceEquals(p.A(), filter.Bce)).ToList())
                {
                    this.parts.Remove(entry);
                }
            }
        }

        public void Build()
        {
            // With no parts, Bce is left as it was. Parts added or removed later take effect only
            // after another Build.
            if (this.parts.Count > 0)
            {
                this.Bce = new DR(this.parts);
            }
        }
    }
}
