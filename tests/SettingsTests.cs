/*
 * Tests for the game's settings and resource layer: app arguments and editions, the string table,
 * the protobuf serializer, the encrypted XmlDictionary, the version history and bundle loading
 * through the update and asset bundle managers. Tests that need app arguments first build them
 * with StartArguments. BrokenSettingsTests runs the loader on a copy of the resources with the
 * bundle list removed.
 */
using System.IO;
using System.Linq;
using App.Serialization;
using Bitwise;
using Core;
using Scheduling;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// A state that records which loading callback fired, so a test can check whether a load
    /// succeeded or read the failure report.
    /// </summary>
    public class BundleUser : State
    {
        public string Result;
        public LoadFailureReport Report;
        protected override void OnAllResourcesLoaded() { Result = "loaded"; }
        protected override void OnLoadingResult(LoadFailureReport report) { Report = report; }
    }

    /// <summary>
    /// Attaches the arguments under the control root, loads the app config and then runs one late
    /// update, in that order, so the returned arguments have their settings.
    /// </summary>
    private static GameArgumentsBase StartArguments()
    {
        ControlNode.EnsureRoot();
        GameArgumentsBase arguments = State.EnsureRoot<GameArgumentsBase>();
        ControlNode.GetRoot().AddChild(arguments);
        AppConfig.LoadAppConfig(true);
        arguments.OnLateUpdate();
        return arguments;
    }

    [Fact]
    public void TheEditionFromTheSettingsAnswersTrackIdsAndNames()
    {
        GameArgumentsBase arguments = StartArguments();
        // The edition must be set from the settings before any edition-dependent lookup.
        arguments.SetEdition(((XmlGameSettings)arguments.GameSettings).GetDefaultEdition());

        Assert.Equal("MagicSki", arguments.Package.TemplateId);
        Assert.Equal(new[] { "en", "de" }, arguments.Edition.Languages);
        Assert.Equal(2, arguments.GetTrackId("Forest"));
        Assert.Equal("Glacier", arguments.GetTrackName(3));
        // An unknown track name gives -1.
        Assert.Equal(-1, arguments.GetTrackId("Nowhere"));
        Assert.Equal(1, arguments.BuildInfo.MainBundleVersion);
        Assert.Equal("http://localhost:8080/magicski", arguments.Package.Servers.Single().UrlList);
    }

    [Fact]
    public void StringsTranslateForTheActiveLanguageAndFallBack()
    {
        ControlNode.EnsureRoot();
        // The table is destroyed and reloaded so no language set by an earlier test carries over.
        StringTable.Destroy();
        StringTable.GetData();
        StringTable.Set("language", "de");

        Assert.Equal("Schnee", StringTable.Translate("SNOW"));
        Assert.Equal("fallback", StringTable.TranslateWithDefault("NO_SUCH_KEY", "fallback"));
        // Without a fallback, a missing key translates to itself.
        Assert.Equal("NO_SUCH_KEY", StringTable.Translate("NO_SUCH_KEY"));

        StringTable.Set("language", LanguageCodes.GetLanguageCodes()[SystemLanguage.English]);
        Assert.Equal("Snow", StringTable.Translate("SNOW"));
        Assert.Equal("de-DE", LanguageCodes.GetCulture(null, "de").Name);
        // An unknown language code falls back to the en-GB culture.
        Assert.Equal("en-GB", LanguageCodes.GetCulture(null, "xx").Name);
    }

    [Fact]
    public void SerializerKeepsSubtypesThroughProtobufAndBase64()
    {
        Assert.True(MagicSerializer.InitializeContractTypes());
        // The array holds two different subtypes of XmlAppBundle, so the round trip has to keep
        // each element's concrete type.
        XmlAppBundle[] bundles = { new XmlAppDlcBundle { Id = "Dlc" }, new XmlAppSceneBundle { Id = "Scenes", Scenes = new[] { new XmlAppSceneImport { SceneId = "Menu", ResourcePath = "Scenes/Menu.unity" } } } };

        string text = System.Convert.ToBase64String(MagicSerializer.Serialize(bundles));
        XmlAppBundle[] back = MagicSerializer.DeserializeBase64<XmlAppBundle[]>(text);

        Assert.IsType<XmlAppDlcBundle>(back[0]);
        Assert.Equal("Menu", ((XmlAppSceneBundle)back[1]).GetSceneImport("Menu").GetResourceId());
        // Bytes that cannot be read give null, not an exception.
        Assert.Null(MagicSerializer.Deserialize<XmlAppBundle[]>(new byte[] { 0xFF, 0xFF, 0xFF }));
    }

    [Fact]
    public void XmlDictionaryRoundTripsItsEntriesEncryptedWithTheNickname()
    {
        XmlDictionary<int> scores = new XmlDictionary<int>("Anna");
        scores["Alpine"] = 3;
        scores["Forest"] = 12;

        string text = scores.ToString();
        // The text can only be read back with the same nickname it was written with.
        XmlDictionary<int> back = XmlDictionary<int>.Deserialize(text, "Anna");

        // The key names do not appear in the output in plain form.
        Assert.DoesNotContain("Alpine", text);
        Assert.Equal(12, back["Forest"]);
        Assert.Equal(2, back.Dictionary.Count);
        // An empty string gives null.
        Assert.Null(XmlDictionary<int>.Deserialize(string.Empty));
    }

    [Fact]
    public void VersionHistoryFindsTheNewestBundleUpToAVersionAndSavesItsXml()
    {
        VersionHistory history = new VersionHistory(File.ReadAllBytes(Path.Combine(Resources.Folder, "__VERSIONHISTORY__", "clientversionhistory.xml")));
        // AddVersion returns the new version's id, used here for the second Gui bundle.
        int second = history.AddVersion(false, false, null);
        history.AddBundle(1, "Gui", "http://localhost/gui1", null, "md5a", 10);
        history.AddBundle(second, "Gui", "http://localhost/gui2", null, "md5b", 20);

        int found;
        // Asking for version 1 returns the bundle added for version 1.
        Assert.Equal("http://localhost/gui1", history.FindBundleFromVersion("Gui", 1, out found).UrlLive);
        Assert.Equal(20, history.FindBundleFromVersion("Gui", second, out found).Size);
        // found reports the version whose bundle was returned, here 2.
        Assert.Equal(2, found);
        Assert.Equal(1, history.GetLatestMandatoryId());

        history.SetFilePath(Path.Combine(DataFolder, "history.xml"));
        // Saving also writes a readable plaintext file, history_plaintext.xml, next to
        // history.xml, which the XPath query checks.
        history.Save();
        System.Xml.XmlDocument saved = new System.Xml.XmlDocument();
        saved.LoadXml(File.ReadAllText(Path.Combine(DataFolder, "history_plaintext.xml")));
        Assert.Equal("md5b", saved.SelectSingleNode("//Version[@Id='2']/Bundles/Bundle[@Id='Gui']/@MD5").Value);
    }

    [Fact]
    public void PrecachedBundlesLoadAndUnknownOnesFailIntoAReport()
    {
        StartArguments();
        // Both managers must be under the root before the user state asks for bundles.
        ControlNode.GetRoot().AddChild(State.EnsureRoot<AssetBundleManager>());
        ControlNode.GetRoot().AddChild(State.EnsureRoot<UpdateManager>());
        BundleUser user = State.EnsureRoot<BundleUser>();
        ControlNode.GetRoot().AddChild(user);

        user.PrintTree("Strings");
        user.LoadScene2("Menu");
        // Loading runs over several frames, so the frame loop is advanced before the result is
        // checked.
        FrameLoop.Run(10);
        Assert.Equal("loaded", user.Result);

        user.PrintTree("Tracks");
        FrameLoop.Run(10);
        // Asking for "Tracks" fails and is recorded in the report as the only failed bundle.
        Assert.Equal(new[] { "Tracks" }, user.Report.failedBundles);
        // The update manager writes a cached version file into the data folder.
        Assert.True(File.Exists(Path.Combine(DataFolder, "UpdateManager", "cachedversion.xml")));
        Assert.Equal(1, State.EnsureRoot<UpdateManager>().ClientVersion);
    }
}

public class BrokenSettingsTests : GameTest
{
    /// <summary>
    /// The resources folder is kept when the test is built, so Dispose can put it back.
    /// </summary>
    private readonly string resources = Resources.Folder;

    [Fact]
    public void MissingBundleListSendsTheLoaderToTheRetryScreen()
    {
        string copy = GameStart.CopyResources(DataFolder);
        // The copied resources lose their precached bundle list.
        File.Delete(Path.Combine(copy, "__PRECACHED_BUNDLES__.xml"));

        ControlNode.EnsureRoot();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ApplicationArguments>());
        ControlNode.GetRoot().AddChild(State.EnsureRoot<StateInitLoad>());
        // Twenty frames are enough for the loader to fail and switch to the retry state.
        FrameLoop.Run(20);

        Assert.True(State.EnsureRoot<StateInitRetry>().IsActive());
    }

    public override void Dispose()
    {
        // The folder is restored before the base cleanup, so later tests read the original
        // resources.
        Resources.Folder = resources;
        base.Dispose();
    }
}
