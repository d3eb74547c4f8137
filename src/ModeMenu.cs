/*
 * Menu state that loads its ModeMenu layout and hands control to a loading state when a mode is
 * chosen. PrepareMode detaches the first child state, stores OnLoadingFinished as a one-shot
 * action, adds the loading state and then calls GotoModePlayAction through OnModePlay.
 */
using System;
using System.Linq;
using Core;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using ColorPicking;

public class ModeMenu : State {
	public Action GotoModePlayAction;
	public Label LabelProfileName;
	private Action loadingFinishedAction;
	protected ControlNode activeChild;

	public override void OnChildRemoved(ControlNode node)
	{
		// The stored action runs only when a removed loading state reports failure. RunCleanup
		// then clears it, so it runs at most once.
		StateLoading loading = node as StateLoading;
		if (loading != null && loading.LoadingFailed)
			{
				RunCleanup();
		}
		base.OnChildRemoved(node);
	}
	public override void OnActivate()
	{
		base.OnActivate();
		Lod.Enabled = false;
	}
	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		Lod.CameraTransform = null;
		// LOD is off during activation and is turned back on, with no camera transform, once the
		// state is enabled and before the layout loads.
		Lod.Enabled = true;
		this.SetRootControl((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGuiSource(this, "ModeMenu", null));
	}
	protected virtual void OnModePlay()
	{
		this.GotoModePlayAction();
	}

	// Start of mode selection
	public virtual void PrepareMode()
	{
		this.activeChild = this.ChildList.OfType<State>().FirstOrDefault<State>();
		this.RemoveChild(this.activeChild);
		// register callback to execute when loading is finished
		// execute what was hindered in mode by loading: state stack, view, audio listener
		this.loadingFinishedAction = new Action(this.OnLoadingFinished);
		// start the level loader
		this.AddSingletonNode<StateLoading>();
		AssetBundleManager.OnLateUpdate ();
		System.GC.Collect();

		// execute after mode selected
		OnModePlay();
	}
	protected virtual void RunCleanup()
	{
		if (this.loadingFinishedAction != null)
		{
			this.loadingFinishedAction();
			this.loadingFinishedAction = null;
		}
	}
	public void ChangeToState(State state)
	{
		// Only records the state. OnLoadingFinished calls base.ChangeToState directly to switch
		// states.
		this.activeChild = state;
	}
	public virtual void SetControlFlag(bool visible)
	{
		((Control)RootControl).Visible = visible;
	}
	private void OnLoadingFinished()
	{
		base.ChangeToState(this);
		StateLoading s = EnsureRoot<StateLoading>();
		this.AddChild(s);
		s.RemoveParent = false;
	}
}
