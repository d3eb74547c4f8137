/*
 * Serializable section of online profiles for XML and protobuf: the profile list, an index
 * selecting the active entry, a template profile cloned when the list is empty, and a credits
 * address.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
  [XmlType("Profiles")]
  [ProtoContract(Name = "e")]
  public class XmlProfiles : XmlSection
  {
    [XmlAttribute]
    [ProtoMember(1)]
    public int CurrentProfile;
    [ProtoMember(2)]
    public List<XmlProfile> ProfilList = new List<XmlProfile>();
    [ProtoMember(3)]
    public XmlProfile DefaultProfile;
    [XmlAttribute]
    [ProtoMember(4)]
    public string CreditURL = "https://credits.example/oc18m/get3TC.php";
  }
}
