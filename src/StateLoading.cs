/*
 * Loading screen driven by the root node's loading phase on each ordered update: it builds its
 * layout on activation or once post-actions begin, and removes its parent or itself when loading
 * finishes. While shown it animates the title with dots and sizes a progress bar from the asset
 * bundle manager's load counts. A LoadFailureReport stops the phase handling and either switches
 * to FallbackState or removes, across the tree, every state that is not late-enabled, then runs
 * FallbackAction.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateLoading : State
{
	public Button ButtonCancelLoading;

	public Canvas CanvasCancelLoading;

	public State FallbackState;

	public Action FallbackAction;

	public Image ImageBackground;

	public Image ImageLoading;

	public Label LabelPercentage;

	public Label LabelTitel;

	public bool PreLoadingInProgress;

	public bool RemoveParent;

	/// <summary>
	/// Translated titles cached for all instances; cleared on deactivation so the next activation
	/// translates them again.
	/// </summary>
	private static string m_Default;

	private static string m_Preparing;

	private bool m_LoadingFailed;

	public bool LoadingFailed
	{
		get
		{
			return this.m_LoadingFailed;
		}
	}

	public override void OnDeactivate()
	{
		this.FallbackState = null;
		this.FallbackAction = null;
		this.CancelTimers();
		StateLoading.m_Default = string.Empty;
		StateLoading.m_Preparing = string.Empty;
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		base.SetControlFlag(true);
		this.IsModal = false;
		// By default finishing removes the parent, and a load failure walks the tree instead of
		// using FallbackState.
		this.RemoveParent = true;
		this.m_LoadingFailed = false;
		this.SetDeactivatesButtons(true);
		this.BuildLayout();
	}

	public override void OnEvent(object arg, ref bool finish)
	{
		base.OnEvent(arg, ref finish);
		if (arg is global::Core.LoadFailureReport)
		{
			this.m_LoadingFailed = true;
			// Read before the state change, because OnDeactivate clears the field.
			Action fallbackAction = this.FallbackAction;
			if (this.FallbackState != null && !this.RemoveParent)
			{
				this.ChangeToState(this.FallbackState);
			}
			else
			{
				global::ControlNode.GetRoot().ForEachChildUpTo(new Action<global::ControlNode>(this.LoadMenu), RootNode.LatestTimestampToUpdate);
			}
			if (fallbackAction != null)
			{
				fallbackAction();
			}
		}
	}

	public override void OnEscapeEvent(ref bool isLoading)
	{
		isLoading = true;
		if (this.CanvasCancelLoading != null && this.CanvasCancelLoading.Visible && this.ButtonCancelLoading != null && this.ButtonCancelLoading.Visible && this.ButtonCancelLoading.IsEnabled())
		{
			this.OnCancelLoading();
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.m_LoadingFailed)
		{
			return;
		}
		if (!this.PreLoadingInProgress)
		{
			LoadingPhase loadingPhase = global::ControlNode.GetRoot().GetLoadingPhase();
			if (loadingPhase != LoadingPhase.BUNDLES)
			{
				if (loadingPhase != LoadingPhase.POSTACTIONS)
				{
					if (loadingPhase != LoadingPhase.FINISHED)
					{
						// Phases other than post-actions and finished need no action; progress is
						// still refreshed below.
						global::Core.Globals.NoOp();
					}
					else if (this.RemoveParent)
					{
						this.Parent.RemoveSelf();
					}
					else
					{
						this.RemoveSelf();
					}
				}
				else
				{
					if (this.RootControl == null)
					{
						this.BuildLayout();
						this.CancelTimers();
					}
				}
			}
		}
		if (this.RootControl != null)
		{
			this.UpdateProgress();
		}
	}

	protected virtual void RefreshProgress()
	{
		this.UpdateProgress();
	}

	protected virtual void BuildLayout()
	{
		// Builds at most once per activation: skipped while inactive or when a layout already
		// exists.
		if (!this.IsActive() || this.RootControl != null)
		{
			return;
		}
		this.SetRootControl((global::Core.GuiLayout)GuiReader.LoadGuiSource(this, "StateLoading", null));
		if (this.RootControl != null)
		{
			((Control)(object)this.RootControl).LayoutChanged = new Action(this.RefreshProgress);
			this.RootControl.InvokeLayout();
		}
		this.ButtonCancelLoading.OnClick = delegate(Button button)
		{
			this.OnCancelLoading();
		};
		this.SetDeactivatesButtons(false);
		// Becomes modal only once a layout exists.
		this.IsModal = true;
		this.UpdateProgress();
	}

	private void OnCancelLoading()
	{
		global::ControlNode.Root.LateUpdate2();
	}

	/// <summary>
	/// Visits every node, state or not, and removes each state whose IsLateEnabled is false;
	/// children of a removed state are still visited.
	/// </summary>
	private void LoadMenu(global::ControlNode control)
	{
		State state = control as State;
		if (state == null)
		{
			control.ForEachChildUpTo(new Action<global::ControlNode>(this.LoadMenu), RootNode.LatestTimestampToUpdate);
		}
		else
		{
			if (!state.IsLateEnabled)
			{
				state.RemoveSelf();
			}
			control.ForEachChildUpTo(new Action<global::ControlNode>(this.LoadMenu), RootNode.LatestTimestampToUpdate);
		}
	}

	protected virtual void UpdateProgress()
	{
		if (string.IsNullOrEmpty(StateLoading.m_Default))
		{
			StateLoading.m_Default = global::Core.StringTable.Translate(this.LabelTitel.GetQualifiedId());
		}
		if (string.IsNullOrEmpty(StateLoading.m_Preparing))
		{
			StateLoading.m_Preparing = global::Core.StringTable.Translate(this.LabelTitel.GetQualifiedId() + ".Preparing");
		}
		// Dot count cycles from 0 to 3 once per second: at Time.time 6.7 it is 6 % 4 = 2, so the
		// title gets two trailing dots.
		int num = Mathf.FloorToInt(Time.time) % 4;
		string text = (global::ControlNode.GetRoot().GetLoadingPhase() != LoadingPhase.POSTACTIONS) ? StateLoading.m_Default : StateLoading.m_Preparing;
		this.LabelTitel.SetText(text.PadRight(num + text.Length, '.'));
		if (this.PreLoadingInProgress)
		{
			this.ImageLoading.Visible = false;
			return;
		}
		int num2;
		int num3;
		int num4;
		int num5;
		State.EnsureRoot<AssetBundleManager>().GetLoadCounts(out num2, out num3, out num4, out num5);
		// While num3 > 0 and num2 < num3 the bar shows num2/num3 with a percentage label and the
		// cancel canvas; otherwise it shows num4/num5, or full when num5 is 0 or less. Example: 3
		// of 4 gives a fill of 0.75 of the background width.
		bool flag = num3 > 0 && num2 < num3;
		float x = flag ? Mathf.Clamp01((float)num2 / (float)num3) : ((num5 <= 0) ? 1f : Mathf.Clamp01((float)num4 / (float)num5));
		this.LabelPercentage.Visible = flag;
		this.CanvasCancelLoading.Visible = flag;
		this.LabelPercentage.SetText((!flag) ? string.Empty : StateInitBackground.FormatProgress(num2, num3));
		this.ImageLoading.ApplyWidth(this.ImageBackground.GetBounds().width * x);
		// The bar image shows only in the second mode and only with a positive width.
		this.ImageLoading.Visible = (!flag && this.ImageLoading.GetBounds().width > 0f);
	}
}
