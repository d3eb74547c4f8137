/*
 * Serializable shape, subtype 1000, whose SetPoint replaces Bce with a DQ holding the point
 * converted to PhysVector.
 */
using Geometry;
using D;
using ProtoBuf;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1000)]
    public class PointShape : Jf, Jq
    {
        public PointShape()
        {
        }

        public void SetPoint(Vector3D point)
        {
            this.Bce = new DQ(PhysicsConverter.ToInternalVector(point));
        }
    }
}
