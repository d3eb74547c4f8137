using System;
using System.IO;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// Starts each test on a fresh scene, clock and input, with saved data in a folder of its own; the platform a test
/// picks is put back afterwards. A test presses the mouse and touches the screen as a player does.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A new Guid per test, so tests never share or find each other's saved data.
    /// </summary>
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "magicski-tests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Read when the test object is built, before a test can change the platform.
    /// </summary>
    private readonly RuntimePlatform platform = Application.platform;

    protected GameTest()
    {
        // The clock and input are reset at both ends of a test.
        FrameLoop.Reset();
        Directory.CreateDirectory(DataFolder);
        Application.persistentDataPath = DataFolder;
    }

    public virtual void Dispose()
    {
        Application.platform = platform;
        FrameLoop.Reset();
        // Removes everything the test saved, folder and all.
        Directory.Delete(DataFolder, true);
    }

    // a state of the game put under the root, as the start puts it there
    public static T Add<T>() where T : State
    {
        T state = State.EnsureRoot<T>();
        // Added only when not active, so calling Add twice does not put the state under the root
        // twice.
        if (!state.IsActive()) ControlNode.GetRoot().AddChild(state);
        return state;
    }

    // the shipped settings and edition, the string table, the player's profile and the bundle loader, as the start leaves them
    public static void StartTheGame()
    {
        ControlNode.EnsureRoot();
        Bitwise.AppConfig.LoadAppConfig(true);
        Core.StringTable.Destroy();
        Core.StringTable.GetData();
        GameArgumentsBase arguments = Add<GameArgumentsBase>();
        arguments.OnLateUpdate();
        arguments.SetEdition(((XmlGameSettings)arguments.GameSettings).GetDefaultEdition());
        Add<ProfileManager>();
        Add<AssetBundleManager>();
        Add<UpdateManager>();
    }

    // the mouse at a point of the screen (GUI coordinates, from the top left), the left button held or not
    protected static void Mouse(Vector2 point, bool down)
    {
        // GUI y runs from the top and input y from the bottom, so a point 10 from the top is
        // Screen.height − 10.
        Input.mousePosition = new Vector3(point.x, Screen.height - point.y, 0f);
        Input.SetKey(KeyCode.Mouse0, down);
        FrameLoop.RunFrame();
    }

    // a press and release, then the frame in which the root node runs the GUI action it queued
    public static void Click(Vector2 point)
    {
        Mouse(point, true);
        Mouse(point, false);
        FrameLoop.RunFrame();
    }

    // a press and release in the middle of a control of a screen
    public static void Click(Magic.Gui.Unity.Controls.Control control)
    {
        Click(control.GetBounds().center);
    }

    // keys typed into a text field that a press focused
    public static void Type(TextInput field, string keys)
    {
        Click(field);
        Input.inputString = keys + "\n"; // the return closes a handheld's keyboard
        FrameLoop.RunFrame();
        // Cleared so the next frames do not type the keys again.
        Input.inputString = string.Empty;
    }

    // the options from the main menu's settings button on a handheld (where the pages swipe), once settled
    protected static StateGameMobileOptions OpenOptions(StateGameMenuMain menu)
    {
        Application.platform = RuntimePlatform.Android;
        Click(menu.ButtonSettings);
        FrameLoop.Run(90);
        return (StateGameMobileOptions)State.EnsureRoot<StateGameOptions>();
    }

    // a finger across the screen to the next page, then the frames for the swipe to settle
    protected static void SwipeToNextPage()
    {
        Touch(new Vector2(400f, 250f), TouchPhase.Began);
        // From 392 down to 240 in steps of 8, twenty moves.
        for (float x = 392f; x >= 240f; x -= 8f)
        {
            Touch(new Vector2(x, 250f), TouchPhase.Moved);
        }
        Touch(new Vector2(240f, 250f), TouchPhase.Ended);
        Touch(Vector2.zero, TouchPhase.Canceled);
        FrameLoop.Run(90);
    }

    // a finger on the screen at a point (GUI coordinates), as the device reports it (from the bottom left)
    protected static void Touch(Vector2 point, TouchPhase phase)
    {
        // Canceled stands for the finger lifted, so there are no touches at all.
        Input.touches = phase == TouchPhase.Canceled ? new Touch[0] : new[] { new Touch { fingerId = 0, phase = phase, position = new Vector2(point.x, Screen.height - point.y) } };
        FrameLoop.RunFrame();
    }
}
