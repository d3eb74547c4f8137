using Core;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Abstract root application state, reached as a singleton through RefreshRoot.
/// </summary>
public abstract class MagicApplication : State
{
    /// <summary>
    /// The server's URL that should be used for profile exchange. If <code>null</code>, profile exchange is not supported.
    /// </summary>
    public virtual string ProfileExchangeServer
    {
        get
        {
            return null;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Clearing the static lets RefreshRoot create a fresh instance instead of returning the
        // destroyed one.
        instance = null;
    }
    public override void OnActivate()
    {
        base.OnActivate();
        // The sound manager is attached before the queued child states and the touch keyboard
        // after them.
        Parent.AddChild(State.EnsureRoot<SoundGroupManager>());
        foreach (State childState in this.childStates)
        {
            this.AddChild(childState);
        }
        this.Parent.AddChild(State.EnsureRoot<StateTouchScreenKeyboard>());
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }
    
    /// <summary>
    /// Hides the base method and only queues the state. Queued states are attached in OnActivate
    /// and the list is never cleared, so each activation adds all of them again.
    /// </summary>
    public new void ChangeToState(State state)
    {
        this.childStates.Add(state);
    }

    /// <summary>
    /// Returns true if either control key is pressed.
    /// </summary>
    public static bool IsControlHeld()
    {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    public virtual void EnableRunCheck()
    {
        Globals.TraceMessage("MagicApplication.EnableRunCheck not overridden, starting game as-is", null);
    }

    public static new void OnBundleLoadFailed(string message)
    {
        MagicApplication.HandleFailure(message, null);
    }
    /// <summary>
    /// Reports the failure and shows a fatal error state on the screen, with a message of your choice.
    /// </summary>
    /// <param name="message">The message to show on the screen.</param>
    /// <param name="exception">The Exception that caused the error, or null. Its type name and message are shown below the message, separated by a colon (":").</param>
    public static void HandleFailure(string message, Exception exception)
    {
        Globals.ReportException(message, exception, null);
        // The failure is reported before the error screen replaces the control tree.
        State.EnsureRoot<MagicApplication>().ShowFatalError(message, exception);
    }
    public static new MagicApplication RefreshRoot()
    {
        // Unity's bool conversion is false for a destroyed object. If the plain object reference
        // is still non-null, the object was destroyed without OnDestroy clearing the field.
        if (MagicApplication.instance)
        {
            return MagicApplication.instance;
        }
        object obj = MagicApplication.instance;
        if (obj != null)
        {
            global::Core.Globals.AssertFail("MagicApplication destroyed but singleton left over");
        }
        return MagicApplication.instance = State.EnsureRoot<MagicApplication>();
    }
    
    /// <summary>
    /// This gets called when the user's device looses or regains focus.
    /// </summary>
    /// <param name="focusStatus">If set to <c>true</c> focus status.</param>
    public virtual void OnApplicationFocus(bool focusStatus)
    {
        
    }

    protected virtual void ShowFatalError(string message, Exception exception)
    {
        StateFatalError fatalError = State.EnsureRoot<StateFatalError>();
        fatalError.Message = message;
		// Format is TypeName:Message, e.g. "IOException:Disk full". Without an exception,
		// ExtraMessage is left untouched.
		if (exception != null) fatalError.ExtraMessage = exception.GetType().Name + ":" + exception.Message;
        // Everything under the root is removed, so only the error state stays active.
        ControlNode.GetRoot().RemoveAllChildren();
        ControlNode.GetRoot().AddChild(fatalError);
    }
    public void SetPaused(bool paused)
    {
    }
    
    /// <summary>
    /// Resets everything and starts over. <b>BE CAREFUL WHEN USING THIS!!!</b>
    /// </summary>
    public static void RestartApplication()
    {
        global::Core.Globals.TraceCategoryMessage(LogCat.STATE, "Application restart", null);
        // The restart is carried out by the ScriptRestart component, and this method returns at
        // once.
        GameObject gameObject = new GameObject("ScriptRestart");
        gameObject.AddComponent(typeof(ScriptRestart));
    }
    public static void CaptureScreenshot()
    {
        // Shift plus Ctrl keeps the alpha channel (ARGB32); otherwise RGB24 is used.
        Texture2D texture2D = new Texture2D(Screen.width, Screen.height, MagicApplication.IsShiftHeld() && MagicApplication.IsControlHeld() ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
        texture2D.ReadPixels(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), 0, 0);
        texture2D.Apply();
        // The name has one-second resolution. FileMode.CreateNew throws if a file of that name
        // already exists in the working directory, e.g. from a second capture in the same second.
        string fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
        using (FileStream fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write))
        {
            using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
            {
                binaryWriter.Write(texture2D.EncodeToPNG());
                binaryWriter.Close();
                Globals.TraceMessage("Screenshot: " + fileName, null);
            }
        }
        // Frees the texture once the PNG is written.
        UnityEngine.Object.Destroy(texture2D);
    }
    public static bool IsShiftHeld()
    {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }
    private List<State> childStates = new List<State>();
    public GUISkin GuiSkin;
    private static MagicApplication instance;
}
