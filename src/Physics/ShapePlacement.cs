/*
 * Serializable placement of a shape with position, rotation, offset, delay, and parent and child
 * indices, as ProtoBuf fields 1 to 7.
 */
using Geometry;
using ProtoBuf;

namespace Physics
{
    [ProtoContract]
    public class ShapePlacement
    {
        [ProtoMember(1)]
        public AirModel Shape;

        [ProtoMember(2)]
        public Vector3D Position = Vector3D.Zero;

        [ProtoMember(3)]
        public DoubleQuaternion Rotation;

        [ProtoMember(4)]
        public Vector3D Offset = Vector3D.Zero;

        [ProtoMember(5)]
        public int ParentIndex;

        [ProtoMember(6)]
        public double Delay;

        [ProtoMember(7)]
        public int ChildIndex;

        /// <summary>
        /// Leaves fields at their initializers, so ParentIndex and ChildIndex are 0 and Rotation is
        /// all zeros, unlike the other constructor.
        /// </summary>
        public ShapePlacement()
        {
        }

        public ShapePlacement(AirModel shape, Vector3D? position = null, DoubleQuaternion? rotation = null, Vector3D? offset = null, double delay = 0.0)
        {
            this.Shape = shape;
            if (position != null)
            {
                this.Position = position.Value;
            }
            // Falls back to the identity quaternion (0,0,0,1).
            this.Rotation = ((rotation != null) ? rotation.Value : new DoubleQuaternion(0.0, 0.0, 0.0, 1.0));
            if (offset != null)
            {
                this.Offset = offset.Value;
                // The offset is added into Position and also kept in Offset: position (1,0,0) with
                // offset (0,2,0) stores Position (1,2,0).
                this.Position += this.Offset;
            }
            this.ParentIndex = -1;
            this.Delay = delay;
            this.ChildIndex = -1;
        }
    }
}
