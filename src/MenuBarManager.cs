/*
 * Tracks the states that registered a menu bar, in registration order, and decides which bar is
 * shown. ChangeToState registers a state and, unless it is blocked, hides the other bars and shows
 * its own. TryChangeState unregisters a state and reshows the most recently registered one that
 * remains. A bar is the state's CanvasMenuBar control, and setting its visibility also raises a
 * ShowBarMessage on that state.
 */
using System;
using Core;
using Magic.Gui.Unity.Controls;

public class MenuBarManager : State
{
	public class ShowBarMessage
	{
		public bool Visible;
	}

	private System.Collections.Generic.List<State> m_barStates;

	public System.Collections.Generic.List<State> BarStates
	{
		get
		{
			return this.m_barStates;
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();
		// The list exists only after activation, so the manager must be active before states
		// register.
		this.m_barStates = new System.Collections.Generic.List<State>();
	}

	public void HideAll()
	{
		global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager hide all");
		using (System.Collections.Generic.List<State>.Enumerator enumerator = this.m_barStates.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				State current = enumerator.Current;
				this.ShowBar(current, false);
			}
		}
	}

	public void ChangeToState(State state)
	{
		global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager registering: " + state.name);
		// Blocked when the state is neither last-menu-bar nor modal and either it is disabled by a
		// modal state or a modal state is registered; any registered last-menu-bar state blocks
		// every state. Example: with a modal dialog registered, a plain state is added hidden,
		// while another modal state is shown.
		bool flag = !state.LastMenuBar && !state.IsModal && (state.IsDisabledByModalState || this.m_barStates.Exists((State a) => a.IsModal));
		bool flag2 = this.m_barStates.Exists((State a) => a.LastMenuBar);
		bool flag3 = flag || flag2;
		bool visible = !flag3;
		if (flag3)
		{
			global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager state " + state.name + " is disabled by modal state");
		}
		else
		{
			this.HideAll();
		}
		// Re-registering keeps the state's original position, which TryChangeState relies on to
		// pick the last one.
		if (!this.m_barStates.Contains(state))
		{
			global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager adding state: " + state.name);
			this.m_barStates.Add(state);
		}
		this.ShowBar(state, visible);
	}

	public void TryChangeState(State state)
	{
		this.m_barStates.Remove(state);
		global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager show last");
		if (this.m_barStates.Count > 0)
		{
			this.ShowBar(this.m_barStates[this.m_barStates.Count - 1], true);
		}
		else
		{
			global::Core.Globals.LogCategoryTrace(LogCat.STATE, "MenuBarManager no last state found");
		}
	}

	public void ShowBar(State state, bool show)
	{
		Canvas canvas;
		if (this.GetMenuBarOfState(state, out canvas))
		{
			global::Core.Globals.LogCategoryTrace(LogCat.STATE, string.Concat(new object[]
			{
				"MenuBarManager show bar of state ",
				state.name,
				": ",
				show
			}));
			canvas.Visible = show;
			state.RaiseEvent(new MenuBarManager.ShowBarMessage
			{
				Visible = show
			}, true, true);
			if (state is StateMenuBar)
			{
				(state as StateMenuBar).SetControlFlag(show);
			}
		}
	}

	/// <summary>
	/// False when the state, its root control or its CanvasMenuBar is missing; ShowBar then does
	/// nothing.
	/// </summary>
	private bool GetMenuBarOfState(State state, out Canvas menuBar)
	{
		if (state != null && state.RootControl != null)
		{
			menuBar = ((Control)(object)state.RootControl).GetControlById<Canvas>("CanvasMenuBar");
			return menuBar != null;
		}
		menuBar = null;
		return false;
	}
}
