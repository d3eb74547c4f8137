/*
 * Serializable section holding offline profiles for both XML and protobuf: the profile list, a
 * template profile used for cloning, and a developer-settings string that is searched for flags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
  [XmlType("OfflineProfiles")]
  [ProtoContract(Name = "k")]
  public class XmlOfflineProfiles : XmlSection
  {
    [ProtoMember(1)]
    public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();
    [ProtoMember(2)]
    public XmlOfflineProfile DefaultProfile;
    [XmlAttribute]
    [ProtoMember(3)]
    public string DeveloperSettings;
  }
}
