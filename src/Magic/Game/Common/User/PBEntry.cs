using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
    /// <summary>
    /// A personal best of the user config: the track key and its six checkpoint times, comma separated.
    /// </summary>
    [ProtoContract]
    public class PBEntry
    {
        [ProtoMember(1)]
        [XmlAttribute]
        public string Id;
        /// <summary>
        /// Holds all six times in one string, joined by commas.
        /// </summary>
        [ProtoMember(2)]
        [XmlAttribute]
        public string Checkpoints;
    }
}
