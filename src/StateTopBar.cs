/*
 * Drives the top bar shown over menu states. On activation it loads its layout, wires the profile,
 * avatar and rewind buttons, and shows the active player's name. The profile and avatar buttons
 * raise a SubMenu event from the root carrying the target state, while rewind steps the live skier
 * back to an earlier snapshot. Escape presses are passed up to the parent state under some
 * conditions, and ResetSiblings strips the parent of every other child.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Magic.Game.Common.Profile;

public class StateTopBar : State
{
    public Button ButtonRewind;
    public Button ButtonAvatar;
    public Button ButtonProfile;
    public Magic.Gui.Unity.Controls.Canvas CanvasUserInfo;
    public Label LabelUsername;
    private StateTopBar.TopBarMode mode;
    protected XmlGameEdition gameEdition;
    private static Action<Button> openProfileHandler;
    private static Action<Button> openAvatarHandler;

    public override void OnActivate()
    {
        StateTopBar state1 = this;
        base.OnActivate();
        this.gameEdition = (XmlGameEdition) State.EnsureRoot<GameArgumentsBase>().Edition;
        this.SetRootControl((Core.GuiLayout) GuiReader.LoadGuiSource(this, nameof (StateTopBar), null));
        this.RootControl.LayoutChanged = new Action(this.OnRootAction);
        Button buttonProfile1 = this.ButtonProfile;
        // The delegates are cached in static fields, so every top bar instance shares the same
        // handler objects.
        if (StateTopBar.openProfileHandler == null)
            StateTopBar.openProfileHandler = new Action<Button>(StateTopBar.OpenProfile);
        buttonProfile1.OnClick = StateTopBar.openProfileHandler;
        Button buttonAvatar1 = this.ButtonAvatar;
        if (StateTopBar.openAvatarHandler == null)
            StateTopBar.openAvatarHandler = new Action<Button>(StateTopBar.OpenAvatar);
        buttonAvatar1.OnClick = StateTopBar.openAvatarHandler;
        // Rewind stays disabled until ShowRewindMode enables it and disables the avatar button.
        this.ButtonRewind.SetEnabled(false);
        this.ButtonRewind.OnClick = new Action<Button>(this.rewindOne);
        this.mode = StateTopBar.TopBarMode.Normal;
        state1.UpdateUsername();
        // On the mobile main menu, a profile that is still the default opens the profile submenu
        // at once, as if the button had been clicked.
        if (this.Parent is StateGameMobileMenuMain && State.EnsureRoot<ProfileManager>().CurrentProfile.IsDefaultProfile)
            StateTopBar.openProfileHandler(this.ButtonProfile);
    }

    protected void ResetSiblings()
    {
        if (!(this.Parent != (UnityEngine.Object) null) || !(this.Parent is State))
            return;
        State parent = (State) this.Parent;
        List<ControlNode> childList = parent.ChildList;
        // Walks from the end so that, if RemoveSelf shrinks ChildList, the entries still to visit
        // keep their indices.
        for (int index = childList.Count - 1; index >= 0; --index)
        {
            ControlNode controlNode = childList[index];
            if (controlNode != (UnityEngine.Object) this)
            {
                controlNode.RemoveSelf();
            }
        }
    }

    public override void OnEvent(object message, ref bool handled)
    {
        base.OnEvent(message, ref handled);
    }

    public override void OnEscapeEvent(ref bool handled)
    {
        // Escape is forwarded only when the parent is a State that does not always receive it
        // itself and no web view is active.
        if (this.Parent != (UnityEngine.Object) null && this.Parent is State && !(this.Parent as State).AlwaysReceiveKeyEscEvent && !State.EnsureRoot<WebViewPluginManager>().IsActive())
            (this.Parent as State).OnEscapeEvent(ref handled);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    public void ShowRewindMode()
    {
        this.ButtonAvatar.SetEnabled(false);
        this.ButtonRewind.SetEnabled(true);
    }

    public void OnRootAction()
    {
    }

    public void UpdateUsername()
    {
        XmlProfile currentProfile = State.EnsureRoot<ProfileManager>().CurrentProfile;
        // A default profile's nickname is used as a string-table key, with the nickname itself as
        // fallback; other nicknames are shown unchanged.
        bool flag = !currentProfile.IsDefaultProfile;
        this.LabelUsername.SetText(!flag ? Core.StringTable.TranslateWithDefault(currentProfile.Player.Nickname, currentProfile.Player.Nickname) : currentProfile.Player.Nickname);
    }

    private void rewindOne(Button button)
    {
        Skiing.GameRaceWorld raceWorld = State.EnsureRoot<ModeGameRace>().RaceWorld;
        int previousSnapShot = raceWorld.getLiveSkier().getPreviousSnapShot();
        // Tries earlier snapshots from newest to oldest until one is accepted. For example, if
        // index 4 fails and 3 succeeds, it stops at 3; if every index fails, the loop ends at -1
        // and nothing is changed here.
        while (previousSnapShot >= 0 && !raceWorld.gotoSnapShot(previousSnapShot))
            --previousSnapShot;
    }

    private static void OpenProfile(Button button)
    {
        ControlNode.RaiseEventFromRoot(new StateMenuBar.SubMenu()
        {
            subMenu = State.EnsureRoot<StateProfile>()
        }, true);
    }

    private static void OpenAvatar(Button button)
    {
        ControlNode.RaiseEventFromRoot(new StateMenuBar.SubMenu()
        {
            subMenu = State.EnsureRoot<StateGameAvatar>()
        }, true);
    }

    /// <summary>
    /// Layout modes for the bar; OnActivate resets the mode to Normal.
    /// </summary>
    private enum TopBarMode
    {
        Normal,
        Alternate,
        Compact,
        Expanded,
    }
}
