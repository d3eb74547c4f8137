using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// What a game edition sets for one of its tracks: the game types it is raced in and its kind.
/// </summary>
[XmlDynamicType]
[XmlType("GameTrackSetting")]
[ProtoContract]
public class XmlGameTrackSetting : XmlTrackSetting
{
	/// <summary>
	/// Each type is one GameType element. The list is empty, not null, when the element is absent.
	/// </summary>
	[XmlArray]
	[XmlArrayItem("GameType")]
	[ProtoMember(1)]
	public List<StateGameMenuModeSelection.GameType> GameTypes = new List<StateGameMenuModeSelection.GameType>();

	[XmlAttribute]
	[ProtoMember(2)]
	public TrackType Type;
}
