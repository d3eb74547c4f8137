/*
 * Serializable shape, subtype 1003, whose SetSize replaces Bce with a DT built from width and
 * height.
 */
using D;
using ProtoBuf;

namespace Physics
{
    [ProtoContract, ProtoIdForParent(IdForParent = 1003)]
    public class RectangleShape : Jf, Js
    {
        public RectangleShape()
        {
        }

        public void SetSize(double width, double height)
        {
            this.Bce = new DT(width, height);
        }
    }
}
