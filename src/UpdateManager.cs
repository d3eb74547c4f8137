using System;
using System.IO;
using Core;
using Scheduling;
using UnityEngine;

    /// <summary>
    /// Update Manager starts before any AssetBundle is loaded, no gui-changes allowed yet.<br />
    /// This class should also not access any object upper it in the root tree.<br /><br />
    /// Create file with all necessary informations (cachedversion.xml).
    /// Fill the file with version and safemode value if it is not already existing.<br />
    /// Load cachedversion.xml (if there is one).
    /// </summary>
    public class UpdateManager : State
    {
        #region Variables

        // Unity-Independent Variables
        private VersionHistory _mMagicAppVersionHistory;
        private XmlCachedVersionInfo _cachedVersionInfo;
        private bool isInit;
        #endregion

        /// <value>The client version.</value>
        public int ClientVersion {
            get {
                // Reading this can create and save cachedversion.xml from the build info's main
                // bundle version.
                return GetCachedVersion(true).Id;
            }
        }

        private string GetCachedVersionInfoFilePath() {
            return Globals.GetDataPath() + "/UpdateManager";
        }

        public override void OnActivate() {
            base.OnActivate();
            // The cached version must exist before the history is set, because SetClientHistory
            // compares against ClientVersion.
            GetCachedVersion(true);
            CacheVersioningHistoryFiles();
            // StateInitLoad starts loading only after this is set.
            isInit = true;
        }

        /// <summary>
        /// Outputs are zeroed first, so a false return leaves defaults. On success pClientVersion
        /// holds the version the bundle was found in.
        /// </summary>
        public bool TryGetBundleUrl(string pUrl, out string pUrlLive, out int pClientVersion, out int pBundleSize) {
            pUrlLive = null;
            pClientVersion = 0;
            pBundleSize = 0;
            if (_mMagicAppVersionHistory == null) return false;

            pClientVersion = GetCachedVersion(true).Id;

            XmlBundle bundle = _mMagicAppVersionHistory.FindBundleFromVersion(pUrl, pClientVersion, out pClientVersion);

            if (bundle == null) return false;

            pUrlLive = bundle.UrlLive;
            pBundleSize = (int)bundle.Size;
            return true;
        }

        /// <summary>
        /// Returns the servers of the latest version in the version history.
        /// </summary>
        /// <returns>the servers, null if there is no version history or no version in it</returns>
        public XmlAppServer[] GetServers2() {
            if (_mMagicAppVersionHistory == null) return null;
            XmlVersion version = _mMagicAppVersionHistory.GetLatestVersion();
            if (version == null) {
                Globals.AssertFail("GetServers() failed, history without versions");
                return null;
            }
            return version.Servers;
        }

        public bool IsInitialized() {
            return isInit;
        }

        #region Functionality

        /// <summary>
        /// Saves the current client version in safe mode.
        /// </summary>
        public new void OnPreUpdate() {
            // Safe mode is set and the version id is kept unchanged.
            SetCachedVersion(ClientVersion, true);
        }

        /// <summary>
        /// Returns the cached version info, cachedversion.xml is loaded if needed.
        /// If there is none and version is set, a new one is saved with the main bundle version of the build info.
        /// </summary>
        /// <param name="version">if set to <c>true</c>, a missing cached version info is created.</param>
        /// <returns></returns>
        private XmlCachedVersionInfo GetCachedVersion(bool version) {
            // The file is read only once. Later calls use the in-memory copy.
            if (_cachedVersionInfo == null) _cachedVersionInfo = LoadCachedVersionInfo();

            if (_cachedVersionInfo == null) {
                // This needs ApplicationArguments.BuildInfo, which is loaded in its OnActivate.
                // With version false the result may be null.
                if (version) SetCachedVersion(EnsureRoot<ApplicationArguments>().BuildInfo.MainBundleVersion, false);
            }

            return _cachedVersionInfo;
        }

        /// <summary>
        /// Returns the maximum version which is reachable according to the available version history
        /// and the clients version
        /// </summary>
        /// <returns>the maximum reachable client id version id</returns>
        private int GetMaxReachableVersion() {
            // A main bundle change after the client's version caps the reachable version just
            // before it. Example: client 5, latest 9, change at 7 gives 6. A change at 5 or
            // earlier gives 9. The history must hold a version.
            var clientVersionId = ClientVersion;
            var latestVersionId = _mMagicAppVersionHistory.GetLatestVersion().Id;
            var maxReachable = latestVersionId;
            var maxInHistory = _mMagicAppVersionHistory.GetLatestMainBundleChangedId();
            if (maxInHistory > clientVersionId && maxReachable > maxInHistory - 1) maxReachable = maxInHistory - 1;
            return maxReachable;
        }

        /// <summary>
        /// Updates "Cached " folder with current infos.
        /// </summary>
        /// <param name="version">This is the main BundleVersion from AppConfig</param>
        /// <param name="safeMode">if set to <c>true</c> [safe mode].</param>
        private void SetCachedVersion(int version, bool safeMode) {
            // Every call writes cachedversion.xml and creates the directory first if needed.
            if (_cachedVersionInfo == null) _cachedVersionInfo = new XmlCachedVersionInfo();
            // and save it
            _cachedVersionInfo.Id = version;
            _cachedVersionInfo.SafeMode = safeMode;
            _cachedVersionInfo.BuildId = EnsureRoot<ApplicationArguments>().BuildInfo.BuildId;

            if (!new DirectoryInfo(GetCachedVersionInfoFilePath()).Exists)
                Globals.EnsureDirectoryPath(GetCachedVersionInfoFilePath());

            string path = GetCachedVersionInfoFilePath() + "/cachedversion.xml";
            Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.SetCachedVersion() - saving new cached version info, id: " + _cachedVersionInfo.Id + " to: " + path, null);
            XmlTools.SaveXml(path, _cachedVersionInfo);
        }

        /// <summary>
        /// Loads the version history from the cache, else from Resources/__VERSIONHISTORY__/clientversionhistory.
        /// </summary>
        private void CacheVersioningHistoryFiles() {
            // load history from cache and override loaded history if the cached version list is newer
            // than the precached one

            string cachePath = GetCachedVersionInfoFilePath() + "/CachedVersionHistory.xml";
            if (File.Exists(cachePath)) {
                Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Version History loading from cache, path='" + cachePath + "'", null);
                // The cached history comes first, then the bundled resource, and last a
                // one-version history, so a history is always set.
                SetClientHistory(new VersionHistory(cachePath));
            }

            // if failed, use pre-cached version history
            if (_mMagicAppVersionHistory == null) {
                var textAsset =
                    Resources.Load("__VERSIONHISTORY__/clientversionhistory") as TextAsset;

                if (textAsset != null) {
                    var clientVersionHistory = textAsset.bytes;
                    Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - Loading precached version history", null);
                    SetClientHistory(new VersionHistory(clientVersionHistory));
                }
                else {
                    Globals.ReportError("UpdateManager.UpdateOrdered() - failed to load precached version history " +
                                   "__VERSIONHISTORY__/clientversionhistory", null);

                    var magicAppVersionHistory = new VersionHistory();
                    // This minimal history keeps the later history lookups working without any
                    // file.
                    magicAppVersionHistory.AddVersion(true, true, null);
                    SetClientHistory(magicAppVersionHistory);
                }
            }

            if (_mMagicAppVersionHistory == null)
                Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.UpdateOrdered() - No cached version history, UpdateManager not functional.", null);
        }

        /// <summary>
        /// Loads cachedversion.xml from the cache directory.
        /// </summary>
        /// <returns>the cached version info, null if it is missing or could not be read</returns>
        private XmlCachedVersionInfo LoadCachedVersionInfo() {
            XmlCachedVersionInfo cachedVersionInfo = null;

            // Null means missing or unreadable. A read failure is logged and never thrown, and a
            // file of another type also yields null through as.
            if (!Directory.Exists(GetCachedVersionInfoFilePath())) return null;

            // Check if there is already the current version file
            string cachedVersionInfoPath = GetCachedVersionInfoFilePath() + "/cachedversion.xml";
            var cachedVersionInfoFile = new FileInfo(cachedVersionInfoPath);
            if (cachedVersionInfoFile.Exists)
                try {
                    Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - loading cached version info: " + cachedVersionInfoPath, null);
                    cachedVersionInfo = XmlTools.LoadXml(cachedVersionInfoPath, null, true) as XmlCachedVersionInfo;
                }
                catch (Exception) {
                    Globals.ReportErrorCategory(LogCat.STREAMING, "UpdateManager.LoadCachedVersionInfo() - unable to read cached version file: " + cachedVersionInfoPath, null);
                }

            return cachedVersionInfo;
        }

        /// <summary>
        /// Marks the cached bundles of the latest version as used for the maximum reachable version.
        /// </summary>
        /// <returns>the maximum reachable version</returns>
        public int MarkReachableBundles() {
            // Bundles known up to the latest version are marked as used with the version they
            // resolve to at the reachable version. Bundles that resolve to nothing are skipped.
            int currentUsedVersion = _mMagicAppVersionHistory.GetLatestVersion().Id;

            // fetch next used version
            int nextToBeuUsedVersion = GetMaxReachableVersion();

            EnsureRoot<AssetBundleManager>();

            int defaultVersion;
            foreach (var bundle in _mMagicAppVersionHistory.GetBundleIdsUpTo(currentUsedVersion)) {
                XmlBundle xmlBundle = _mMagicAppVersionHistory.FindBundleFromVersion(bundle, nextToBeuUsedVersion, out defaultVersion);
                if (xmlBundle != null) Caching.MarkAsUsed(xmlBundle.UrlLive, defaultVersion);
            }
            return nextToBeuUsedVersion;
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Load the history of the client.
        /// </summary>
        private void SetClientHistory(VersionHistory clientHistory) {
            _mMagicAppVersionHistory = clientHistory;
            // Bundles are marked before the version is saved. The saved version only moves
            // forward, never back.
            int version = MarkReachableBundles();

            // Only a higher reachable version is saved, and it is saved outside safe mode.
            if (version > ClientVersion) SetCachedVersion(version, false);
            Globals.TraceCategoryMessage(LogCat.STREAMING, "UpdateManager.UpdateHistory() - maxReachableVersion: " + version, null);
        }
    }
#endregion
