/*
 * Implements a menu-bar state that keeps a stack of sub-states, where only the top entry is
 * inserted into the parent before this state. The content canvas is hidden while a sub-state is
 * attached and shown again when the stack empties. A SubMenu event replaces the whole stack, a
 * PauseStateHolder pops the top before pushing, and an ActiveStateHolder detaches the top but
 * keeps it on the stack. Fade animators are added through AddMenuAnimator and updated every frame
 * and on root layout changes. The first root layout loads leveled UI hints from the string table
 * and shows the ones not yet seen.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

using Core;
using Records;
using Singletons;

using Canvas = Magic.Gui.Unity.Controls.Canvas;


/*
**	StateMenuBar
**
**  Stack based game state
**  States can be pushed(shown) or popped(hidden).
**  Top state is visible.
*/

public class StateMenuBar : State
{

	/// <summary>
	/// An event payload that makes its state the only entry on the sub-menu stack.
	/// </summary>
	public class SubMenu
	{
		public State subMenu;
	}

	public Button ButtonToggleMenu;
	public Canvas CanvasMenuBar;
	public Canvas CanvasSubMenu;
	public Canvas CanvasContent;
	public Canvas CanvasUiHint;
	public Image ImageUp;

	/// <summary>
	/// Sub-states shown over the menu bar, where the top entry is the one attached to the parent.
	/// </summary>
	private Stack<State> m_stackSubMenus = new Stack<State>();

	/// <summary>
	/// Saved hint progress for this state, holding the level and the seen keys, kept in the user
	/// config.
	/// </summary>
	private UiHintPair m_uihintPair;
	/// <summary>
	/// Every hint read from the string table, grouped by level. It stays null until the first root
	/// layout, which is how OnRootUpdate loads the hints only once.
	/// </summary>
	private Dictionary<int, List<TextBinder>> m_dicUiHints;
	/// <summary>
	/// The hints on screen now. Each one is removed when hidden, and the level advances once the
	/// list empties.
	/// </summary>
	private List<TextBinder> m_listUiHintsCurrent;

    protected ButtonFadeController toggleAnimator;
    protected List<ButtonFadeController> animators;

    /// <summary>
    /// An action held back until a StateSaveGame child is removed.
    /// </summary>
    protected Action pendingSaveAction;
    protected bool hintsDisabled = false;

    protected State GetCurrentState()
    {
        return m_stackSubMenus.Count > 0 ? m_stackSubMenus.Peek() : null;
    }

	public override void OnChildRemoved( ControlNode state )
	{
		base.OnChildRemoved( state );

		// execute the delayed save request
		if ( state is StateSaveGame && pendingSaveAction != null )
		{
			pendingSaveAction();
			// Cleared after it runs, so a later save-state removal does not run it again.
			pendingSaveAction = null;
		}
	}

	public override void OnDeactivate()
	{
		if ( m_dicUiHints != null )
			m_dicUiHints.Clear();
		// Nulling the hint dictionary makes the next OnRootUpdate read and show the hints again.
		m_dicUiHints = null;
		animators = null;
		m_stackSubMenus.Clear();
		base.OnDeactivate();
	}

	public override void OnEvent( object evt, ref bool eventProcessed )
	{
		base.OnEvent( evt, ref eventProcessed );

		if ( evt is SubMenu )
		{
			SubMenu sm = evt as SubMenu;
			// Returns early, so none of the language or holder checks below run for a SubMenu.
			SetRootState( sm.subMenu );
			return;
		}

		// mark single menu pages so they can be retranslated!
		if ( evt is LanguageCodes.languageChange && m_dicUiHints != null )
		{
			// Retranslates every loaded hint, and any text change asks the content canvas for a
			// relayout.
			foreach ( int iLevel in m_dicUiHints.Keys )
			{
				List<TextBinder> listPairs = m_dicUiHints[iLevel];
				foreach ( TextBinder pair in listPairs )
				{
					if ( pair.SetTexts() )
						CanvasContent.NeedsRelayout = true;
				}
			}
		}

		if ( evt is StateRequest )
		{
			this.OnMenuBarUpdate();
			// The event is marked handled only when the menu bar is visible.
			if ( CanvasMenuBar != null && CanvasMenuBar.Visible )
				eventProcessed = true;
		}

		else if ( evt is PauseStateHolder )
		{
			PauseStateHolder sm = evt as PauseStateHolder;
			if ( sm.HeldState != null )
			{
				// Goes through TryChangeState, so the current top is popped before the held state
				// is pushed.
				TryChangeState( sm.HeldState );
				eventProcessed = true;
			}
		}

		else if ( evt is ActiveStateHolder )
		{
			ActiveStateHolder pm = evt as ActiveStateHolder;
			if ( pm.HeldState != null )
			{
				// Goes through ChangeToState, which detaches the current top from the parent but
				// leaves it lower on the stack.
				ChangeToState( pm.HeldState );
				eventProcessed = true;
			}
		}
	}

	public override void OnEscapeEvent( ref bool eventProcessed )
	{
		// Escape is ignored while any fade animation is running.
		if ( IsAnyAnimatorTransitioning() )
			return;

		this.OnMenuBarUpdate();
		if ( CanvasMenuBar != null && CanvasMenuBar.Visible )
			eventProcessed = true;
	}

	public override void UpdateOrdered()
	{
		if ( animators != null ) {
			foreach ( ButtonFadeController iz in animators ) {
				if ( iz != null )
					iz.Update( false );
			}
		}
		base.UpdateOrdered();
	}
	

	public ButtonFadeController AddMenuAnimator( Button triggerButton, Canvas animatedCanvas, Control arrowControl = null,
	                                 Action afterShowAction = null, Action<float> showAction = null )
	{
	    if ( triggerButton == null || animatedCanvas == null )
		{
			// The failure is only asserted, and null is returned, so callers get no animator.
			Globals.AssertFail( "StateMenuBar: can't add menuanimator, button or canvas is null" );
			return null;
		}

        if ( animators == null ) {
            animators = new List<ButtonFadeController>();
        }


	    ButtonFadeController kz = new ButtonFadeController( triggerButton, animatedCanvas, arrowControl, afterShowAction, showAction );
        animators.Add( kz );

		return kz;
	}

	protected virtual void ChangeToState( State state )
	{
		if ( m_stackSubMenus.Count > 0 )
		{
			State top = m_stackSubMenus.Peek();
			if ( top == state )
				// do not push same state twice
				return;
		
			// An active top is detached from the parent but stays on the stack beneath the new
			// state.
			if ( top.IsActive() )
				Parent.RemoveChild( top );
		}
		
		m_stackSubMenus.Push( state );
		
		// Attaches the new top to the parent if it is not already active.
		UpdateDirectContentCanvas();
	}

	protected virtual void OnAnimate( float t )
	{
	}

    protected void OnToggleButtonPressed()
    {
		this.HideHintFor( this.ButtonToggleMenu );
    }

	protected virtual void TryChangeState( State state )
	{
		if ( this.m_stackSubMenus.Count > 0 && state == this.m_stackSubMenus.Peek() )
			// do not push same state twice
			return;
		
		// Unlike ChangeToState, this pops the previous top, so going back cannot return to it.
		closeTopState();
		
		m_stackSubMenus.Push( state );
		
		UpdateDirectContentCanvas();
	}

	protected virtual void SetRootState( State state )
	{
		if ( m_stackSubMenus.Count > 0 && state == m_stackSubMenus.Peek() )
			// do not show same state twice
			return;

		// Pops every entry, detaching the ones still active, before the new root is pushed.
		closeAllStates();

		m_stackSubMenus.Push( state );

		UpdateDirectContentCanvas();
	}

	protected virtual void OnMenuBarUpdate()
	{
	}

	protected virtual void HideAllHints()
	{
		if ( m_listUiHintsCurrent == null )
			return;

		// HideUiHint removes the first entry on each pass, so the loop ends once the list is
		// empty, and the level advances on the last hint.
		while ( m_listUiHintsCurrent.Count > 0 )
			this.HideUiHint( m_listUiHintsCurrent[0] );
	}

	protected virtual void HideHintFor( Control button )
	{
		if ( m_listUiHintsCurrent == null )
			return;
		
		HideUiHint( FindHintFor( button ) );
	}

	protected TextBinder FindHintFor( Control button )
	{
		// Returns null when no current hint targets the control, and HideUiHint ignores null.
		return m_listUiHintsCurrent.Find( hn => hn.FallbackControl == button );
	}

    protected ButtonFadeController GetAnimator( int index )
    {
        // Returns null for an index outside the list.
        if ( index >= 0 && index < animators.Count )
            return animators[index];
        return null;
    }

    protected virtual void Initialize()
    {
        if ( ButtonToggleMenu != null && CanvasSubMenu != null )
            toggleAnimator = AddMenuAnimator( ButtonToggleMenu, CanvasSubMenu, ImageUp,
                                        OnToggleButtonPressed, this.OnAnimate);

        // OnRootUpdate runs on each root layout change and drives hint loading, hint placement and
        // animator updates.
        this.RootControl.LayoutChanged = this.OnRootUpdate;

		if ( CanvasUiHint != null )
			CanvasUiHint.Visible = false;
    }

    protected virtual void OnRootUpdate()
    {
        if ( animators != null ) {
            foreach ( ButtonFadeController m in animators )
                m.Update( true );
        }

        // Hints are loaded once per activation, because m_dicUiHints stays set until OnDeactivate.
        if ( ! this.hintsDisabled && m_dicUiHints == null )
            this.showHints();

        this.alignUiHints();
    }

	protected virtual bool TryGoBack()
	{
		// Returns false when the stack was already empty.
		if ( !closeTopState() )
			return false;


		// If sub-states remain, the new top is attached. Otherwise the current hints are made
		// visible again.
		if ( m_stackSubMenus.Count > 0 )
			UpdateDirectContentCanvas();
		else
			this.SetControlFlag( true );
		return true;
	}

	protected virtual void ForEachActiveChild( Action deferred )
	{
		// Stores the action and starts a save, and OnChildRemoved runs the action once the save
		// state is removed.
		pendingSaveAction = deferred;
		this.AddSingletonNode<StateSaveGame>().SaveAndClose();
	}

	protected virtual void SetHintVisible( TextBinder hint, bool visible )
	{
		if ( hint != null && hint.Canvas != null )
			hint.Canvas.Visible = visible;
	}

	public void SetControlFlag( bool visible )
	{
		if ( m_listUiHintsCurrent == null )
			return;

        // Showing hints is blocked while a sub-state is on top, but hiding always goes ahead.
        if ( visible && this.m_stackSubMenus.Count > 0 && this.m_stackSubMenus.Peek() != null )
            return;

		foreach ( TextBinder hint in m_listUiHintsCurrent )
		{
			if ( hint.Canvas != null )
				this.SetHintVisible( hint, visible );
		}
	}

	protected virtual void CloseThen( Action exec, bool closeStates = true )
	{
		if ( closeStates )
			TryGoBack();

		if ( exec != null )
			exec();
	}

	private void UpdateDirectContentCanvas()
	{
		if ( m_stackSubMenus.Count == 0 ) {
			if ( CanvasContent != null )
				CanvasContent.Visible = true;
			return;
		}
		
		State state = m_stackSubMenus.Peek();
		// Only an inactive top is inserted, so an attached state is never added twice. Inserting
		// it hides the hints and the content canvas.
		if ( Parent != null && state != null && state.IsActive() == false )
		{
			Parent.InsertChildBefore( state, this );
			state.IsSubState = true;
			this.SetControlFlag( false );
			if ( CanvasContent != null )
				CanvasContent.Visible = false;
		}
	}

	private void HideUiHint( TextBinder pair )
	{
		if ( pair == null )
			return;

		this.SetHintVisible( pair, false );
		this.m_listUiHintsCurrent.Remove( pair );
		// Records the key, so the hint is not shown again at this level.
		if ( ! this.m_uihintPair.SeenHints.Contains( pair.TextKey ) )
			this.m_uihintPair.SeenHints.Add( pair.TextKey );

		// When last hint was seen, switch to next level
		if ( this.m_listUiHintsCurrent.Count == 0 ) {
			// For example, when every level-1 hint is dismissed, the level becomes 2 and the seen
			// list is cleared, and the user config is saved only at this point.
			++this.m_uihintPair.Level;
			this.m_uihintPair.SeenHints.Clear();
			State.EnsureRoot<UserConfigManager>().save();
		}
	}
	
	private void showHints()
	{
		readUiHints();
		
		if ( CanvasUiHint == null || m_dicUiHints.Count == 0 )
			return;

		XmlUserConfig userConfig = State.EnsureRoot<UserConfigManager>().Config;
		// Progress is matched by state name, and a state with no record starts at level 1.
		m_uihintPair = userConfig.UiHints.Find( fp => fp.State == this.name );
		if ( m_uihintPair == null ) {
			m_uihintPair = new UiHintPair();
			m_uihintPair.Level = 1;
			m_uihintPair.State = this.name;
			userConfig.UiHints.Add( m_uihintPair );
		}
		
		m_listUiHintsCurrent = new List<TextBinder>();
		
		List<TextBinder> listLevelHints;
		if ( m_dicUiHints.TryGetValue( m_uihintPair.Level, out listLevelHints ) ) {
			foreach ( TextBinder pair in listLevelHints ) {
				// Hints whose target is missing, hidden or disabled are skipped for now and are
				// not marked as seen.
				if ( pair.FallbackControl == null || ! pair.FallbackControl.Visible || ! pair.FallbackControl.IsEnabled() )
					continue;
				
				// Hint already seen?
				string uiHintSeen = this.m_uihintPair.SeenHints.Find( h => h.Equals(pair.TextKey) );
				if ( ! string.IsNullOrEmpty(uiHintSeen) )
					continue;

				// Each hint gets its own clone of the template canvas under the same parent, with
				// an id built from the target's id.
				Control canvasHint = this.CanvasUiHint.Clone( true );
				this.CanvasUiHint.GetParent().AddChild( canvasHint );
				canvasHint.SetId( pair.FallbackControl.GetId() + "UiHint" );
				pair.Canvas = canvasHint;
				pair.SetTexts();
				this.SetHintVisible( pair, true );
				m_listUiHintsCurrent.Add( pair );
			}
		}
	}

	private bool IsAnyAnimatorTransitioning()
	{
		if ( animators == null )
			return false;

		foreach ( ButtonFadeController kz in animators ) {
			if ( kz != null && kz.IsTransitioning )
				return true;
		}

		return false;
	}
	
	private void readUiHints()
	{
		m_dicUiHints = new Dictionary<int, List<TextBinder>>();

		string prefix = string.Empty;
		if ( this.CanvasMenuBar != null )
			prefix = this.CanvasMenuBar.GetRootControl().GetId();
		// Keys take the form prefix.UiHintLevel.N.controlId, so "Main.UiHintLevel.2.ButtonPlay"
		// splits into four tokens, giving level 2 and target ButtonPlay.
		List<KeyValuePair<string, string>> l = StringTable.Load( "^" + prefix + ".UiHintLevel.\\d+.\\w+" );
		foreach ( KeyValuePair<string, string> pair in l ) {
			string[] tokens = pair.Key.Split('.');
			// A key that does not split into exactly four dot-separated tokens is skipped.
			if ( tokens.Length != 4 )
				continue;
			string targetid = tokens[3];
			int iLevel = int.Parse( tokens[2] );
			List<TextBinder> listuiHints;
			if ( ! m_dicUiHints.TryGetValue( iLevel, out listuiHints ) ) {
				listuiHints = new List<TextBinder>();
				m_dicUiHints.Add( iLevel, listuiHints );
			}
			TextBinder pair2 = new TextBinder ();
			pair2.TextKey = pair.Key;
			pair2.FallbackControl = this.RootControl.GetControlById<Control> (targetid);
			pair2.Canvas = null;
			// A missing target only logs a warning, and the hint is still stored; showHints later
			// skips it.
			if ( pair2.FallbackControl == null )
				Globals.WarnMessage( "Target " + targetid + " for hint not found in this state", null );
			listuiHints.Add( pair2 );
		}
		
		if ( m_dicUiHints.Count > 0 && this.CanvasUiHint == null )
			Globals.WarnMessage( "State " + this + " has hints defined but the Canvas is missing", null );
	}

	private void closeAllStates()
	{
		// The count is read once at the start, so the loop pops exactly the entries present when
		// it began.
		for ( int i = m_stackSubMenus.Count - 1; i >= 0; i-- )
		{
			State state = m_stackSubMenus.Pop();
			if ( state.IsActive() && Parent != null )
				Parent.RemoveChild( state );
		}
	}

	private bool closeTopState()
	{
		if ( m_stackSubMenus.Count == 0 )
			return false;
		
		State state = m_stackSubMenus.Pop();
		// The popped state is detached only if it is still active, and the content canvas comes
		// back once the stack is empty.
		if ( state.IsActive() )
			Parent.RemoveChild(state);
		
		if ( m_stackSubMenus.Count == 0 && CanvasContent != null )
			CanvasContent.Visible = true;

		return true;
	}

	private void alignUiHints()
	{
		if ( m_listUiHintsCurrent == null )
			return;

		foreach( TextBinder pair in m_listUiHintsCurrent )
		{
			if ( pair.Canvas == null || ! pair.Canvas.Visible || pair.FallbackControl == null || ! pair.FallbackControl.Visible )
				continue;

			Canvas canvasHint = pair.Canvas.GetControlById<Canvas > ("CanvasHint");
			Canvas canvasHintRtl = pair.Canvas.GetControlById<Canvas > ("CanvasHintRtl");
			Control target = pair.FallbackControl;
			Canvas canvas = canvasHint;
			// The right-to-left variant is hidden on every pass and shown only when the hint
			// overflows.
			canvasHintRtl.Visible = false;
			
			// Places the hint to the right of the target and above it. For example, with the
			// target at x 900 and width 50, a hint 120 wide on a 1000 screen overflows (950 + 120
			// > 1000), so it flips to x = 900 - 120 = 780.
			float newX = target.GetBounds().x + target.GetBounds().width;
			float maxX = RootNode.ScreenWidthScaled;
			
			if ( newX + canvas.GetBounds().width > maxX )
			{
				canvasHint.Visible = false;
				canvasHintRtl.Visible = true;
				canvas = canvasHintRtl;
				
				newX = target.GetBounds().x - canvas.GetBounds().width;
			}
			
			
			canvas.MoveToX( newX );
			canvas.MoveToY( target.GetBounds().y - canvas.GetBounds().height );
		}
	}

    public class MenuBarEntry
    {

        public MenuBarEntry()
        {
        }
    }
}
