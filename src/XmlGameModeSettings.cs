using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;

/// <summary>
/// The game modes an edition offers, and whether it has parallel races.
/// </summary>
[XmlType("GameModeSettings"), ProtoContract]
public class XmlGameModeSettings
{
	/// <summary>
	/// Each mode is written as a GameMode element holding its enum name.
	/// </summary>
	[XmlArray, XmlArrayItem("GameMode"), ProtoMember(1)]
	public List<GameMode> GameModes = new List<GameMode>();

	[XmlAttribute, ProtoMember(2)] public bool ParallelMode;
}
