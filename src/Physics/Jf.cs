using CollisionDetection;
using ProtoBuf;

namespace Physics
{
    /// <summary>
    /// A shape description that holds the physics engine's shape (Bce) it was made into.
    /// </summary>
    [ProtoContract]
    public class Jf : AirModel
    {
        /// <summary>
        /// Has no ProtoMember, so it is rebuilt after loading, not read.
        /// </summary>
        public SweepShape Bce;
    }
}
