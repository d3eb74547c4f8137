using ProtoBuf;

namespace Physics
{
    /// <summary>
    /// The description of a body's shape, as the physics factory (PhysicsConfig) makes it and placements store it.
    /// </summary>
    [ProtoContract]
    public abstract class AirModel
    {
    }
}
