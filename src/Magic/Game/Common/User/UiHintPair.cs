/*
 * Serializable record, for both protobuf and XML, of a level number, a list of seen hint strings
 * and a state string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User {

  [ProtoContract]
  [XmlType("UiHints")]
  public class UiHintPair {

    [ProtoMember(1)]
    [XmlAttribute]
    public Int32 Level;

    [ProtoMember(2)]
    public List<string> SeenHints = new List<string>();

    [ProtoMember(3)]
    [XmlAttribute]
    public String State;
  }
}
