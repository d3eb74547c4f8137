/*
 * Boots the game from its first scene and checks where the start chain ends. With the shipped
 * resources it reaches the main menu with its managers active. With a settings copy that names an
 * unknown package it stops in a fatal error state instead. Resources.Folder is captured when the
 * test object is built and put back in Dispose, so a test that changes it leaves the next one
 * unaffected.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    private readonly string resources = Resources.Folder;

    public override void Dispose()
    {
        Resources.Folder = resources;
        base.Dispose();
    }

    [Fact]
    public void TheFirstSceneStartsTheChainIntoTheMainMenu()
    {
        GameStart.LoadFirstScene();

        // Both conditions must hold at once, so the wait ends only after the init state is no
        // longer active, not as soon as the menu state appears.
        Assert.True(GameStart.RunUntil(() => State.EnsureRoot<StateGameMenuMain>().IsActive() && !State.EnsureRoot<StateInit>().IsActive(), 600));

        MagicApplication application = MagicApplication.RefreshRoot();
        Assert.IsType<MagicGame>(application);
        Assert.IsType<ModeGameMenu>(application.ChildList.Single());
        Assert.IsType<StateGameMobileMenuMain>(State.EnsureRoot<ModeGameMenu>().ChildList.Last());
        Assert.True(State.EnsureRoot<MenuBarManager>().IsActive());
        Assert.True(State.EnsureRoot<SoundGroupManager>().IsActive());
        Assert.True(State.EnsureRoot<StateTouchScreenKeyboard>().IsActive());
        Assert.Equal("World", State.EnsureRoot<GameArgumentsBase>().Edition.Id);
        Assert.Equal("en", State.EnsureRoot<UserConfigManager>().Config.Language);
    }

    [Fact]
    public void APackageThatTheSettingsLackEndsTheStartInTheFatalErrorScreen()
    {
        string copy = GameStart.CopyResources(DataFolder);
        string settings = Path.Combine(copy, "GameSettings.xml");
        // Only the package id in the copied settings changes, so the expected message names
        // "Nowhere" as the package that could not be obtained.
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("PackageId=\"MagicSki\"", "PackageId=\"Nowhere\""));
        GameStart.LoadFirstScene();

        // The wait's result is not asserted; the Single, type-name and message checks that follow
        // carry the test.
        GameStart.RunUntil(() => ControlNode.GetRoot() != null && ControlNode.GetRoot().ChildList.Any(c => c.GetType().Name == "StateFatalError"), 100);

        ControlNode fatal = ControlNode.GetRoot().ChildList.Single();
        Assert.Equal("StateFatalError", fatal.GetType().Name);
        Assert.Equal("Failed to obtain Package 'Nowhere' (see Packages.xml)", fatal.GetType().GetField("Message").GetValue(fatal));
        Assert.False(MagicApplication.RefreshRoot().IsActive());
    }
}
