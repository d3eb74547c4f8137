/*
 * Holds a float value under a string id, serialized as protobuf fields 1 and 2 and as XML
 * attributes of an SgPair element.
 */
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
    [ProtoContract]
    [XmlType("SgPair")]
    public class SoundGroupPair
    {
        [ProtoMember(1)]
        [XmlAttribute]
        public string Id;
        [ProtoMember(2)]
        [XmlAttribute]
        public float Value;
    }
}
