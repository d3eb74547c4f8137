/*
 * Tests for the in-game ads (AdManagerIga, AdContents, the Iga ad section of the app config) and
 * for the web view and native tools plugins. Each test builds its managers on a root node and
 * steps the fixed frame loop. It then checks the stats of each location, the click links and
 * Application.LastOpenedURL. StartAds and StartWebView do the shared setup in a fixed order: root
 * node and app config first, then the managers that read them. Tests that change a global flag or
 * a dialog setting put it back in a finally block, so later tests start from the default.
 */
using System.Collections.Generic;
using Ads;
using App.Serialization;
using Bitwise;
using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    // a menu screen that shows an ad location, registered with StateIga as the main menu does
    public class StateAdsTestMenu : State
    {
        public override void OnActivate()
        {
            base.OnActivate();
            SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "AdsTestMenu", null));
            State.EnsureRoot<StateIga>().ChangeToState(this);
        }
    }

    // the settings, the edition, the player's profile and the bundle loader, then the ad manager
    private static AdManagerIga StartAds(string edition)
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        GameArgumentsBase arguments = Add<GameArgumentsBase>();
        arguments.OnLateUpdate();
        // The edition decides whether the ads come up: with "World" the manager initializes and
        // serves location 1, and with "Alps" it stays uninitialized (see
        // AnAdManagerWithoutItsBundleStaysUninitializedAndAnswersNothing).
        arguments.Edition = new XmlAppEdition { Id = edition };
        Add<UserConfigManager>();
        Add<ProfileManager>();
        Add<AssetBundleManager>();
        Add<UpdateManager>();
        AdManagerIga ads = Add<AdManagerIga>();
        // With the stub clock this is ten steps of 1/60 s, about 0.17 s of game time, before the
        // manager is handed back.
        FrameLoop.Run(10);
        return ads;
    }

    private static WebViewPluginManager StartWebView()
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        // The language is set before the web view exists; the opened URLs below carry it as
        // lang=de.
        State.EnsureRoot<UserConfigManager>().Config.Language = "de";
        WebViewPluginManager web = Add<WebViewPluginManager>();
        FrameLoop.RunFrame();
        return web;
    }

    [Fact]
    public void TheAdManagerReadsTheEditionsAdsAndCountsViewsAndClicksPerLocation()
    {
        AdManagerIga ads = StartAds("World");

        Assert.True(ads.IsInitialized);
        Assert.Equal("AdMenu", ads.GetChild(1).name);
        Assert.Equal("http://localhost/ads/menu", ads.GetClickUrl(1));
        Assert.Equal(string.Empty, ads.GetClickUrl(7));
        ads.CountView(1);
        ads.CountView(1);
        ads.CountClick(1);
        // Location 7 has no ad and its click URL is empty, so this click adds no stats. Below, a
        // single entry remains: location 1, resource 101, 2 views and 1 click.
        ads.CountClick(7);

        Geometry.ProfileStats.LocationStats stats = Assert.Single(ads.GetChildrenOfType());
        Assert.Equal(new[] { 1, 101, 2, 1 }, new[] { stats.LocationId, stats.ResourceId, stats.ViewCount, stats.ClickCount });
        // The next assertion expects location 1's view count to read 0 once CreateEditorProxy has
        // run.
        ads.CreateEditorProxy();
        Assert.Equal(0, Assert.Single(ads.GetChildrenOfType()).ViewCount);
    }

    [Fact]
    public void TheAdScreenShowsTheAdOnItsButtonAndAClickOpensTheAdsPage()
    {
        AdManagerIga ads = StartAds("World");
        State.EnsureRoot<GuiTests.GuiTestApplication>().GuiSkin = GUI.skin;
        // The string table is destroyed and loaded again, so this test uses a fresh copy rather
        // than one left by an earlier test.
        StringTable.Destroy();
        StringTable.GetData();
        Add<StateIga>();
        StateAdsTestMenu menu = Add<StateAdsTestMenu>();
        FrameLoop.Run(2);
        Button button = ((Control)menu.RootControl).GetControlById<Button>("ButtonIgaMenu");

        Assert.True(button.Visible);
        Assert.Equal("AdMenu", button.GetStyle().normal.background.name);
        // The ad screen's first display counted one view for location 1.
        Assert.Equal(1, ads.GetChildrenOfType()[0].ViewCount);

        // GUI positions count y from the top, mouse positions from the bottom. With the stub
        // screen height of 720, a button centred at y = 100 gives a mouse y of 620.
        Input.mousePosition = new Vector3(button.GetCenter().x, Screen.height - button.GetCenter().y, 0f);
        // The button is held for one frame and then released. The two frames that follow let the
        // click open the page.
        Input.SetKey(KeyCode.Mouse0, true);
        FrameLoop.RunFrame();
        Input.SetKey(KeyCode.Mouse0, false);
        FrameLoop.Run(2);

        Assert.StartsWith("http://localhost/ads/menu?target=mobile&lang=", Application.LastOpenedURL);
        Assert.Equal(1, ads.GetChildrenOfType()[0].ClickCount);
    }

    [Fact]
    public void TheWebViewOpensThePageWithItsQueryParametersAndClosesWhenThePageAnswers()
    {
        WebViewPluginManager web = StartWebView();

        web.OpenUrl("http://localhost/news");
        // The web view appends target, lang (German, from StartWebView), app and platform to a URL
        // that has no query yet.
        Assert.Equal("http://localhost/news?target=mobile&lang=de&app=com.valmebex.oc18.mobile&platform=Android", Application.LastOpenedURL);
        Assert.True(web.IsActive());

        // Within two frames the page answers "close", which closes the view and becomes
        // ReturnParams.
        FrameLoop.Run(2);
        Assert.False(web.IsActive());
        Assert.Equal(new[] { "close" }, web.ReturnParams);
    }

    [Fact]
    public void NativeToolsAsksTheNativeSideForMemoryOnceTheFlagIsOn()
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        Globals.SetRuntimeFlag(FeatureFlags.NativeMemoryInfo, true);
        try
        {
            Add<NativeToolsPluginManager>();

            // the native side is not on this machine: it answers nothing
            Assert.NotNull(Globals.CurrentProvider);
            Assert.Equal(string.Empty, Globals.CurrentProvider());
            Assert.Equal(string.Empty, NativeToolsPluginManager.EnsureRoot());
        }
        finally
        {
            Globals.SetRuntimeFlag(FeatureFlags.NativeMemoryInfo, false);
        }
    }

    [Fact]
    public void FromTheStartTheMainMenusAdButtonShowsTheAdCountsItsViewAndAClickOpensItsPage()
    {
        StateGameMenuMain menu = GameStart.StartIntoMainMenu();
        AdManagerIga ads = State.EnsureRoot<AdManagerIga>();
        // the menu binds its ads as it comes up and StateIga binds them again on its first display: two views
        Assert.True(GameStart.RunUntil(() => ads.IsInitialized, 60)); // its bundle is in
        Assert.Equal(2, ads.GetChildrenOfType()[0].ViewCount);
        Click(menu.ButtonBack); // from the profile screen that the first start opens
        Button button = ((Control)menu.RootControl).GetControlById<Button>("ButtonIgaMenu");

        Assert.True(button.IsVisibleInHierarchy());
        Assert.Equal("AdMenu", button.GetStyle().normal.background.name);

        Click(button);

        Assert.StartsWith("http://localhost/ads/menu?target=mobile&lang=en", Application.LastOpenedURL);
        Assert.Equal(1, ads.GetChildrenOfType()[0].ClickCount);
    }

    // the rules the jobs rest on

    [Fact]
    public void AnIgaItemIsFoundByItsIdAndLocationTogether()
    {
        AppConfig.LoadAppConfig(true);
        XmlAppSectionIgaAds ads = AppConfig.GetSection<XmlAppSectionIgaAds>();

        // An item is found only when both the control id and the location id match: the right id
        // with location 2 gives null, and so does the right location with another id.
        Assert.Equal(1, ads.GetIgaItem("ButtonIgaMenu", 1).LocationId);
        Assert.Null(ads.GetIgaItem("ButtonIgaMenu", 2));
        Assert.Null(ads.GetIgaItem("ImageIgaMenu", 1));
    }

    [Fact]
    public void AdContentsSkipOtherEditionsAndIncompleteEntriesAndAFailedDownloadLeavesNoImage()
    {
        ControlNode.EnsureRoot();
        State.EnsureRoot<GameArgumentsBase>().Edition = new XmlAppEdition { Id = "World" };
        AdContents contents = new AdContents(
            "<AdContents>" +
            "<AdContent locationid='1' resourceid='5' resourceurl='http://localhost/ads/a.png' clickurl='http://localhost/a' edition='World' />" +
            "<AdContent locationid='2' resourceid='6' resourceurl='Iga/World/AdMenu.png' edition='Alps' />" +
            "<AdContent locationid='3' resourceurl='Iga/World/AdMenu.png' />" +
            "<AdContent locationid='4' resourceid='8' />" +
            "</AdContents>");

        // Only the first entry is complete and belongs to World. The second is for Alps, the third
        // has no resourceid and the fourth has no resourceurl, so location 1 alone gets stats.
        Assert.Equal(new[] { 1 }, contents.GetStats().ConvertAll(s => s.LocationId));
        Assert.Equal("http://localhost/a", contents.GetContent(1).ClickUrl);
        contents.StartDownloads();
        contents.Update();
        // After one Update the download from the local address has left no texture for location 1.
        Assert.Null(contents.GetContent(1).Texture);
    }

    [Fact]
    public void AnAdManagerWithoutItsBundleStaysUninitializedAndAnswersNothing()
    {
        AdManagerIga ads = StartAds("Alps");

        Assert.False(ads.IsInitialized);
        Assert.Null(ads.GetChild(1));
        Assert.Equal(string.Empty, ads.GetClickUrl(1));
        Assert.Empty(ads.GetChildrenOfType());
    }

    [Fact]
    public void APluginAnswerWaitsForTheSimulatedNetworkDelayAndAQueryGetsMoreParameters()
    {
        WebViewPluginManager web = StartWebView();
        // A 0.5 s delay is 30 frames at 60 frames a second. After 20 frames (about 0.33 s) the
        // view is still open, and after 40 frames (about 0.67 s) it has closed.
        Globals.GetDialogSettings().GsSimulateNetworkDelay = 0.5f;
        try
        {
            web.OpenUrl("http://localhost/news?id=3");
            // The URL already has a query, so the added parameters follow with & rather than ?.
            Assert.StartsWith("http://localhost/news?id=3&target=mobile&lang=de&", Application.LastOpenedURL);

            FrameLoop.Run(20);
            Assert.True(web.IsActive());
            Assert.False(web.GetRoot());
            FrameLoop.Run(20);
            Assert.False(web.IsActive());
        }
        finally
        {
            Globals.GetDialogSettings().GsSimulateNetworkDelay = 0f;
        }
    }

    [Fact]
    public void BackWhileTheWebViewIsOpenGoesToThePageNotToTheScreens()
    {
        WebViewPluginManager web = StartWebView();
        bool consumed = false;

        // While the view is open, the escape event is consumed. Once RemoveSelf has run, the same
        // event is left for the screens.
        web.OnEvent(new EscapeBinding(), ref consumed);
        Assert.True(consumed);

        web.RemoveSelf();
        consumed = false;
        web.OnEvent(new EscapeBinding(), ref consumed);
        Assert.False(consumed);
    }
}
