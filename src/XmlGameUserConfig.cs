/*
 * Extends the user settings with game options such as camera, ghost, graphics quality, frame rate
 * and upload choices, serialized as XML and protobuf like the base class. Per-game-type track
 * choices and per-track weather live in XmlDictionary fields, and SelectedTrack looks up the track
 * for the current GameType.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using Runtime.Vegetation;
using Skiing;
using UnityEngine;
using ProtoBuf;

[XmlType("GameUserConfig"), ProtoContract(Name="d")]
public class XmlGameUserConfig : XmlUserConfig
{
    [ProtoMember(3)]
    public bool FirstPerson;
    [ProtoMember(7)]
    public string LastLoadingHint = null;
    [ProtoMember(10)]
    public List<string> SeenLoadingHints = new List<string>();
    [ProtoMember(11)]
    public bool ShowControlHint = true;
    [ProtoMember(12)]
    public bool ShowGhost = true;
    [ProtoMember(15)]
    public bool Vibration = true;
    [ProtoMember(22)]
    public int ReplayCameraMode = 1;
    [ProtoMember(28)]
    public bool CamJitter = true;
    [ProtoMember(30)]
    public bool GraphicsFx = true;
    [ProtoMember(31)]
    public StateGameMenuModeSelection.GameType GameType;
    [ProtoMember(32)]
    public bool ShowGhostLine;
    /// <summary>
    /// Both dictionaries use the parameterless constructor, so their Nickname is empty and their
    /// entry strings are stored unencrypted.
    /// </summary>
    [ProtoMember(35)]
    public XmlDictionary<int> TrackWeather = new XmlDictionary<int>();
    [ProtoMember(36)]
    public XmlDictionary<string> SelectedTracks = new XmlDictionary<string>();
    [ProtoMember(38)]
    public float CheckPointDuration = 3f;
    [ProtoMember(39)]
    public float FlycamDistance = -12.0f;

    [ProtoMember(40)]
    public int GhostOffset = 0;

    [ProtoMember(41)]
    public ModeGameRace.GameQuality GameQuality = ModeGameRace.GameQuality.NORMAL;

    [ProtoMember(42)]
    public SkierBase.SkierQuality SkierQuality = SkierBase.SkierQuality.HIGH;

    [ProtoMember(43)]
    public SkierBase.SkierQuality SkierGhostQuality = SkierBase.SkierQuality.MEDIUM;

    [ProtoMember(44)]
    public TreeSystem.TreeQuality TreeQuality = TreeSystem.TreeQuality.LOW;

    /// <summary>
    /// Defaults apply only when a stored config lacks the field.
    /// </summary>
    [ProtoMember(45)]
    public int TargetFrameRate = 41;

    [ProtoMember(46)]
    public float SnapShotInterval = 5.0f;

    [ProtoMember(47)]
    public bool AutoUpload = false;

    public string SelectedTrack
    {
        get
        {
            string track;
            // Keyed by the enum's ToString text, i.e. the member name for a named GameType value;
            // an empty string means no track was chosen for that type.
            if (SelectedTracks.TryGetValue(GameType.ToString(), out track))
            {
                return track;
            }
            return string.Empty;
        }
    }
}
