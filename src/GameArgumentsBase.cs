/*
 * Holds the selected app edition and resolves track ids and names against that edition's track
 * list. SetEdition must succeed before the track lookups, which read Edition directly. Failures
 * are reported through the bundle-load failure path rather than thrown.
 */
using UnityEngine;

public class GameArgumentsBase : ApplicationArguments
{
    public XmlAppEdition Edition;

    /// <summary>
    /// Joins game id, client version and package template id with dots, so G, V and P give "G.V.P".
    /// </summary>
    public string VersionHash => this.GameId + "." + State.EnsureRoot<UpdateManager>().ClientVersion + "." +
                                 this.PackageTemplateId;

    public override void OnActivate()
    {
        base.OnActivate();
        // Casts the settings to XmlGameSettings, so a settings object of another type throws here.
        this.GameId = ((XmlGameSettings) this.GameSettings).GameId;
    }

    public int GetTrackId(string trackName)
    {
        foreach (XmlAppTrack xmlAppTrack in this.Edition.GetTracks())
        {
            if (xmlAppTrack.Name == trackName)
            {
                return xmlAppTrack.Id;
            }
        }

        // -1 means no track in the edition has that name.
        return -1;
    }

    public string GetTrackName(int trackId)
    {
        foreach (XmlAppTrack xmlAppTrack in this.Edition.GetTracks())
        {
            if (xmlAppTrack.Id == trackId)
            {
                return xmlAppTrack.Name;
            }
        }

        return string.Empty;
    }

    public void SetEdition(string editionId)
    {
        if (string.IsNullOrEmpty(editionId))
        {
            MagicApplication.OnBundleLoadFailed("can not set empty edition");
            return;
        }

        XmlAppSectionEditions xmlAppSectionEditions = Bitwise.AppConfig.GetSection<XmlAppSectionEditions>();
        if (xmlAppSectionEditions == null)
        {
            MagicApplication.OnBundleLoadFailed("could not obtain XmlAppSectionEditions");
            return;
        }

        this.Edition = xmlAppSectionEditions.GetEdition(editionId);
        if (this.Edition == null)
        {
            // Edition has already been set to null by the time this is reported.
            MagicApplication.OnBundleLoadFailed("Edition " + editionId + " specified in GameSettings for package " + this.Package.TemplateId +
                               " is not defined");
        }
    }
}
