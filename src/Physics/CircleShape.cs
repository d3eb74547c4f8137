/*
 * Serializable shape, subtype 1004, whose SetRadius replaces Bce with a DV built from the radius.
 */
using D;
using ProtoBuf;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1004)]
    public class CircleShape : Jf, JT
    {
        public CircleShape()
        {
        }

        public void SetRadius(double radius)
        {
            this.Bce = new DV(radius);
        }
    }
}
