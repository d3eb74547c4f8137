/*
 * Describes one app edition read from XML or protobuf and builds its track list from the shared
 * tracks section. GetTracks reads the tracks once through ReadTracks and keeps the result in
 * cachedTracks for later calls. ReadTracks picks an edition entry using the edition id held by the
 * root GameArgumentsBase. It then filters that entry's tracks by the comma-separated Tracks
 * attribute or, when that is empty, by TrackSpecifics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Edition"), ProtoContract]
public class XmlAppEdition
{
    /// <summary>
    /// ProtoMember numbers are the protobuf wire tags, so changing one breaks reading data written
    /// with the old numbers.
    /// </summary>
    [XmlAttribute, ProtoMember(3)] public string Flag = string.Empty;

    [XmlAttribute, ProtoMember(1)] public int Country;

    [XmlAttribute, ProtoMember(2)] public string Culture;

    [XmlAttribute, ProtoMember(4)] public string Id;

    [XmlArray, ProtoMember(5), XmlArrayItem("Language")]
    public string[] Languages;

    /// <summary>
    /// Starts empty so GetLocationFlag can query it when no locations were set.
    /// </summary>
    [ProtoMember(6)] public XmlAppLocation[] Locations = new XmlAppLocation[0];

    [ProtoMember(7)] public string TrackActivation;

    [XmlAttribute, ProtoMember(8)] public string Tracks;

    [XmlAttribute, ProtoMember(9)] public bool Facebook;

    [XmlArray, ProtoMember(10)] public XmlAppAdOverride[] AdOverrides;

    [XmlAttribute, ProtoMember(11)] public bool FacebookGame;

    [ProtoMember(12)] public XmlTrackSpecifics TrackSpecifics;

    protected List<XmlAppTrack> cachedTracks;

    /// <summary>
    /// Returns the flag of the first location with a matching id, or an empty string when none
    /// matches.
    /// </summary>
    public string GetLocationFlag(int id) =>
        this.Locations.Where(_ => id == _.Id)
            .Select(_ => _.Flag)
            .DefaultIfEmpty(string.Empty)
            .First();

    public virtual XmlAppTrack GetTrack(string trackName) =>
        this.GetTracks().Where(_ => _.Name.Equals(trackName)).FirstOrDefault();

    public virtual List<XmlAppTrack> GetTracks()
    {
        if (this.cachedTracks != null)
        {
            return this.cachedTracks;
        }

        // ReadTracks creates the list before any lookup, so even after a failure the cache is
        // non-null and the error is reported only on the first call.
        bool flag = this.ReadTracks(this.Tracks, ref this.cachedTracks);
        if (!flag)
        {
            Core.Globals.ReportError("No tracks configured in Editions.xml", null);
        }

        return this.cachedTracks;
    }

    protected virtual bool ReadTracks(string trackList, ref List<XmlAppTrack> tracks)
    {
        if (tracks == null)
        {
            tracks = new List<XmlAppTrack>();
        }

        XmlAppSectionTracks xmlAppSectionTracks = Bitwise.AppConfig.GetSection<XmlAppSectionTracks>();

        // Uses the edition id from the root arguments object, not this instance's Id.
        string editionId = State.EnsureRoot<GameArgumentsBase>().Edition.Id;

        // Takes the first entry that either has no edition or matches, so an edition-less entry
        // listed earlier wins over a matching one.
        XmlAppTracksEdition xmlAppTracksEdition = xmlAppSectionTracks.EditionTracks
            .Where(_ => string.IsNullOrEmpty(_.Edition) || _.Edition == editionId)
            .FirstOrDefault();
        if (xmlAppTracksEdition == null)
        {
            Core.Globals.ReportError("XmlAppSectionEditions:ReadTracks no editionTracks found with id = " + editionId, null);
            return false;
        }

        XmlAppTrack[] array = xmlAppTracksEdition.Tracks;
        for (int i = 0; i < array.Length; i++)
        {
            XmlAppTrack xmlAppTrack = array[i];
            // With a track list, each section track is added once for each matching name, in
            // section order rather than list order: "a, b" over section tracks [b, a] gives [b,
            // a].
            if (!string.IsNullOrEmpty(trackList))
            {
                string[] array2 = trackList.Split(new char[] {','});
                foreach (string x in array2)
                {
                    string text = x.Trim();
                    if (text == xmlAppTrack.Name)
                    {
                        if (this.TrackSpecifics != null)
                        {
                            XmlTrackSetting xmlTrackSetting = this.TrackSpecifics.TrackSettings
                                .Find(_ => _.Name.Equals(xmlAppTrack.Name));
                            if (xmlTrackSetting != null)
                            {
                                // Writes the setting onto the track object held by the section
                                // itself.
                                xmlAppTrack.Setting = xmlTrackSetting;
                            }
                        }

                        tracks.Add(xmlAppTrack);
                    }
                }
            }
            else if (this.TrackSpecifics != null)
            {
                // Without a track list, only tracks that have a setting in TrackSpecifics are
                // kept.
                XmlTrackSetting xmlTrackSetting2 = this.TrackSpecifics.TrackSettings
                    .Find(_ => _.Name.Equals(xmlAppTrack.Name));
                if (xmlTrackSetting2 != null)
                {
                    xmlAppTrack.Setting = xmlTrackSetting2;
                    tracks.Add(xmlAppTrack);
                }
            }
        }

        return true;
    }
}
