using ProtoBuf;
using System.Xml.Serialization;

namespace NewAds
{
    /// <summary>
    /// The section listing the in-game ad groups: each names the texture file that its ad shows.
    /// </summary>
    [ProtoContract, XmlType("AppSectionAds")]
    public class XmlAppSectionAds : XmlSection
    {
        /// <summary>
        /// This starts empty rather than null, so a section with no groups set has zero groups.
        /// </summary>
        [XmlArray, XmlArrayItem("AdGroup"), ProtoMember(1)]
        public XmlAppAdGroup[] AdGroups = new XmlAppAdGroup[0];
    }

    [ProtoContract, XmlType("AdGroup")]
    public class XmlAppAdGroup
    {
        /// <summary>
        /// This is written as an XML attribute and as protobuf field 1. Renaming it or changing the
        /// number breaks data already stored.
        /// </summary>
        [XmlAttribute, ProtoMember(1)]
        public string TextureFileResource;
    }
}
