using System;
using System.IO;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game as the player does (the first scene's object with the menu mode) and runs frames.
/// </summary>
public static class GameStart
{
    public static void LoadFirstScene()
    {
        // The component on this object starts the chain on the frames that follow.
        new GameObject("ModeGameMenu").AddComponent<ModeGameMenu>();
    }

    /// <summary>Loads the first scene and runs the start chain into the main menu.</summary>
    public static StateGameMenuMain StartIntoMainMenu()
    {
        LoadFirstScene();
        // Waits for the menu to be active and the init state gone, for at most 600 frames;
        // otherwise the assertion fails the test.
        Assert.True(RunUntil(() => State.EnsureRoot<StateGameMenuMain>().IsActive() && !State.EnsureRoot<StateInit>().IsActive(), 600));
        return State.EnsureRoot<StateGameMenuMain>();
    }

    /// <summary>Starts into the main menu and names the player on the profile screen that the first start opens.</summary>
    public static StateGameMenuMain StartAsNamedPlayer(string name)
    {
        StateGameMenuMain menu = StartIntoMainMenu();
        // Six backspaces first, to clear a name of up to six characters already in the field.
        GameTest.Type(State.EnsureRoot<StatePlayerProfile>().TextInputEnterNick, "\b\b\b\b\b\b" + name);
        GameTest.Click(menu.ButtonBack);
        return menu;
    }

    /// <summary>The mode selection that the main menu's Play opens, its pages settled.</summary>
    public static StateGameMenuModeSelection OpenModeSelection(StateGameMenuMain menu)
    {
        GameTest.Click(menu.ButtonPlay);
        FrameLoop.Run(90);
        return State.EnsureRoot<StateGameMenuModeSelection>();
    }

    /// <summary>The track selection that the mode's button opens there, its pages settled.</summary>
    public static StateGameMenuTrackSelection OpenTrackSelection(StateGameMenuMain menu, string mode)
    {
        // The button id is "ButtonPlay" followed by the mode name.
        GameTest.Click(((Control)OpenModeSelection(menu).RootControl).GetControlById<Control>("ButtonPlay" + mode));
        FrameLoop.Run(90);
        return State.EnsureRoot<StateGameMenuTrackSelection>();
    }

    /// <summary>Runs frames until the condition holds (at most the given count); returns whether it holds.</summary>
    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        // done is checked before each frame and once more at the end; with maxFrames 0 no frame
        // runs.
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            FrameLoop.RunFrame();
        }
        return done();
    }

    /// <summary>Points Resources at a copy of the shipped resources in the given folder, to be broken by a test.</summary>
    public static string CopyResources(string folder)
    {
        string copy = Path.Combine(folder, "Resources");
        // Every file is copied with its path under Resources.Folder kept; File.Copy throws if a
        // target already exists.
        foreach (string file in Directory.GetFiles(Resources.Folder, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(copy, Path.GetRelativePath(Resources.Folder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // Switched only after copying, since the copying reads from the old folder.
        Resources.Folder = copy;
        return copy;
    }
}
