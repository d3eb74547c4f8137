using System;
using System.Linq;
using App.Serialization;
using Bitwise;
using Core;
using Scheduling;

/// <summary>
///  Arguments of the app: build info, game settings and the package of the app.
/// </summary>
public class ApplicationArguments : State
{
    /// <summary>
    /// the BuildInfo of an app, see class XmlGameSettingsBase
    /// </summary>
    public XmlBuildInfo BuildInfo;

    /// <summary>
    /// [for Buildsystem] Path of exported bundles to copy to 'StreamingAssets'
    /// </summary>
    public string BundlePath;

    public string GameId;

    /// <summary>
    /// all game settings of the app (xml)
    /// </summary>
    public XmlGameSettingsBase GameSettings;

    /// <summary>
    /// the game package info (xml)
    /// </summary>
    public XmlAppPackage Package;

    /// <summary>
    /// The template id comes from the game settings. When they are not set yet, this asserts and
    /// returns null, so callers must handle null.
    /// </summary>
    public string PackageTemplateId {
        get {
            if (GameSettings == null) {
                Globals.AssertFail("ApplicationArguments.GameSettings==null");
                return null;
            }
            return GameSettings.PackageId;
        }
    }

    public override void OnActivate() {
        base.OnActivate();
        
        // Game settings assigned before activation are kept, and defaults are built only when none
        // exist. BuildInfo is reloaded on every activation.
        if (GameSettings == null) GameSettings = GameSettingsFactory.Create();
        BuildInfo = VersionInfo.LoadVersionInfo();
    }

    /// <summary>
    /// Gets a server according to the index and the Landscape Settings.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public new string GetChild(int index = 0) {
        // The index must be below the number of URLs. Otherwise an error is reported and the first
        // URL is returned, or an empty string when there is none.
        string[] servers = GetLoadingPhase();
        if (servers == null || index >= servers.Length) {
            Globals.ReportError("ApplicationArguments.GetServer: index " + index + " not defined, check packages.xml - fallback to first server!", null);
            return (servers == null || servers.Length == 0) ? string.Empty : servers[0];
        }
        return servers[index];
    }

    /// <summary>
    /// Servers from the update manager's version history take precedence. The packaged list is used
    /// only when the manager is inactive or returns no servers.
    /// </summary>
    public new string[] GetLoadingPhase() {
        var updateManager = EnsureRoot<UpdateManager>();
        XmlAppServer[] availableServers = null;

        // try to fetch from cache
        if (updateManager.IsActive()) availableServers = updateManager.GetServers2();

        // fallback to app server definition
        if (availableServers == null) {
            Globals.WarnMessage("UpdateManager.GetServers failed", null);
            availableServers = Package.Servers;
        }

        var serverType = (ServerType)Globals.GetSettings().GsServer;
        // Only the first server whose Type matches the GsServer setting is used.
        XmlAppServer server = availableServers.Where(a => a.Type == serverType).FirstOrDefault();

        if (server == null) {
            Globals.ReportError("ApplicationArguments.GetServer: server type " + serverType + " not found, check packages.xml - fallback to first server!", null);
            // The fallback always reads the packaged servers, even when the list came from the
            // update manager. Null is returned only when the package has no servers.
            if (Package.Servers.Length == 0) return null;
            server = Package.Servers[0];
        }
        // The URL list is space separated, e.g. "a b" gives two entries.
        return server.UrlList.Split(' ');
    }

    /// <summary>
    /// Should be called after AppConfig was loaded - in StateInitLoad.OnAllResourcesLoaded()
    /// </summary>
    public new void OnLateUpdate()
    {
        // Fetch package info from the app config
        Package = AppConfig.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Globals.AndroidBuildTarget(), PackageTemplateId);

        // The bundle load failure is reported here. RefreshRoot then keeps returning false.
        if(Package == null)
            MagicApplication.OnBundleLoadFailed("Failed to obtain Package '" + GameSettings.PackageId + "' (see Packages.xml)");
    }

    public new bool RefreshRoot() {
        return Package != null;
    }
}
