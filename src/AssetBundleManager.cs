/*
 * Streams asset bundles and scenes for States that request them, and tracks how often each owner
 * uses an asset so unused assets can be freed. Each request goes into activeBundles, with one
 * BundleEntry per bundle name and a list of callbacks on each entry. UpdateOrdered then starts at
 * most one download at a time, polls it, and delivers finished bundles by completing callbacks or
 * starting scene loads; finished entries are then removed. Once no entry has pending callbacks for
 * three consecutive updates, queued post-loading actions run one per update; when all are done the
 * manager goes idle and raises a BundleLoadedMessage. Asset usage counts are static and shared by
 * all owners: RegisterAssetUsage adds to them, NotifyObjectAdded subtracts one owner's share, and
 * OnLateUpdate unloads assets whose count is zero or below.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Serialization;
using Bitwise;
using Core;

/// <summary>
/// A State whose per-update work runs only while reservedProgressReady is false, that is, from the
/// first request until the post-loading phase ends.
/// </summary>
public class AssetBundleManager : State
{
    /// <summary>
    /// Prefix for assets stored inside bundles; FindAsset looks up "&lt;prefix&gt;/&lt;name&gt;" in
    /// each loaded bundle.
    /// </summary>
    public const string BUNDLED_ASSET_PREFIX = "__BUNDLED_ASSET__";

    /// <summary>
    /// Caps how many bundles StartPendingDownloads keeps in the Downloading state. It is also
    /// capped by loadedScenesCount, so no new download starts while an async scene load holds the
    /// only slot.
    /// </summary>
    private const int MAX_BUNDLES_LOADING_SIMULTANEOUSLY = 1;
    /// <summary>
    /// Initial value of loadedScenesCount, the number of free async scene-load slots.
    /// </summary>
    private const int MAX_SCENES_ASYNC_LOADING_SIMULTANEOUSLY = 1;

    /// <summary>
    /// Precached assets live under a Resources folder. Callers strip the Assets/Resources/ prefix
    /// from this path before calling Resources.Load, which expects paths relative to Resources.
    /// </summary>
    public const string PRECACHED_ASSETS_PATH = "Assets/Resources/__PRECACHED_BUNDLES__";
    /// <summary>
    /// XML listing which bundles and scenes are precached; PrecachedBundles reads it lazily.
    /// </summary>
    public const string PRECACHED_BUNDLES_XML = "Assets/Resources/__PRECACHED_BUNDLES__.xml";
    /// <summary>
    /// Appended to a scene's resource id to form the level name when the scene's bundle is
    /// precached.
    /// </summary>
    public const string PRECACHED_SUFFIX = "__PRECACHED__";

    /// <summary>
    /// Free async scene-load slots. Decremented when an async load starts, incremented in
    /// OnSceneLoadDone, and reset to MAX_SCENES_ASYNC_LOADING_SIMULTANEOUSLY on activation.
    /// </summary>
    private int loadedScenesCount;
    /// <summary>
    /// Scene bundles unloaded since the last completed loading cycle. GetLoadCounts adds this to
    /// both the finished count and the total, so they stay visible as finished until
    /// ProcessPostLoadingActions resets it.
    /// </summary>
    private int unloadedBundlesCount;

    /// <summary>
    /// Realtime timestamp of the last completed loading cycle; IsNewRequest counts only entries
    /// requested at or after it.
    /// </summary>
    private float reserveLoadingProgress;

    /// <summary>
    /// Retry and wait state for a download that reports full progress but never isDone. It belongs
    /// to the manager, not to an entry, and is reset whenever an entry's download is cleared.
    /// </summary>
    private int m_waitRetryCount;
    private float m_waitSomeTime;

    /// <summary>
    /// The scene import being loaded. Set when a load starts; cleared when it finishes or fails to
    /// start.
    /// </summary>
    public XmlAppSceneImport CurrentlyLoadedScene { get; private set; }

    /// <summary>
    /// True while idle, in which case UpdateOrdered skips all work. Any request or scheduled
    /// post-loading action sets it to false.
    /// </summary>
    private bool reservedProgressReady;
    /// <summary>
    /// Set while a non-additive scene request is pending or loading. It blocks a second
    /// non-additive request and delays additive scene loads until cleared.
    /// </summary>
    private bool returnedFromGame;
    /// <summary>
    /// Consecutive updates in which no bundle entry had pending callbacks; post-loading actions
    /// start only after it exceeds 2.
    /// </summary>
    private int stillLoadingCounter;

    /// <summary>
    /// One entry per bundle name, with scene bundles keyed by bundle id. Repeat requests for the
    /// same name append callbacks to the existing entry.
    /// </summary>
    private Dictionary<string, BundleEntry> activeBundles = new Dictionary<string, BundleEntry>();
    /// <summary>
    /// Actions queued by SchedulePostLoadingAction, run in list order after streaming settles.
    /// </summary>
    private List<PostLoadingAction> postLoadingActions = new List<PostLoadingAction>();

    /// <summary>
    /// Total usage count per asset across all owners; OnLateUpdate unloads entries at or below
    /// zero.
    /// </summary>
    private static Dictionary<Object, int> assetUsageCounts = new Dictionary<Object, int>();
    /// <summary>
    /// Per-owner usage counts, kept so NotifyObjectAdded can subtract exactly what one owner
    /// registered.
    /// </summary>
    private static Dictionary<MagicBehaviour, Dictionary<Object, int>> assetUsageByOwner = new Dictionary<MagicBehaviour, Dictionary<Object, int>>();

    public XmlPrecachedBundles PrecachedBundles
    {
        get
        {
            // If loading yields null the field stays null, and the next access tries to load
            // again.
            if (this.precachedBundles == null)
            {
                this.precachedBundles = XmlTools.LoadXml<XmlPrecachedBundles>(PRECACHED_BUNDLES_XML, true);
            }
            return this.precachedBundles;
        }
    }

    private XmlPrecachedBundles precachedBundles;

    #region manager functions

    /// <summary>
    /// Timers are cancelled before the base deactivation. Then every loaded bundle is unloaded with
    /// Unload(true), which also destroys objects loaded from it. All entries and post-loading
    /// actions are discarded without calling their cancel callbacks.
    /// </summary>
    public override void OnDeactivate()
    {
        this.CancelTimers();

        base.OnDeactivate();

        foreach (BundleEntry bundleEntry in this.activeBundles.Values)
        {
            if (bundleEntry.loadedBundle != null)
            {
                bundleEntry.loadedBundle.Unload(true);
            }
        }

        this.activeBundles.Clear();

        this.postLoadingActions.Clear();
    }

    /// <summary>
    /// Resets scheduling state: one free scene slot, idle, no non-additive load pending, and the
    /// settle counter at zero. A reserveLoadingProgress of 0 makes every entry count as new in
    /// IsNewRequest.
    /// </summary>
    public override void OnActivate()
    {
        base.OnActivate();

        this.loadedScenesCount = MAX_SCENES_ASYNC_LOADING_SIMULTANEOUSLY;

        this.reserveLoadingProgress = 0f;
        this.reservedProgressReady = true;
        this.returnedFromGame = false;
        this.stillLoadingCounter = 0;
    }

    /// <summary>
    /// Runs one step of the pipeline per update, but only while not idle and while the
    /// UpdateManager is active. The steps are: start and poll downloads, deliver downloaded
    /// bundles, remove finished entries, run queued callbacks, then advance post-loading actions.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.reservedProgressReady)
        {
            return;
        }

        UpdateManager updateManager = State.EnsureRoot<UpdateManager>();
        if (!updateManager.IsActive())
        {
            return;
        }

        // Completion and cancel callbacks are collected here and invoked only after the loops and
        // removals. That way a callback that issues a new request cannot change activeBundles
        // while it is being enumerated.
        List<System.Action> controlDeliveryActions = new List<System.Action>();
        List<string> bundlesDone = new List<string>();

        // Returns entries already Downloading plus any newly started; only these are polled this
        // update.
        List<BundleEntry> bundlesBeingFinished = this.StartPendingDownloads(bundlesDone);

        foreach (BundleEntry entry in bundlesBeingFinished)
        {
            this.UpdateDownload(entry, bundlesDone);
        }

        foreach (BundleEntry entry in this.activeBundles.Values)
        {
            this.DeliverReadyBundle(entry, controlDeliveryActions, bundlesDone);
        }

        // Removal waits until enumeration of activeBundles has ended, because removing inside the
        // loop would invalidate the enumerator.
        bundlesDone.ForEach(this.RemoveBundle);
        controlDeliveryActions.ForEach(action => action());

        // Runs after delivery, so the settle counter sees this update's final callback lists.
        this.ProcessPostLoadingActions();
    }

    /// <summary>
    /// Queues a callback that runs once streaming settles; clearing reservedProgressReady wakes
    /// UpdateOrdered. loadAction returns a success flag that decides whether onFinish or onCancel
    /// is called.
    /// </summary>
    public void SchedulePostLoadingAction(State state, string id, Markup.LoadCallback loadAction, System.Action onFinish, System.Action onCancel)
    {
        this.reservedProgressReady = false;
        Globals.TraceCategoryMessage(LogCat.STREAMING, "State '" + state + "' scheduled PostLoadingAction " + id, null);
        this.postLoadingActions.Add(new PostLoadingAction(state, loadAction, onFinish, onCancel));
    }

    #endregion

    #region API

    internal string[] LoadBundles(string bundleName, bool warnIfFailed = true)
    {
        return null;
    }

    /// <summary>
    /// Get all assets (e.g. file names) contained in an asset bundle. Returns null if the asset bundle is not loaded
    /// or doesn't contain an index.
    /// </summary>
    public string[] GetBundleContent(string bundleName, bool warnIfFailed = true, bool warnIfMissing = true)
    {
        BundleEntry foundEntry;
        if (!this.activeBundles.TryGetValue(bundleName, out foundEntry))
        {
            // Each failure path reports only when warnIfMissing is set. UpdateDownload passes
            // false here and logs its own message.
            if (warnIfMissing)
                Globals.ReportErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleName + "' not known", null);
            return null;
        }

        TextAsset bundleContentIndexAsset;

        // A precached bundle keeps its index as a Resources asset named "<bundleName>__INDEX__" in
        // the precached folder. A downloaded bundle carries it as __INDEX__.xml inside the bundle.
        if (foundEntry.isPrecached)
        {
            bundleContentIndexAsset = Resources.Load(PRECACHED_ASSETS_PATH.Replace("Assets/Resources/", string.Empty) + "/" + foundEntry.bundleName + "__INDEX__") as TextAsset;
        }
        else
        {
            // The entry is known, but its bundle is either not loaded yet or already released.
            if (foundEntry.loadedBundle == null)
            {
                if (warnIfMissing)
                    Globals.ReportErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleName + "' not loaded", null);
                return null;
            }

            bundleContentIndexAsset = foundEntry.loadedBundle.Load("__INDEX__.xml") as TextAsset;
        }

        if (bundleContentIndexAsset == null)
        {
            if (warnIfMissing)
                Globals.ReportErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleName + "' does not contain an index", null);
            return null;
        }

        // The index must deserialize to an XmlAppAssetBundleContent. Any other type becomes null
        // through the cast and is reported as a deserialization failure.
        XmlAssetBundleContent bundleIndex = XmlTools.LoadXmlFromString(bundleContentIndexAsset.text, null, true) as XmlAssetBundleContent;
        if (bundleIndex == null)
        {
            if (warnIfMissing)
                Globals.ReportErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleName + "' could not deserialize index", null);
            return null;
        }

        return bundleIndex.Names;
    }

    /// <summary>
    /// Returns -1 for an unknown bundle. Entries with no resolved version also report -1, the
    /// BundleEntry default.
    /// </summary>
    public int GetBundleVersion(string bundleName)
    {
        BundleEntry foundEntry;
        if (!this.activeBundles.TryGetValue(bundleName, out foundEntry))
        {
            return -1;
        }

        return foundEntry.version;
    }

    /// <summary>
    /// Sums progress over entries requested since the last completed cycle, plus scene bundles
    /// already unloaded and post-loading actions. An entry counts as finished once its callbacks
    /// list is empty. Bytes are counted only for entries that are neither precached nor already in
    /// Unity's cache (markedAsUsed).
    /// </summary>
    public void GetLoadCounts(out int loadedBytes, out int totalBytes, out int finishedCount, out int totalCount)
    {
        loadedBytes = 0;
        totalBytes = 0;
        finishedCount = this.unloadedBundlesCount;
        totalCount = this.unloadedBundlesCount;

        int pseudoLoadedBytes = 0;
        int pseudoTotalBytes = 0;

        foreach (BundleEntry entry in this.activeBundles.Values.Where(this.IsNewRequest))
        {
            // A pseudo entry has no callbacks left waiting but still has a download in flight.
            bool pseudo = (entry.callbacks == null || entry.callbacks.Count == 0) && entry.download != null;

            totalCount++;
            if (entry.callbacks == null || entry.callbacks.Count == 0)
            {
                finishedCount++;
            }

            if (!entry.markedAsUsed && !entry.isPrecached)
            {
                int currentLoadedBytes = 0;

                if (entry.download != null)
                {
                    // Example: progress 0.25 on a 4000000-byte bundle gives 1000000 loaded bytes;
                    // the int cast truncates any fraction.
                    currentLoadedBytes = (int)(entry.download.progress * entry.bundleSize);
                }
                else if (entry.downloadState == DownloadState.Downloaded)
                {
                    currentLoadedBytes = entry.bundleSize;
                }

                if (pseudo)
                {
                    pseudoTotalBytes += entry.bundleSize;
                    pseudoLoadedBytes += currentLoadedBytes;
                }
                else
                {
                    totalBytes += entry.bundleSize;
                    loadedBytes += currentLoadedBytes;
                }
            }
        }

        // Pseudo bytes are merged in only while real bytes are incomplete. Example: real 100/40
        // with pseudo 50/10 gives 150/50, while real 100/100 stays 100/100, so leftover downloads
        // cannot pull a full bar back.
        if (totalBytes != loadedBytes)
        {
            totalBytes += pseudoTotalBytes;
            loadedBytes += pseudoLoadedBytes;
        }

        // Each queued post-loading action adds one to the total and, once processed, one to the
        // finished count.
        foreach (PostLoadingAction entry in this.postLoadingActions)
        {
            totalCount++;
            if (entry.isProcessed)
            {
                finishedCount++;
            }
        }
    }

    /// <summary>
    /// Averages per-bundle progress: 1 for a loaded bundle or a downloaded precached one, the WWW
    /// progress while downloading, 0 otherwise. Example: one loaded bundle and one at 0.5 give
    /// 0.75. Unknown names trigger an assert and are left out of the average; if no name is known
    /// the result is 1.
    /// </summary>
    public float GetLoadProgress(string[] bundles)
    {
        float progress = 0;
        int bundlesRan = 0;

        foreach (string bundle in bundles)
        {
            BundleEntry foundEntry;
            if (!this.activeBundles.TryGetValue(bundle, out foundEntry))
            {
                Globals.Assert(false);
                continue;
            }
            if (foundEntry.loadedBundle != null || (foundEntry.isPrecached && foundEntry.downloadState == DownloadState.Downloaded))
                progress += 1f;
            else if (foundEntry.download != null)
                progress += foundEntry.download.progress;
            bundlesRan++;
        }

        if (bundlesRan == 0)
            return 1f;

        return progress / bundlesRan;
    }

    /// <summary>
    /// Maps a target path to its source through the current package's preprocessing file mappings
    /// for the build target from Globals.AndroidBuildTarget(). The first mapping whose target
    /// matches, and whose platform list is absent or contains that build target, wins. If none is
    /// found, the result is target itself when warnIfMissing is true, otherwise null.
    /// </summary>
    public static string LoadScene2(string target, bool warnIfMissing = false)
    {
        string currentPackage = Globals.GetDialogSettings().BsSelectedPackage;

        var templates = AppConfig.GetSection<XmlAppSectionPackages>();
        XmlAppPackage packageTemplate = templates.GetPackageTemplate(Globals.AndroidBuildTarget(), currentPackage);
        if (packageTemplate == null || packageTemplate.Preprocessing == null || packageTemplate.Preprocessing.FileMappings == null)
        {
            return warnIfMissing ? target : null;
        }

        var platforms = packageTemplate.Preprocessing.FileMappings.Where(mapping => mapping.Target.Equals(target) && (mapping.Platforms == null || ArrayExtensions.ContainsTarget(mapping.Platforms, Globals.AndroidBuildTarget())));
        string result = platforms.Select(mapping => mapping.Source).FirstOrDefault();

        return warnIfMissing && string.IsNullOrEmpty(result) ? target : result;
    }

    /// <summary>
    /// Resolves an asset through FindAsset and records the owner's use of it. If the direct lookup
    /// fails, it retries only when config has a dependencies section, id contains '/', and
    /// preciselyNamespaced is true. Each retry inserts one dependency after the first segment, in
    /// configured order. Example: "ui/icon.png" with dependencies base and extra tries
    /// "ui/base/icon.png", then "ui/extra/icon.png".
    /// </summary>
    public static Object LoadBundledAsset(MagicBehaviour owner, string id, bool preciselyNamespaced = true)
    {
        Object result = State.EnsureRoot<AssetBundleManager>().FindAsset(id);
        if (result != null)
        {
            RegisterAssetUsage(result, owner);
            return result;
        }
        if (!AppConfig.HasSection<XmlAppSectionDependencies>())
        {
            return null;
        }
        // Only the first '/' splits the id; the rest, including any further slashes, stays in the
        // asset part.
        int index = id.IndexOf('/');
        if (index < 0)
        {
            return null;
        }
        if (!preciselyNamespaced)
        {
            return null;
        }
        string partExcludingId = id.Remove(index);
        string arg = id.Substring(index + 1);
        XmlAppSectionDependencies instance = AppConfig.GetSection<XmlAppSectionDependencies>();
        foreach (string dependency in instance.Dependencies)
        {
            result = State.EnsureRoot<AssetBundleManager>().FindAsset(partExcludingId + "/" + dependency + "/" + arg);
            if (result != null)
            {
                RegisterAssetUsage(result, owner);
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a scene request and files it under its bundle. The scene id is looked up first among
    /// the package's own scenes, which are wrapped in a one-scene bundle whose id is name. Next it
    /// is looked up in configured scene bundles. Otherwise it falls back to a one-scene bundle that
    /// loads name as its resource path.
    /// </summary>
    public void LoadScene3(State state, string name, System.Action onFinish, System.Action onCancel, bool addToCurrentScene)
    {
        XmlAppSceneBundle sceneBundle;
        XmlAppSceneImport sceneImport;
        sceneImport = State.EnsureRoot<ApplicationArguments>().Package.Scenes.FirstOrDefault(scene => scene.GetSceneId().Equals(name));
        if (sceneImport != null)
        {
            sceneBundle = new XmlAppSceneBundle()
            {
                Id = name,
                Scenes = new XmlAppSceneImport[] { sceneImport }
            };
        }
        else if (this.TryGetSceneBundle(name, out sceneBundle))
        {
            sceneImport = sceneBundle.GetSceneImport(name);
        }
        else
        {
            Globals.WarnCategoryMessage(LogCat.STREAMING, "LoadScene, sceneId '" + name + "' not configured, check packages.xml / bundles.xml", null);
            sceneImport = new XmlAppSceneImport()
            {
                ResourcePath = name,
                SceneId = name
            };
            sceneBundle = new XmlAppSceneBundle()
            {
                Id = name,
                Scenes = new XmlAppSceneImport[] { sceneImport }
            };
        }

        // Only one non-additive scene may be pending; a second one is reported and dropped without
        // calling onCancel. The flag is cleared when that load finishes, fails to start, or is
        // cancelled.
        if (!addToCurrentScene)
        {
            if (returnedFromGame)
            {
                Globals.ReportErrorCategory(LogCat.STREAMING, "LoadScene additive=false was called while another non-additive scene was still not done loading.", null);
                return;
            }
            this.returnedFromGame = true;
        }

        // The SceneLoadRequest keeps addToCurrentScene as its additive flag.
        this.AddSceneRequest(sceneBundle, new SceneLoadRequest(state, onFinish, onCancel, sceneImport, addToCurrentScene));
    }

    /// <summary>
    /// Requests a plain bundle. onCancel runs at once if the bundle's source cannot be resolved;
    /// otherwise onFinish or onCancel runs in a later update, depending on how the download ends.
    /// </summary>
    public void RequestBundle(State state, string name, System.Action onFinish, System.Action onCancel)
    {
        this.AddBundleRequest(name, new LoadCallback(state, onFinish, onCancel));
    }

    /// <summary>
    /// Same as RequestBundle, but a new entry is a TocBundleEntry, which is always resolved as
    /// precached and never creates a WWW download.
    /// </summary>
    public void RequestBuiltInBundle(State state, string name, System.Action onFinish, System.Action onCancel)
    {
        this.AddBuiltInBundleRequest(name, new LoadCallback(state, onFinish, onCancel));
    }

    /// <summary>
    /// Subtracts everything this owner registered from the global counts and forgets the owner.
    /// Example: an asset with a total of 3, 2 of them from this owner, drops to 1; if it reaches 0,
    /// the next OnLateUpdate unloads it. Assets no longer in the global map are skipped.
    /// </summary>
    public static void NotifyObjectAdded(MagicBehaviour owner)
    {
        if (!assetUsageByOwner.ContainsKey(owner))
        {
            return;
        }

        Dictionary<Object, int> ownedAssets = assetUsageByOwner[owner];
        foreach (KeyValuePair<Object, int> usage in ownedAssets)
        {
            Object asset = usage.Key;
            if (assetUsageCounts.ContainsKey(asset))
            {
                assetUsageCounts[asset] = assetUsageCounts[asset] - usage.Value;
            }
        }

        assetUsageByOwner.Remove(owner);
    }

    /// <summary>
    /// Adds one use of the asset by the owner to both the per-owner and the global count. Null
    /// arguments are ignored, and GameObjects are rejected with a warning.
    /// </summary>
    public static void RegisterAssetUsage(Object asset, MagicBehaviour owner)
    {
        if (asset == null || owner == null)
        {
            return;
        }

        if (asset is GameObject)
        {
            Globals.WarnMessage("SetUsedAsset: " + asset.name + " owned by " + owner + " is a GameObject. Don't keep track of this in AssetBundleManager", null);
            return;
        }

        if (!assetUsageByOwner.ContainsKey(owner))
        {
            Dictionary<Object, int> ownedAssets = new Dictionary<Object, int>();
            ownedAssets.Add(asset, 1);
            assetUsageByOwner.Add(owner, ownedAssets);
        }
        else if (!assetUsageByOwner[owner].ContainsKey(asset))
        {
            assetUsageByOwner[owner].Add(asset, 1);
        }
        else
        {
            assetUsageByOwner[owner][asset] = assetUsageByOwner[owner][asset] + 1;
        }

        if (assetUsageCounts.ContainsKey(asset))
        {
            assetUsageCounts[asset] = assetUsageCounts[asset] + 1;
        }
        else
        {
            assetUsageCounts.Add(asset, 1);
        }
    }

    /// <summary>
    /// Withdraws the first request owned by state, but only while the bundle's download has not
    /// started. Other requests by the same state stay, and the cancel callback runs synchronously.
    /// </summary>
    public void CancelBundleRequest(State state, string nameBundle)
    {
        BundleEntry bundleEntry;
        if (!this.activeBundles.TryGetValue(nameBundle, out bundleEntry))
        {
            return;
        }

        if (bundleEntry.downloadState == DownloadState.NotStarted)
        {
            LoadCallback entryToCancel = bundleEntry.callbacks.Find(entry => entry.owner == state);
            if (entryToCancel != null)
            {
                bundleEntry.callbacks.Remove(entryToCancel);

                SceneLoadRequest sceneEntry = entryToCancel as SceneLoadRequest;
                // Clears the non-additive guard so another non-additive scene can be requested.
                if (sceneEntry != null && !sceneEntry.additive)
                {
                    this.returnedFromGame = false;
                }

                entryToCancel.cancelAction();

                // The projected count equals the number of remaining callbacks, so the entry is
                // dropped only when no callbacks are left.
                if (bundleEntry.callbacks.Select(entry => !entry.isProcessed).Count() == 0)
                {
                    this.activeBundles.Remove(nameBundle);
                }
            }
        }
    }

    /// <summary>
    /// Same logic as CancelBundleRequest, for entries created by RequestBuiltInBundle.
    /// </summary>
    public void CancelBuiltInBundleRequest(State state, string nameBundle)
    {
        BundleEntry bundleEntry;
        if (!this.activeBundles.TryGetValue(nameBundle, out bundleEntry))
        {
            return;
        }

        if (bundleEntry.downloadState == DownloadState.NotStarted)
        {
            LoadCallback entryToCancel = bundleEntry.callbacks.Find(entry => entry.owner == state);
            if (entryToCancel != null)
            {
                bundleEntry.callbacks.Remove(entryToCancel);

                SceneLoadRequest sceneEntry = entryToCancel as SceneLoadRequest;
                if (sceneEntry != null && !sceneEntry.additive)
                {
                    this.returnedFromGame = false;
                }

                entryToCancel.cancelAction();

                if (bundleEntry.callbacks.Select(entry => !entry.isProcessed).Count() == 0)
                {
                    this.activeBundles.Remove(nameBundle);
                }
            }
        }
    }

    /// <summary>
    /// Stops a scene request, matched by owner and scene id, while its bundle is NotStarted or
    /// Downloading. The bundle id comes from TryGetSceneBundle; if the scene has no configured
    /// bundle, nothing happens.
    /// </summary>
    public void StopLoadingScene3(State state, string name)
    {
        XmlAppSceneBundle sceneBundle;
        if (!this.TryGetSceneBundle(name, out sceneBundle))
        {
            return;
        }

        BundleEntry bundleEntry;
        if (!this.activeBundles.TryGetValue(sceneBundle.Id, out bundleEntry))
        {
            return;
        }

        SceneBundleEntry foundBundleEntry = bundleEntry as SceneBundleEntry;
        if (foundBundleEntry == null)
        {
            Globals.AssertFail("StopLoadingScene(" + state.GetType().Name + "," + name + "): SceneBundleEntry expected");
            return;
        }

        if (foundBundleEntry.downloadState == DownloadState.Downloading || foundBundleEntry.downloadState == DownloadState.NotStarted)
        {
            // downloaded is set when a WWW download is still in flight. Such an entry is kept even
            // when no callbacks are left.
            bool downloaded = false;

            if (foundBundleEntry.download != null)
            {
                downloaded = true;
            }

            LoadCallback entryToCancel = foundBundleEntry.callbacks.OfType<SceneLoadRequest>().Where(sceneEntry => (sceneEntry.owner == state) && (sceneEntry.sceneImport.GetSceneId().Equals(name))).FirstOrDefault();

            if (entryToCancel != null)
            {
                foundBundleEntry.callbacks.Remove(entryToCancel);

                SceneLoadRequest sceneEntry = entryToCancel as SceneLoadRequest;
                if (sceneEntry != null && !sceneEntry.additive)
                {
                    this.returnedFromGame = false;
                }

                entryToCancel.cancelAction();

                if (foundBundleEntry.callbacks.Select(entry => !entry.isProcessed).Count() == 0 && !downloaded)
                {
                    Globals.TraceCategoryMessage(LogCat.STREAMING, "removing bundle " + sceneBundle.Id, null);
                    bool result = this.activeBundles.Remove(sceneBundle.Id);
                    Globals.Assert(result);
                }
            }
        }
    }

    /// <summary>
    /// Finds the queued action whose load delegate equals the given one, removes it and calls its
    /// cancel callback. A delegate that is not found is reported as an error.
    /// </summary>
    public void StopPostLoadingAction3(Markup.LoadCallback postLoadingActionId)
    {
        PostLoadingAction foundEntry = this.postLoadingActions.FirstOrDefault(action => action.loadAction.Equals(postLoadingActionId));
        if (foundEntry == null)
        {
            Globals.ReportErrorCategory(LogCat.STREAMING, "StopPostLoadingAction: action not found", null);
            return;
        }

        this.postLoadingActions.Remove(foundEntry);
        foundEntry.cancelAction();
    }

    /// <summary>
    /// Drops a known bundle through UnloadBundle, which refuses while unprocessed callbacks remain.
    /// </summary>
    public void OnBundleLoadFailed(string bundleName)
    {
        BundleEntry foundEntry;
        if (!this.activeBundles.TryGetValue(bundleName, out foundEntry))
        {
            Globals.WarnCategoryMessage(LogCat.STREAMING, "UnloadBundle(" + bundleName + "): asset bundle not loaded", null);
            return;
        }

        this.UnloadBundle(foundEntry);
    }

    /// <summary>
    /// Frees every asset whose global count is zero or below. The assets are collected first
    /// because the dictionary cannot be modified while it is being enumerated.
    /// </summary>
    public static void OnLateUpdate()
    {
        List<Object> unusedAssets = new List<Object>();
        foreach (KeyValuePair<Object, int> usage in assetUsageCounts)
        {
            if (usage.Value <= 0)
            {
                unusedAssets.Add(usage.Key);
            }
        }

        Globals.LogCategoryTrace(LogCat.STREAMING, "removing " + unusedAssets.Count + " assets");

        foreach (Object asset in unusedAssets)
        {
            assetUsageCounts.Remove(asset);
            Resources.UnloadAsset(asset);
        }
    }

    #endregion

    #region private functions

    /// <summary>
    /// Cancels every callback of a failed entry, clears the list, and marks the entry for removal
    /// at the end of the current update.
    /// </summary>
    private void CancelAllStages(BundleEntry foundEntry, List<string> bundlesDone)
    {
        foreach (LoadCallback entry in foundEntry.callbacks)
        {
            SceneLoadRequest sceneEntry = entry as SceneLoadRequest;
            if (sceneEntry != null && !sceneEntry.additive)
            {
                this.returnedFromGame = false;
            }

            entry.cancelAction();
        }
        foundEntry.callbacks.Clear();
        bundlesDone.Add(foundEntry.bundleName);
    }

    /// <summary>
    /// Follows Dependency links from bundleId, looking each bundle up for the StandaloneWindows
    /// target. Returns the chain from the deepest dependency back to bundleId. Example: if C
    /// depends on B and B on A, the links are collected as C, B, A and returned as A, B, C. An
    /// unknown id yields a list holding one null.
    /// </summary>
    public List<XmlAppBundle> GetBundleChain(string bundleId)
    {
        XmlAppSectionBundles instance = AppConfig.GetSection<XmlAppSectionBundles>();

        XmlAppBundle foundBundle = instance.GetBundle(MagicBuildTarget.StandaloneWindows, bundleId);

        List<XmlAppBundle> bundles = new List<XmlAppBundle>();
        bundles.Add(foundBundle);

        while ((foundBundle != null) && (foundBundle.Dependency != null) && (foundBundle.Dependency.Length > 0))
        {
            foundBundle = instance.GetBundle(MagicBuildTarget.StandaloneWindows, foundBundle.Dependency);
            bundles.Add(foundBundle);
        }

        List<XmlAppBundle> returnBundles = new List<XmlAppBundle>();

        for (int i = bundles.Count - 1; i >= 0; i--) // reverse what we added
        {
            returnBundles.Add(bundles[i]);
        }

        return returnBundles;
    }

    /// <summary>
    /// Advances one Downloading entry; precached entries complete immediately. Otherwise the WWW is
    /// checked for an error, for completion, or for a stall where progress reached 1 without
    /// isDone. Once download is null, the entry is either marked Downloaded or all its callbacks
    /// are cancelled.
    /// </summary>
    private void UpdateDownload(BundleEntry foundEntry, List<string> bundlesDone)
    {
        if (foundEntry.isPrecached)
        {
            foundEntry.downloadState = DownloadState.Downloaded;
            double currentTime = Globals.RealtimeSinceStartup();
            Globals.TraceCategoryMessage(LogCat.STREAMING, "assetbundle " + foundEntry.bundleName + " pseudo-downloaded in " + (currentTime - foundEntry.downloadStartTime).ToString("0.000") + "s", null);
            return;
        }

        string URL = foundEntry.download.url;
        bool downloaded = true;

        if (foundEntry.download.error != null)
        {
            Globals.TraceCategoryMessage(LogCat.STREAMING, "AssetBundleManager: could not download asset " + foundEntry.bundleName + ", version=" + foundEntry.version + ": " + foundEntry.download.error + " (url=" + URL + ")", null);
            foundEntry.download = null;
            downloaded = false;
        }
        else if (foundEntry.download.isDone)
        {
            // A null assetBundle is only logged here; for plain entries the index check below then
            // fails the download.
            foundEntry.loadedBundle = foundEntry.download.assetBundle;
            if (foundEntry.loadedBundle == null)
                Globals.ReportErrorCategory(LogCat.STREAMING, "AssetBundleManager: could not instantiate assetbundle for asset "
                        + foundEntry.bundleName + ", version=" + foundEntry.version + ", url="
                        + URL, null);
            foundEntry.download = null;
        }
        else if (foundEntry.download.progress >= 1.0f)
        {
            // On a stall, waits 5 seconds of real time, then restarts the download. At retry
            // counts 0, 1 and 2 it restarts and counts up; at the fourth timeout, with the count
            // at 3, the download is abandoned. A restart leaves download non-null, so the block
            // below is skipped this update.
            if (this.m_waitSomeTime <= 0)
            {
                this.m_waitSomeTime = Globals.RealtimeSinceStartup() + 5.0f;
                Globals.ReportErrorCategory(LogCat.STREAMING, "Wir warten mal 5 Sekunden", null);
            }
            if (this.m_waitSomeTime <= Globals.RealtimeSinceStartup())
            {
                Globals.ReportErrorCategory(LogCat.STREAMING, "Timeout! isDone nicht gekommen", null);
                if (this.m_waitRetryCount > 2)
                {
                    foundEntry.download = null;
                    downloaded = false;
                }
                else
                {
                    this.m_waitRetryCount++;
                    this.m_waitSomeTime = 0.0f;
                    foundEntry.download = null;
                    foundEntry.download = WWW.LoadFromCacheOrDownload(foundEntry.url, foundEntry.version);
                }
            }
        }
        // Resets the manager-wide stall state for the next download.
        if (foundEntry.download == null)
        {
            m_waitSomeTime = 0.0f;
            m_waitRetryCount = 0;
            // Scene and ToC entries skip the index check. Any other entry counts as downloaded
            // only if GetBundleContent finds and parses an index; its messages are silenced here.
            if (downloaded && !(foundEntry is SceneBundleEntry) && !(foundEntry is TocBundleEntry))
            {
                string[] bundleContent = this.GetBundleContent(foundEntry.bundleName, true, false);
                if (bundleContent == null)
                {
                    Globals.TraceCategoryMessage(LogCat.STREAMING, "AssetBundleManager: could not download asset " + foundEntry.bundleName + ", version=" + foundEntry.version + ": empty bundle (download may failed)", null);
                    downloaded = false;
                }
            }
            if (downloaded)
            {
                foundEntry.downloadState = DownloadState.Downloaded;
                double currentTime = Globals.RealtimeSinceStartup();
                Globals.TraceCategoryMessage(LogCat.STREAMING, "assetbundle " + foundEntry.bundleName + " downloaded in " + (currentTime - foundEntry.downloadStartTime).ToString("0.00") + "s from " + URL, null);
            }
            else
            {
                // On failure, all callbacks are cancelled and the entry is queued for removal
                // through bundlesDone.
                this.CancelAllStages(foundEntry, bundlesDone);
            }
        }
    }

    /// <summary>
    /// Counts consecutive updates in which no entry has pending callbacks. From the third such
    /// update on, it runs the first unprocessed post-loading action, one per update. When all
    /// actions are processed, the manager returns to idle.
    /// </summary>
    private void ProcessPostLoadingActions()
    {
        bool isStreamingDone = true;

        foreach (BundleEntry entry in this.activeBundles.Values)
        {
            if (entry.callbacks.Count > 0)
            {
                isStreamingDone = false;
            }
        }

        if (isStreamingDone)
        {
            this.stillLoadingCounter++;
        }
        else
        {
            this.stillLoadingCounter = 0;
        }

        if (this.stillLoadingCounter > 2)
        {
            PostLoadingAction foundNextAction = this.postLoadingActions.FirstOrDefault(action => !action.isProcessed);
            if (foundNextAction != null)
            {
                float startTime = Globals.RealtimeSinceStartup();
                Globals.TraceCategoryMessage(LogCat.STREAMING, "starting postloading action for State " + foundNextAction.owner, null);
                // The action is marked processed before it runs; its boolean result decides
                // whether the complete or cancel callback runs.
                foundNextAction.isProcessed = true;
                bool success = foundNextAction.loadAction();
                Globals.TraceCategoryMessage(LogCat.STREAMING, "finished postloading action for State " + foundNextAction.owner + " in " + (Globals.RealtimeSinceStartup() - startTime).ToString("0.00") + "s", null);
                if (success)
                    foundNextAction.completeAction();
                else
                    foundNextAction.cancelAction();
                // Removes the head of the list after the action has run.
                this.postLoadingActions.RemoveAt(0);
            }

            // Also holds when the list is empty. The manager then goes idle, stamps the cycle end
            // that IsNewRequest compares against, raises BundleLoadedMessage from the root, and
            // clears the unloaded-bundle count reported by GetLoadCounts.
            if (this.postLoadingActions.All(entry => entry.isProcessed))
            {
                this.reservedProgressReady = true;
                this.postLoadingActions.Clear();
                this.reserveLoadingProgress = Globals.RealtimeSinceStartup();
                ControlNode.RaiseEventFromRoot(new SpatialGrid.BundleLoadedMessage(), true);

                this.unloadedBundlesCount = 0;
            }
        }
    }

    /// <summary>
    /// For a Downloaded entry, handles each unprocessed callback: plain requests are completed, and
    /// scene requests either start or finish a scene load. Under the SimulateInvalidBundles flag,
    /// bundles listed as invalid are cancelled instead. Processed callbacks are then removed, and a
    /// scene bundle with none left is unloaded and removed.
    /// </summary>
    private void DeliverReadyBundle(BundleEntry foundEntry, List<System.Action> controlDeliveryActions, List<string> bundlesDone)
    {
        if (foundEntry.downloadState != DownloadState.Downloaded)
        {
            return;
        }

        foreach (LoadCallback entry in foundEntry.callbacks)
        {
            if (entry.isProcessed)
                continue;

            // The invalid-bundle simulation applies only when the flag is on, the list exists, and
            // the name is in it; otherwise normal delivery proceeds.
            if (!Globals.IsRuntimeFlagEnabled(FeatureFlags.SimulateInvalidBundles) || Globals.InvalidBundles == null || !Globals.InvalidBundles.Contains(foundEntry.bundleName))
            {
                SceneLoadRequest sceneEntry = entry as SceneLoadRequest;

                if (sceneEntry == null)
                {
                    controlDeliveryActions.Add(entry.completeAction);
                    entry.isProcessed = true;
                    continue;
                }

                // A started async load finishes once its operation reports isDone. A blocking load
                // has no operation, so this branch just skips it until its timer calls
                // FinishSceneLoad.
                if (sceneEntry.loadStarted)
                {
                    if (sceneEntry.sceneOperation != null && sceneEntry.sceneOperation.isDone)
                    {
                        this.OnSceneLoadDone(sceneEntry);
                        controlDeliveryActions.Add(sceneEntry.completeAction);
                    }
                    continue;
                }

                // don't start loading of an additive scene while a non-additive scene is still loading.
                if (sceneEntry.additive && this.returnedFromGame)
                {
                    continue;
                }

                sceneEntry.loadStartTime = Globals.RealtimeSinceStartup();

                // Precached scenes are built under a suffixed level name. Example: resource id
                // Forest gives the level Forest__PRECACHED__.
                if (foundEntry.isPrecached)
                {
                    sceneEntry.levelName = sceneEntry.sceneImport.GetResourceId() + PRECACHED_SUFFIX;
                }
                else
                {
                    sceneEntry.levelName = sceneEntry.sceneImport.GetResourceId();
                }

                // On handheld platforms scenes load synchronously, whether or not a slot is free.
                if (PlatformSupport.IsHandheld())
                {
                    this.LoadSceneBlocking(sceneEntry);
                    continue;
                }

                // Without a free slot the request stays unstarted and is tried again next update.
                if (this.loadedScenesCount > 0)
                {
                    this.StartAsyncSceneLoad(sceneEntry, controlDeliveryActions);
                }
            }
            else
            {
                controlDeliveryActions.Add(entry.cancelAction);
                entry.isProcessed = true;
            }
        }

        foundEntry.callbacks.RemoveAll(entry => entry.isProcessed);

        // Scene bundles are released as soon as their scenes are loaded. Plain bundles stay in
        // activeBundles, so FindAsset can still read from them.
        if ((foundEntry.callbacks.Count == 0) && (foundEntry is SceneBundleEntry))
        {
            this.UnloadAssetBundle(foundEntry.loadedBundle);
            foundEntry.loadedBundle = null;
            bundlesDone.Add(foundEntry.bundleName);

            // This keeps the released bundle counted as finished in GetLoadCounts until the cycle
            // ends.
            this.unloadedBundlesCount++;
        }
    }

    internal Object FindAssetStub(string name)
    {
        return null;
    }

    /// <summary>
    /// True when any container starts with bundle, using string.StartsWith with its default
    /// culture-sensitive comparison.
    /// </summary>
    public static bool AnyStartsWith(string[] containers, string bundle)
    {
        return containers.Any(container => container.StartsWith(bundle));
    }

    /// <summary>
    /// Looks an asset up in three places, in order: Resources by the path without its extension,
    /// every loaded bundle under BUNDLED_ASSET_PREFIX with the full name, then the precached folder
    /// in Resources. Example: "ui/icon.png" tries Resources "ui/icon", then bundle path
    /// "__BUNDLED_ASSET__/ui/icon.png", then "__PRECACHED_BUNDLES__/ui/icon".
    /// </summary>
    private Object FindAsset(string name)
    {
        string resourcesPath = name;
        int dot = name.LastIndexOf('.');
        // Requiring dot > 0 keeps a name that starts with its only dot, such as ".cfg", unchanged.
        if (dot > 0)
        {
            resourcesPath = name.Remove(dot);
        }
        string bundlePath = BUNDLED_ASSET_PREFIX + "/" + name;

        Object found = Resources.Load(resourcesPath);
        if (found != null)
        {
            return found;
        }
        // The first loaded bundle that contains the path wins, in the dictionary's enumeration
        // order.
        BundleEntry bundleEntry = this.activeBundles.Values.Where(entry => entry.loadedBundle != null && entry.loadedBundle.Contains(bundlePath)).FirstOrDefault();
        if (bundleEntry != null)
        {
            return bundleEntry.loadedBundle.Load(bundlePath);
        }

        string precachedPath = PRECACHED_ASSETS_PATH + "/" + resourcesPath;
        precachedPath = precachedPath.Replace("Assets/Resources/", string.Empty);
        found = Resources.Load(precachedPath);
        return found;
    }

    /// <summary>
    /// Lists a bundle's files from configuration instead of from a loaded bundle. The bundle must
    /// appear in the current package's Bundles or DlcBundles. Asset bundles return their directory
    /// contents; DLC and other bundle kinds return an empty array.
    /// </summary>
    private string[] GetConfiguredBundleContent(string bundleId, bool warnIfFailed = true)
    {
        XmlAppPackage currentPackage = State.EnsureRoot<ApplicationArguments>().Package;
        if (currentPackage == null)
        {
            Globals.ReportErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): package is null", null);
            return null;
        }
        if (currentPackage.Bundles == null)
        {
            Globals.ReportErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): no bundles defined for package " + currentPackage.TemplateId, null);
            return null;
        }
        if (!(currentPackage.Bundles.Any(entry => entry.Id.Equals(bundleId)) || currentPackage.DlcBundles.Any(entry => entry.Id.Equals(bundleId))))
        {
            if (warnIfFailed)
                Globals.ReportErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): bundle not defined for package " + currentPackage.TemplateId, null);
            return null;
        }

        XmlAppBundle package = AppConfig.GetSection<XmlAppSectionBundles>().GetBundle(Globals.AndroidBuildTarget(), bundleId);
        if (package is XmlAppAssetBundle)
        {
            return this.GetAssetBundleFiles(package as XmlAppAssetBundle, bundleId, warnIfFailed).ToArray();
        }
        if (package is XmlAppDlcBundle)
        {
            return new string[0];
        }
        return new string[0];
    }

    /// <summary>
    /// For each configured directory, collects the files under Assets/&lt;directory&gt;, optionally
    /// without subdirectories. It skips .meta files and strips the Assets/ prefix. Example:
    /// Assets/Textures/a.png becomes Textures/a.png.
    /// </summary>
    private List<string> GetAssetBundleFiles(XmlAppAssetBundle foundBundle, string bundleId, bool warnIfFailed)
    {
        if (foundBundle == null)
        {
            if (warnIfFailed)
                Globals.ReportErrorCategory(LogCat.STREAMING, "bundle " + bundleId + " is not an asset bundle", null);
            return null;
        }
        List<string> stringList = new List<string>();
        foreach (XmlAppAssetBundleDirectory directory in foundBundle.Directories)
        {
            const string path = "Assets/";
            List<string> list = stringList;
            var source = Globals.GetDirectoryContent2(path + directory.Directory, directory.NoSubdirectories).Where(filePath => !filePath.EndsWith(".meta"));
            list.AddRange(source.Select(filePath => filePath.Substring(path.Length)));
        }
        return stringList;
    }

    /// <summary>
    /// Builds the base from the application's data path, or on the web player from the page URL
    /// with its query and last path segment removed. The bundle folder is &lt;package template
    /// id&gt;.Bundles: one level up on the web player, otherwise the bundlepath command-line value,
    /// or two levels up (three on Mac). Example: template Demo on Windows gives
    /// &lt;dataPath&gt;/../../Demo.Bundles/&lt;bundle&gt;.unity3d.
    /// </summary>
    private void GetLocalBundleUrl(string bundle, out string URL, out int byteCount)
    {
        string str = "file://" + Application.dataPath;
        if (Application.isWebPlayer)
        {
            str = Application.absoluteURL;
            int index = str.IndexOf('?');
            if (index > 0)
            {
                str = str.Remove(index);
            }
            index = str.LastIndexOf('/');
            if (index < 0)
            {
                Globals.AssertFail("could not parse Application.absoluteURL");
                str = string.Empty;
            }
            else
            {
                str = str.Remove(index);
            }
        }
        string path = State.EnsureRoot<ApplicationArguments>().PackageTemplateId + ".Bundles";
        string text = null;
        if (Application.isWebPlayer)
        {
            text = "../" + path;
        }
        else
        {
            text = Globals.GetCommandLineValue("bundlepath");
            if (string.IsNullOrEmpty(text))
            {
                text = (!Globals.IsMacPlatform()) ? "../../" + path : "../../../" + path;
            }
        }
        // A fixed size of 10485760 bytes (10 MiB) is reported for every local bundle.
        byteCount = 10485760;
        str = str + "/" + text;
        URL = str + "/" + bundle + ".unity3d";
    }

    /// <summary>
    /// True only when the precached XML has loaded and lists the name among its asset bundles.
    /// </summary>
    private bool IsBundlePrecached(string bundleName)
    {
        return this.PrecachedBundles != null && this.PrecachedBundles.AssetBundles.Contains(bundleName);
    }

    /// <summary>
    /// Finds the first configured scene bundle that the current package imports by id, that
    /// supports the build target, and that contains the scene id. Logs a warning and returns false
    /// when no package is configured.
    /// </summary>
    private bool TryGetSceneBundle(string sceneId, out XmlAppSceneBundle foundBundle)
    {
        foundBundle = null;

        XmlAppPackage package = State.EnsureRoot<ApplicationArguments>().Package;

        if (package == null)
        {
            Globals.WarnCategoryMessage(LogCat.STREAMING, "GetSceneBundle: package " + State.EnsureRoot<ApplicationArguments>().PackageTemplateId + " not configured", null);
            return false;
        }

        var templates = AppConfig.GetSection<XmlAppSectionBundles>();
        foundBundle = templates.Bundles.OfType<XmlAppSceneBundle>().SelectMany(bundle => package.Bundles, (bundle, import) => new Markup.BindingPair<XmlAppSceneBundle, XmlAppBundleImport>(bundle, import)).Where(pair => pair.First().Id.Equals(pair.Second().Id) && pair.First().IsPlatformSupported(Globals.AndroidBuildTarget()) && pair.First().Scenes.Any(scene => scene.GetSceneId().Equals(sceneId))).Select(pair => pair.First()).FirstOrDefault();

        return foundBundle != null;
    }

    /// <summary>
    /// False when no precached scene list exists; otherwise every scene in the bundle must appear
    /// in that list by scene id.
    /// </summary>
    private bool AreAllScenesPrecached(XmlAppSceneBundle foundBundle)
    {
        if (this.PrecachedBundles == null || this.PrecachedBundles.Scenes == null)
        {
            return false;
        }
        return foundBundle.Scenes.All(this.IsScenePrecached);
    }

    private bool IsScenePrecached(XmlAppSceneImport sceneImport)
    {
        return this.PrecachedBundles.Scenes.Any(scene => scene.GetSceneId().Equals(sceneImport.GetSceneId()));
    }

    /// <summary>
    /// Prefers the source path from the package file mappings. If that path fails to load, it warns
    /// and falls back to loading the asset name itself.
    /// </summary>
    private Object LoadMappedAsset(string assetName)
    {
        string mappedPath = LoadScene2(assetName, false);
        if (mappedPath != null)
        {
            Object mappedAsset = PlatformSupport.LoadPlatformAsset(mappedPath);
            if (mappedAsset != null)
            {
                return mappedAsset;
            }
            Globals.WarnCategoryMessage(LogCat.STREAMING, "asset '" + assetName + "': file mapping source " + mappedPath + " could not be found", null);
        }
        return PlatformSupport.LoadPlatformAsset(assetName);
    }

    /// <summary>
    /// Completion path for blocking loads, run by the timer one frame after LoadSceneBlocking.
    /// </summary>
    private void FinishSceneLoad(SceneLoadRequest foundEntry)
    {
        this.OnSceneLoadDone(foundEntry);
        foundEntry.completeAction();
    }

    /// <summary>
    /// Registers a request under name. A new entry is added only if its source resolves; otherwise
    /// the request is cancelled at once and nothing is stored. lastRequestTime is refreshed on
    /// every request, so existing entries count as new again in GetLoadCounts.
    /// </summary>
    private void AddBundleRequest(string name, LoadCallback bundleRequest)
    {
        this.reservedProgressReady = false;

        BundleEntry existingBundleEntry;
        if (!this.activeBundles.TryGetValue(name, out existingBundleEntry))
        {
            existingBundleEntry = new BundleEntry(name);

            if (!this.PrepareBundle(existingBundleEntry))
            {
                bundleRequest.cancelAction();
                return;
            }

            this.activeBundles.Add(name, existingBundleEntry);
        }

        existingBundleEntry.lastRequestTime = Globals.RealtimeSinceStartup();

        existingBundleEntry.callbacks.Add(bundleRequest);
    }

    /// <summary>
    /// Same as AddBundleRequest, with a TocBundleEntry for a new name. If the name already exists
    /// as another entry type, the request joins that entry.
    /// </summary>
    private void AddBuiltInBundleRequest(string name, LoadCallback bundleRequest)
    {
        this.reservedProgressReady = false;

        BundleEntry existingBundleEntry;
        if (!this.activeBundles.TryGetValue(name, out existingBundleEntry))
        {
            existingBundleEntry = new TocBundleEntry(name);

            if (!this.PrepareBundle(existingBundleEntry))
            {
                bundleRequest.cancelAction();
                return;
            }

            this.activeBundles.Add(name, existingBundleEntry);
        }

        existingBundleEntry.lastRequestTime = Globals.RealtimeSinceStartup();

        existingBundleEntry.callbacks.Add(bundleRequest);
    }

    /// <summary>
    /// Scene requests are keyed by bundle id, so several scenes of one bundle share a single entry
    /// and a single download.
    /// </summary>
    private void AddSceneRequest(XmlAppSceneBundle bundle, SceneLoadRequest sceneRequest)
    {
        this.reservedProgressReady = false;

        BundleEntry existingBundleEntry;
        if (!this.activeBundles.TryGetValue(bundle.Id, out existingBundleEntry))
        {
            existingBundleEntry = new SceneBundleEntry(bundle);

            if (!this.PrepareBundle(existingBundleEntry))
            {
                sceneRequest.cancelAction();
                return;
            }

            this.activeBundles.Add(bundle.Id, existingBundleEntry);
        }

        existingBundleEntry.lastRequestTime = Globals.RealtimeSinceStartup();

        existingBundleEntry.callbacks.Add(sceneRequest);
    }

    /// <summary>
    /// Resolves where the bundle comes from. For bundles to be downloaded, it also records whether
    /// Unity's cache already holds url at version, which keeps them out of the byte counts.
    /// </summary>
    private bool PrepareBundle(BundleEntry bundleEntry)
    {
        if (!this.ResolveBundleSource(bundleEntry))
            return false;
        if (!bundleEntry.isPrecached)
            bundleEntry.markedAsUsed = Caching.MarkAsUsed(bundleEntry.url, bundleEntry.version);
        return true;
    }

    private bool PrepareTocBundle(TocBundleEntry bundleEntry)
    {
        bundleEntry.isPrecached = true;
        return true;
    }

    /// <summary>
    /// Sets isPrecached, url, version and bundleSize. ToC entries are always precached. A scene
    /// bundle whose scenes are all precached stays precached unless the UpdateManager offers a
    /// version above MainBundleVersion; other scene bundles need an UpdateManager URL or use the
    /// local URL. Plain bundles are checked against the precached bundle list instead.
    /// </summary>
    private bool ResolveBundleSource(BundleEntry bundleEntry)
    {
        {
            TocBundleEntry tocBundle = bundleEntry as TocBundleEntry;
            if (tocBundle != null)
                return this.PrepareTocBundle(tocBundle);
        }

        bool useUpdateMechanism = Globals.GetSettings().GsEnableUpdateManager;

        {
            SceneBundleEntry sceneBundleEntry = bundleEntry as SceneBundleEntry;
            if (sceneBundleEntry != null)
            {
                if (this.AreAllScenesPrecached(sceneBundleEntry.sceneBundle))
                {
                    if (useUpdateMechanism)
                    {
                        UpdateManager updateManager = State.EnsureRoot<UpdateManager>();
                        bool result = updateManager.TryGetBundleUrl(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.bundleSize);
                        // Example: with MainBundleVersion 5, an offered version 6 switches to
                        // downloading. Version 5, a negative version, or a failed lookup keeps the
                        // precached copy.
                        bundleEntry.isPrecached = !(result && (bundleEntry.version >= 0) && (bundleEntry.version > State.EnsureRoot<ApplicationArguments>().BuildInfo.MainBundleVersion));
                    }
                    else
                    {
                        bundleEntry.isPrecached = true;
                    }
                }
                else
                {
                    if (useUpdateMechanism)
                    {
                        UpdateManager updateManager = State.EnsureRoot<UpdateManager>();
                        if (!updateManager.TryGetBundleUrl(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.bundleSize))
                        {
                            Globals.ReportErrorCategory(LogCat.STREAMING, "ondemand scene bundle " + bundleEntry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
                            return false;
                        }
                    }
                    else
                    {
                        this.GetLocalBundleUrl(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.bundleSize);
                    }
                }
                return true;
            }
        }

        if (useUpdateMechanism)
        {
            UpdateManager updateManager = State.EnsureRoot<UpdateManager>();
            bool result = updateManager.TryGetBundleUrl(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.bundleSize);

            int loadedBundleVersion = State.EnsureRoot<ApplicationArguments>().BuildInfo.MainBundleVersion;
            // If nothing newer than the built-in version is offered, a precached copy is used with
            // the built-in version. Without a precached copy, a failed lookup is an error, and an
            // offered version that is not newer is downloaded as given.
            if (!result || bundleEntry.version <= loadedBundleVersion)
            {
                if (this.IsBundlePrecached(bundleEntry.bundleName))
                {
                    bundleEntry.version = loadedBundleVersion;
                    bundleEntry.isPrecached = true;
                }
                else if (!result)
                {
                    Globals.ReportErrorCategory(LogCat.STREAMING, "ondemand asset bundle " + bundleEntry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
                    return false;
                }
            }
        }
        else
        {
            // Without the update mechanism no version is known, so downloads do not use Unity's
            // cache.
            bundleEntry.version = -1;
            if (this.IsBundlePrecached(bundleEntry.bundleName))
            {
                bundleEntry.isPrecached = true;
            }
            else
            {
                this.GetLocalBundleUrl(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.bundleSize);
            }
        }

        return true;
    }

    /// <summary>
    /// Frees a scene slot, clears the non-additive guard for non-additive scenes, and marks the
    /// request processed so DeliverReadyBundle removes it.
    /// </summary>
    private void OnSceneLoadDone(SceneLoadRequest foundBundle)
    {
        if (!foundBundle.additive)
            this.returnedFromGame = false;
        this.CurrentlyLoadedScene = null;
        this.loadedScenesCount++;
        double startingTime = Globals.RealtimeSinceStartup();
        Globals.TraceCategoryMessage(LogCat.STREAMING, "scene " + foundBundle.sceneImport.GetResourceId() + " loaded in " + (startingTime - foundBundle.loadStartTime).ToString("0.000") + "s", null);
        foundBundle.isProcessed = true;
    }

    /// <summary>
    /// Starts an additive or a replacing async load. If Unity returns no operation, the request is
    /// cancelled through the deferred actions. Otherwise it holds a scene slot until
    /// OnSceneLoadDone gives it back.
    /// </summary>
    private void StartAsyncSceneLoad(SceneLoadRequest foundBundle, List<System.Action> controlDeliveryActions)
    {
        Globals.TraceCategoryMessage(LogCat.STREAMING, "Start Load Scene (1)", null);
        this.CurrentlyLoadedScene = foundBundle.sceneImport;
        foundBundle.sceneOperation = foundBundle.additive ? Application.LoadLevelAdditiveAsync(foundBundle.levelName) : Application.LoadLevelAsync(foundBundle.levelName);
        if (foundBundle.sceneOperation == null)
        {
            Globals.TraceCategoryMessage(LogCat.STREAMING, "Start Load Scene (2)", null);
            this.CurrentlyLoadedScene = null;
            foundBundle.isProcessed = true;
            Globals.TraceCategoryMessage(LogCat.STREAMING, "Application.LoadLevel[Additive]Async failed", null);
            controlDeliveryActions.Add(foundBundle.cancelAction);
            if (!foundBundle.additive)
                this.returnedFromGame = false;
            return;
        }

        Globals.TraceCategoryMessage(LogCat.STREAMING, "Start Load Scene (2)", null);
        foundBundle.loadStarted = true;
        this.loadedScenesCount--;

        Globals.TraceCategoryMessage(LogCat.STREAMING, "starting async loading of scene '" + foundBundle.levelName + "'", null);
    }

    /// <summary>
    /// Marks the entry Downloading and stamps the start time. Precached entries need no WWW; others
    /// use Unity's versioned cache when version &gt;= 0, and a plain WWW otherwise.
    /// </summary>
    private bool StartDownload(BundleEntry foundEntry)
    {
        foundEntry.downloadStartTime = Globals.RealtimeSinceStartup();
        foundEntry.downloadState = DownloadState.Downloading;

        if (foundEntry.isPrecached)
        {
            Globals.TraceCategoryMessage(LogCat.STREAMING, "starting to pseudo-download " + foundEntry.bundleName, null);
            return true;
        }

        Globals.TraceCategoryMessage(LogCat.STREAMING, "starting to download " + foundEntry.url + ", version=" + foundEntry.version, null);
        if (foundEntry.version >= 0)
        {
            foundEntry.download = WWW.LoadFromCacheOrDownload(foundEntry.url, foundEntry.version);
        }
        else
        {
            foundEntry.download = new UnityEngine.WWW(foundEntry.url);
        }

        return true;
    }

    /// <summary>
    /// Capacity is min(MAX_BUNDLES_LOADING_SIMULTANEOUSLY, loadedScenesCount) minus the entries
    /// already Downloading. Example: with one free slot and nothing downloading, the first
    /// NotStarted entry starts. While an async scene load holds the slot, capacity is 0 and only
    /// running downloads are polled.
    /// </summary>
    private List<BundleEntry> StartPendingDownloads(List<string> bundlesDone)
    {
        List<BundleEntry> bundlesToStartLoad = this.activeBundles.Values.Where(entry => entry.downloadState == DownloadState.Downloading).ToList();

        const int minBundlesToLoad = MAX_BUNDLES_LOADING_SIMULTANEOUSLY;

        int bundlesToLoad = System.Math.Min(minBundlesToLoad, this.loadedScenesCount);
        int numberOfNeededBundles = bundlesToLoad - bundlesToStartLoad.Count();

        if (numberOfNeededBundles > 0)
        {
            IEnumerable<BundleEntry> newBundlesToLoad = this.activeBundles.Values.Where(entry => entry.downloadState == DownloadState.NotStarted);

            // Entries are only changed, never added or removed, while activeBundles.Values is
            // enumerated; failed ones go to bundlesDone for later removal.
            newBundlesToLoad = newBundlesToLoad.Take(numberOfNeededBundles);
            foreach (BundleEntry foundEntry in newBundlesToLoad)
            {
                if (this.StartDownload(foundEntry))
                {
                    bundlesToStartLoad.Add(foundEntry);
                }
                else
                {
                    // cancel this bundle since loading failed.
                    foreach (var stage in foundEntry.callbacks)
                    {
                        SceneLoadRequest sceneEntry = stage as SceneLoadRequest;
                        if (sceneEntry != null && !sceneEntry.additive)
                        {
                            this.returnedFromGame = false;
                        }

                        stage.cancelAction();
                    }
                    foundEntry.callbacks.Clear();
                    bundlesDone.Add(foundEntry.bundleName);
                }
            }
        }

        return bundlesToStartLoad;
    }

    /// <summary>
    /// Loads the scene synchronously, then schedules FinishSceneLoad one frame later to complete
    /// the request. loadStarted is set first, so DeliverReadyBundle does not start the scene again
    /// while the timer is pending.
    /// </summary>
    private void LoadSceneBlocking(SceneLoadRequest foundBundle)
    {
        foundBundle.loadStarted = true;

        double currentTime = Globals.RealtimeSinceStartup();
        this.CurrentlyLoadedScene = foundBundle.sceneImport;

        if (foundBundle.additive)
        {
            Application.LoadLevelAdditive(foundBundle.levelName);
        }
        else
        {
            Application.LoadLevel(foundBundle.levelName);
        }

        double time = Globals.RealtimeSinceStartup() - currentTime;
        Globals.TraceCategoryMessage(LogCat.STREAMING, "State '" + foundBundle.owner + "' requested scene '" + foundBundle.levelName + "', loaded from AssetDatabase or Assets/Resources (blocking) in " + time.ToString("0.000") + "s", null);

        Timer.ScheduleAfterFrames(() => this.FinishSceneLoad(foundBundle), 1);
    }

    /// <summary>
    /// Unload(Application.isEditor): in the editor, objects loaded from the bundle are destroyed
    /// too; in a player they stay alive after the bundle is released.
    /// </summary>
    private void UnloadAssetBundle(AssetBundle foundBundle)
    {
        if (foundBundle == null)
            return;
        System.Action unload = () => foundBundle.Unload(Application.isEditor);
        unload();
    }

    /// <summary>
    /// Refuses, with an error, while any callback is unprocessed; otherwise unloads the bundle and
    /// removes the entry.
    /// </summary>
    private void UnloadBundle(BundleEntry foundEntry)
    {
        if (foundEntry.callbacks.Count != 0 && !foundEntry.callbacks.All(entry => entry.isProcessed))
        {
            Globals.ReportErrorCategory(LogCat.STREAMING, "UnloadBundle(" + foundEntry.bundleName + "): asset bundle still loading", null);
            return;
        }

        if (foundEntry.loadedBundle != null)
        {
            foundEntry.loadedBundle.Unload(Application.isEditor);
        }

        this.activeBundles.Remove(foundEntry.bundleName);
    }

    private void RemoveBundle(string name)
    {
        this.activeBundles.Remove(name);
    }

    /// <summary>
    /// Keep track of NEW bundles only (bundles for which the request will get a response after the last global loading progress request).
    /// </summary>
    private bool IsNewRequest(BundleEntry entry)
    {
        // Example: the last cycle ended at 12.0 s. An entry last requested at 15.3 s counts, while
        // one last requested at 8.0 s does not.
        return entry.lastRequestTime >= this.reserveLoadingProgress;
    }

    #endregion

    /// <summary>
    /// Per-bundle state shared by every request for that name.
    /// </summary>
    private class BundleEntry
    {
        public AssetBundle loadedBundle;
        public string bundleName;
        public int bundleSize;
        /// <summary>
        /// Set when Unity's cache already held the bundle; such bundles add no bytes in
        /// GetLoadCounts.
        /// </summary>
        public bool markedAsUsed;
        public bool isPrecached;
        public double lastRequestTime;
        public DownloadState downloadState;
        public double downloadStartTime;
        public string url;
        public WWW download;
        /// <summary>
        /// Pending requests. They are removed as they complete or are cancelled, and an empty list
        /// marks the entry as finished.
        /// </summary>
        public List<LoadCallback> callbacks = new List<LoadCallback>();
        /// <summary>
        /// -1 means no version, so StartDownload does not use the cache.
        /// </summary>
        public int version = -1;

        public BundleEntry(string id)
        {
            this.bundleName = id;
            this.downloadState = DownloadState.NotStarted;
        }
    }

    private class LoadCallback : PendingRequest
    {
        public LoadCallback(State owner, System.Action completeAction, System.Action cancelAction)
            : base(owner, completeAction, cancelAction)
        {
        }
    }

    /// <summary>
    /// Base for queued requests: an owner plus complete and cancel callbacks. isProcessed marks a
    /// request whose outcome has been delivered or is already in progress.
    /// </summary>
    private class PendingRequest
    {
        public System.Action cancelAction;
        public bool isProcessed;
        public System.Action completeAction;
        public State owner;

        protected PendingRequest(State owner, System.Action completeAction, System.Action cancelAction)
        {
            this.owner = owner;
            this.completeAction = completeAction;
            this.cancelAction = cancelAction;
        }
    }

    private class PostLoadingAction : PendingRequest
    {
        /// <summary>
        /// Returns success; false sends the action to cancelAction instead of completeAction.
        /// </summary>
        public Markup.LoadCallback loadAction;

        public PostLoadingAction(State owner, Markup.LoadCallback loadAction, System.Action completeAction, System.Action cancelAction)
            : base(owner, completeAction, cancelAction)
        {
            this.loadAction = loadAction;
        }
    }

    private class SceneBundleEntry : BundleEntry
    {
        public XmlAppSceneBundle sceneBundle;

        public SceneBundleEntry(XmlAppSceneBundle sceneBundle)
            : base(sceneBundle.Id)
        {
            this.sceneBundle = sceneBundle;
        }
    }

    /// <summary>
    /// Bundle entry that ResolveBundleSource always marks as precached; GetNames reads a ToC.txt
    /// asset from its loaded bundle.
    /// </summary>
    private class TocBundleEntry : BundleEntry
    {
        private string[] m_toc;

        private TextAsset m_tocAsset;

        public TocBundleEntry(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the non-empty lines of ToC.txt, or null when no bundle is loaded or the asset is
        /// missing. The asset and the parsed list are cached after the first success. Splitting on
        /// both '\n' and '\r' and dropping empty strings handles CRLF line endings.
        /// </summary>
        public string[] GetNames()
        {
            if (this.loadedBundle != null)
            {
                this.m_tocAsset = this.m_tocAsset ?? (this.loadedBundle.Load("ToC.txt") as TextAsset);
                if (this.m_tocAsset == null)
                {
                    return null;
                }
                return this.m_toc ?? (this.m_toc = this.m_tocAsset.text.Split(new char[] { '\n', '\r' }).Where(name => !string.IsNullOrEmpty(name)).ToArray());
            }
            return null;
        }
    }

    /// <summary>
    /// Scene load state. loadStarted and sceneOperation track the async or blocking load, and
    /// levelName is fixed when loading starts.
    /// </summary>
    private class SceneLoadRequest : LoadCallback
    {
        public bool loadStarted;
        public bool additive;
        public AsyncOperation sceneOperation;
        public string levelName;
        public XmlAppSceneImport sceneImport;
        public double loadStartTime;

        public SceneLoadRequest(State owner, System.Action completeAction, System.Action cancelAction, XmlAppSceneImport sceneImport, bool additive)
            : base(owner, completeAction, cancelAction)
        {
            this.sceneImport = sceneImport;
            this.additive = additive;
        }
    }

    /// <summary>
    /// Holds a fixed set of bundle names and reads their average load progress from the manager on
    /// demand.
    /// </summary>
    public class BundleGroupProgress
    {
        public string[] bundleNames;

        public BundleGroupProgress(IEnumerable<string> bundleNames)
        {
            this.bundleNames = bundleNames.ToArray();
        }

        public float GetProgress()
        {
            return State.EnsureRoot<AssetBundleManager>().GetLoadProgress(this.bundleNames);
        }
    }

    public enum BundleKind
    {
        Unspecified = 0,
        Standard = 1,
        Scene = 2,
    }

    /// <summary>
    /// Per-entry lifecycle. Entries only move forward, from NotStarted through Downloading to
    /// Downloaded.
    /// </summary>
    private enum DownloadState
    {
        NotStarted = 0,
        Downloading = 1,
        Downloaded = 2,
    }
}
