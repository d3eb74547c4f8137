/*
 * Serializable shape, subtype 1006, whose SetEndpoints replaces Bce with a Dq built from the two
 * values.
 */
using D;
using ProtoBuf;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1006)]
    public class SegmentShape : Jf, JR
    {
        public SegmentShape()
        {
        }

        public void SetEndpoints(double start, double end)
        {
            this.Bce = new Dq(start, end);
        }
    }
}
