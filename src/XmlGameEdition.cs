/*
 * Holds a game edition's settings, serialised both as XML and with protocol buffers, and answers
 * questions about its tracks and game modes. The track queries read GetTracks and cast each
 * track's Setting to XmlGameTrackSetting, which fails for a track with any other setting type.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Magic.Game.Common.User;
using ProtoBuf;
using System.Xml.Serialization;

[XmlDynamicType]
[XmlType("GameEdition")]
[ProtoContract]
public class XmlGameEdition : XmlAppEdition
{
	/// <summary>
	/// ProtoMember numbers 1 to 6 identify these fields in serialised data, so changing them breaks
	/// data written earlier.
	/// </summary>
	[XmlArray]
	[XmlArrayItem("GameType")]
	[ProtoMember(6)]
	public List<StateGameMenuModeSelection.GameType> GameTypes = new List<StateGameMenuModeSelection.GameType>();
	[ProtoMember(1)]
	public XmlGameFreeAvatarItems FreeAvatarItems;
	[ProtoMember(2)]
	public bool DressCustomization;
	[ProtoMember(3)]
	public bool InAppBilling;
	[ProtoMember(4)] 
	public bool NewsFeed;
	[ProtoMember(5)]
	public XmlGameModeSettings GameModeSettings;
	
	/// <summary>
	/// Both mode getters need GameModeSettings to be non-null.
	/// </summary>
	public List<GameMode> GetGameModes()
	{
		return this.GameModeSettings.GameModes;
	}
	public bool SupportsParallelMode()
	{
		return this.GameModeSettings.ParallelMode;
	}
	public List<XmlAppTrack> GetTracksByGameType(StateGameMenuModeSelection.GameType type)
	{
		List<XmlAppTrack> tracks = GetTracks();
		// Keeps the tracks whose setting lists the requested game type.
		List<XmlAppTrack> result = tracks.Where((XmlAppTrack track) => ((XmlGameTrackSetting)track.Setting).GameTypes.Any((StateGameMenuModeSelection.GameType gameType) => gameType == type)).ToList<XmlAppTrack>();
		Globals.LogCategoryTrace(LogCat.MENU, "get tracks by game type: " + type + " returning " + result.Count + " tracks");
		return result;
	}

	public bool IsParallelTrack(string trackName)
	{
		List<XmlAppTrack> tracks = GetTracks();
		// Exact, case-sensitive name match where the first match wins; an unknown name gives
		// false.
		XmlAppTrack xmlAppTrack = tracks.Find((XmlAppTrack track) => track.Name.Equals(trackName));
		if (xmlAppTrack != null)
		{
			return ((XmlGameTrackSetting)xmlAppTrack.Setting).Type == TrackType.PARALLEL;
		}
		return false;
	}
}
