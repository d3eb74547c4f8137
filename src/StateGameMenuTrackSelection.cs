/*
 * Runs a track picker inside the game menu bar, where tracks are laid out as pages that the player
 * swipes horizontally. OnActivate loads the layout, registers with the menu bar manager and wires
 * the buttons. OnLateEnable then builds the swipe animator and the track catalog, starts the
 * catalog coroutine, sizes the page dots and centers on the stored track. The selection is written
 * to the user config's per-game-type table, and it is read back by matching catalog items against
 * the config's SelectedTrack name. Choosing a track closes the menu and prepares the race mode,
 * with this state as the fallback if loading fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Appearances;
using ColorPicking;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuTrackSelection : StateGameMenuBar
{   
    public Button ButtonBack;
    public Button ButtonSettings;
    public Canvas CanvasDots;
    public Canvas CanvasPage;
    public Canvas CanvasSwipeContent;
    public Canvas CanvasTrackSwipe;
    public Image ImageDots;

	protected TrackCatalog Tracks;
	protected XmlGameUserConfig UserConfig;
	protected bool Populated;
    private bool updateElementsEngaged;
    protected bool WasDisabledByModalState;
    protected MenuBarManager MenuBar;
    protected SwipeAnimator Swipe;
	private IEnumerator tasks;

    protected override void SetRootState(State state)
    {
        // Content is hidden whenever a child root state is shown. The back button is only made
        // visible here for StateGameAvatar; for any other state it keeps its current visibility.
        CanvasContent.Visible = false;
        if (state is StateGameAvatar) ButtonBack.Visible = true;

        base.SetRootState(state);
    }

    public override void OnChildRemoved(ControlNode node)
    {
        base.OnChildRemoved(node);
        // When a confirmation child closes as confirmed, the track that SelectedTrack resolves to
        // is deleted. This needs a catalog item whose name matches the config.
        if (node is StateConfirm)
        {
            StateConfirm state = node as StateConfirm;
            if (state.Confirmed) SelectedTrack.doDelete();      
        }
    }

    protected override void OnMenuBarUpdate()
    {
		// If the base class can step out of a child state, the track content is shown again;
		// otherwise the menu closes toward mode selection.
		if (base.TryGoBack()) CanvasContent.Visible = true;
        else GoToModeSelection();
    }

    public override void OnDeactivate()
    {
        // The catalog coroutine is stopped before the config is saved, so the routine does not
        // keep running after this state is left.
        this.StopCoroutine(tasks);

        State.EnsureRoot<UserConfigManager>().save();

        // remove us from the callback stuff
        State.EnsureRoot<MenuBarManager>().TryChangeState(this);

        // Both are reset so the next activation rebuilds the list, and OnRootUpdate returns early
        // until OnLateEnable creates a new Swipe.
        Populated = false;
        Swipe = null;

        base.OnDeactivate();     
    }

    public override void OnActivate()
    {
        base.OnActivate();

		// The cast requires the manager's config to be an XmlGameUserConfig; any other type throws
		// InvalidCastException here.
		UserConfig = (XmlGameUserConfig) State.EnsureRoot<UserConfigManager>().Config;

        State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = false;
        State.EnsureRoot<UpdateManager>().MarkReachableBundles();
        
        SetRootControl((GuiLayout) GuiReader.LoadGuiSource(this, "StateMenuTrackSelection", null));
        
        Initialize();

        this.AddSingletonNode<StateTopBar>();

        MenuBar = State.EnsureRoot<MenuBarManager>();
        MenuBar.ChangeToState(this);

        // A snapshot of the modal-disabled flag, so that UpdateOrdered can detect when it changes.
        WasDisabledByModalState = IsDisabledByModalState;

		CanvasPage.Visible = false;
		CanvasDots.Visible = false;
        Populated = false;
        // UpdateElements stays inert until OnLateEnable has built the swipe and the catalog.
        updateElementsEngaged = false;
        ButtonBack.OnClick = new System.Action<Button>(this.OnBackPressed);
        ButtonSettings.OnClick = new System.Action<Button>(this.OnSettingsPressed);
    }

    protected override void OnLateEnable()
    {
        // Order matters here: Swipe must exist before OnRootUpdate, which returns early on null,
        // and Tracks must exist before the coroutine, the dots and UpdateElements use it.
        base.OnLateEnable();

        // create track swipe
        Swipe = new SwipeAnimator(CanvasTrackSwipe, PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
        Swipe.IndexChanged = new System.Action<int, int>(this.OnSwipePageChanged);

        // create track units
        Tracks = CreateTrackList();

        // create tasks
        tasks = Tracks.Routine(new System.Action(TryGoBack));
        // The routine gets this class's TryGoBack, which hides the base method and only calls
        // UpdateElements, so the catalog can trigger the one-time list build once it is active.
        this.StartCoroutine(tasks);

        // dots
        Rect uvRect = ImageDots.GetUvRect();
        // Each page takes a tenth of the dot texture, clamped to 1. For example, 4 pages give a
        // width of 0.4, and 12 pages give 1.0.
        uvRect.width = Mathf.Clamp01(Tracks.PageCount * 0.1f);
        ImageDots.SetUvRect(uvRect);

        // done
        OnRootUpdate();
        // The flag is set after the layout pass, so the UpdateElements call below can build the
        // list, but only if the catalog already reports IsActive.
        updateElementsEngaged = true;
        UpdateElements();
    }

	public override void UpdateOrdered()
    {
        base.UpdateOrdered();

		// Swipe input is processed only while the content is visible and no modal state covers
		// this menu.
		if (Swipe != null && CanvasContent != null && CanvasContent.Visible == true && !IsDisabledByModalState)
			Swipe.Update();

        if (Tracks != null) Tracks.UpdatePagesIfActive();

        // This reacts only to a flip of the modal flag while no child state is open. oldDisabled
        // is the value before the flip: a modal opening makes IsDisabledByModalState true, so
        // ShowBar receives false.
        if (RootControl != null && GetCurrentState() == null 
            && WasDisabledByModalState != this.IsDisabledByModalState)
        {
			bool oldDisabled = !this.IsDisabledByModalState;
            WasDisabledByModalState = this.IsDisabledByModalState;
			MenuBar.ShowBar(this, oldDisabled);
        }
    }
    
    /// <summary> create a track selection </summary>
    protected virtual TrackCatalog CreateTrackList()
    {
		// create track units
		return new TrackCatalog(this, new System.Action<TrackItem>(this.SelectTrack));
    }

    protected void BuildTrackList()
    {
        // The guard limits the build to one per activation; OnDeactivate and OnActivate clear it.
        if (Populated) return;
        Populated = true;

		foreach (TrackItem cItem in Tracks.GetAllTracks()) cItem.Refresh();
			
        Init();
    }

	protected virtual void GoToModeSelection()
    {
		this.CloseThen(new System.Action(this.OpenModeSelection), true);
    }

    protected virtual void OnTrackHighlighted(TrackItem track)
    {
	
	}
    
    protected new void TryGoBack()
    {
        UpdateElements();
    }

    protected virtual void OnSwipePageChanged(int index, int previousIndex)
    {
        // The swipe lands on a page, and the first track of that page becomes the stored
        // selection. This assumes every page has at least one item.
        TrackPage block = Tracks.GetPage(index);

        if (block != null)
        {
            TrackItem pItem = block.TrackItems[0];
            SelectedTrack = pItem;
        }
    }

    protected void SelectTrack(TrackItem track)
    {
        // The choice is stored in the config before closing; OnTrackConfirmed then runs Load once
        // the close completes.
        SelectedTrack = track;
		this.CloseThen(new System.Action(this.OnTrackConfirmed), true);
    }
    
    private void Load()
    {
        // RaceType is reset to 0 before the mode is prepared for the chosen track.
        UserConfig.RaceType = 0;
        
        // tell loading state to fallback properly
        State.EnsureRoot<StateLoading>().FallbackState = this;
		State.EnsureRoot<StateLoading>().FallbackAction = new System.Action(this.ShowLoadingFailedToast);
        
        State.EnsureRoot<ModeMenu>().PrepareMode();
    }

	private void ShowLoadingFailedToast()
	{
        // create toast
		StateToast toast = State.EnsureRoot<StateToast>();
		// An active toast is removed before it is re-added, so this state holds a single instance
		// of it.
		if (toast.IsActive()) toast.RemoveSelf();

		// show toast information
		string toastText = StringTable.Translate("StateMenuTrackSelection.Toast.LoadingFailed");
		// The %track% placeholder is replaced by the translated name of the configured track.
		toastText = toastText.Replace("%track%", StringTable.Translate(UserConfig.TrackName));
		toast.Visiblity = 4f;
		this.AddChild(toast);
		toast.Text.SetText(toastText);
	}

    protected override void OnRootUpdate()
    {
        // Nothing can be laid out before OnLateEnable creates the swipe.
        if (Swipe == null) return;

        base.OnRootUpdate();

        Swipe.Refresh();

        CanvasTrackSwipe.Visible = true;
        Tracks.RefreshPageIndices();

        // hacky centering of dots
        float delta = ImageDots.GetBounds().width * (1.0f - ImageDots.GetUvRect().width) * 0.5f;
        CanvasDots.MoveToX(CanvasDots.GetBounds().xMin + delta);
        Swipe.Initialize();
        CanvasDots.Visible = true;

        // if already selected move immediately
        if (SelectedTrack != null) MoveToTrack(SelectedTrack);
    }
    
    private void MoveToTrack(TrackItem track)
    {   
		Globals.LogCategoryTrace(LogCat.MENU, "move to track: " + track.TrackName);
        TrackPage page = Tracks.GetPageForTrack(track);
        // A track that belongs to no page leaves both the swipe position and the stored selection
        // unchanged.
        if (page != null)
        {
            if (Swipe != null) Swipe.MoveTo(page.Canvas);
            SelectedTrack = track;
        }
    }
    
    /// <summary>
    /// The getter returns null before the catalog exists, or when no item's TrackName equals the
    /// config's SelectedTrack. The setter writes to the table keyed by the game type's string and
    /// needs a non-null value.
    /// </summary>
    public TrackItem SelectedTrack
    {
        get
        {
            if (Tracks != null)
            {
                List<TrackItem> trackTrails = Tracks.GetAllTracks();
				return trackTrails.Find(new System.Predicate<TrackItem>(this.IsSelectedTrack));
            }

            return null;
        }

        set
        {
            // this changes only the config, not the menu
			UserConfig.SelectedTracks[UserConfig.GameType.ToString()] = value.TrackName;
        }
    }

    private void Init()
    {
        // If no stored track matches, the swipe centers on the catalog's first track, which also
        // becomes the stored selection.
        if (SelectedTrack != null)
        {
            MoveToTrack(SelectedTrack);
            return;
        }

        MoveToTrack(Tracks.GetFirstTrack());
    }

    private void UpdateElements()
    {
        if (!updateElementsEngaged) return;
        // Both guards must pass: OnLateEnable has finished, and the catalog is active.
        if (!Tracks.IsActive) return;

        BuildTrackList();
    }

	private bool IsSelectedTrack(TrackItem track)
    {
        // This is an exact, case-sensitive ordinal comparison of the names.
        return track.TrackName.Equals(UserConfig.SelectedTrack);
    }

	private void OnBackPressed(Button button)
    {
		OnMenuBarUpdate();
    }

    private void OnSettingsPressed(Button button)
    {
        SetRootState(State.EnsureRoot<StateGameOptions>());
    }

    private void OpenModeSelection()
    {
		this.OnPreUpdate<StateGameMenuModeSelection>();
    }

    private void OnTrackConfirmed()
    {
        Load();
    }
}
