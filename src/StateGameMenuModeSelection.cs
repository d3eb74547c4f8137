using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Game.Common.User;
using ColorPicking;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;

/// <summary>
/// Menu modeselection
/// </summary>
public partial class StateGameMenuModeSelection : StateGameMenuBar
{
	/// <summary>
	/// ButtonBack: ButtonBack
	/// </summary>
	public Button ButtonBack;

	/// <summary>
	/// ButtonSettings: ButtonSettings
	/// </summary>
	public Button ButtonSettings;

	/// <summary>
	/// CanvasDots: CanvasDots
	/// </summary>
	public Canvas CanvasDots;

	/// <summary>
	/// CanvasMode: CanvasMode
	/// </summary>
	public Canvas CanvasModeSwipe;

	/// <summary>
	/// CanvasPage: CanvasPage
	/// </summary>
	public Canvas CanvasPage;

	/// <summary>
	/// CanvasSwipeContent: CanvasSwipeContent
	/// </summary>
	public Canvas CanvasSwipeContent;

	/// <summary>
	/// ImageDots: ImageDots
	/// </summary>
	public Image ImageDots;

	/// <summary>
	/// UserConf
	/// </summary>
	protected XmlGameUserConfig userConfig;

	/// <summary>
	/// Edition
	/// </summary>
	protected XmlGameEdition gameEdition;

	/// <summary>
	/// CachedList
	/// </summary>
	protected List<ModeEntry> modeEntries;

	/// <summary>
	/// PageArray
	/// </summary>
	protected List<Canvas> pageCanvases;

	/// <summary>
	/// Current
	/// </summary>
	protected ModeEntry selectedEntry;

	/// <summary>
	/// Swipe
	/// </summary>
	private SwipeAnimator Swipe;

	/// <summary>
	/// Coroutine
	/// </summary>
	private IEnumerator Coroutine;

	/// <summary>
	/// GameTypes
	/// </summary>
	private List<GameType> GameTypes;

	/// <summary>
	/// Whether the current profile is the default profile
	/// </summary>
	private bool isDefaultProfile;


	/// <inheritdoc />
	protected override void SetRootState(State z)
	{
		// Content is hidden while another root state is on top; OnMenuBarUpdate shows it again
		// when going back lands here.
		this.CanvasContent.Visible = false;

		// Camera ads are turned off only when the options state is opened from this menu.
		if (z is StateGameOptions)
		{
			State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = false;
		}

		base.SetRootState(z);
	}

	/// <inheritdoc />
	protected override void OnMenuBarUpdate()
	{
		// TryGoBack returning true means an open root state was closed and this menu is on top
		// again; otherwise the menu bar closes and the main menu opens.
		if (this.TryGoBack())
		{
			this.CanvasContent.Visible = true;
		}
		else
		{
			this.CloseThen(this.gotoMenu, true);
		}
	}

	/// <summary>
	/// Lays out the pages and the dots
	/// </summary>
	protected override void OnRootUpdate()
	{
		// pageCanvases is null before BuildPages and after OnDeactivate, so a layout pass at those
		// times does nothing.
		if (this.pageCanvases == null)
		{
			return;
		}

		base.OnRootUpdate();

		// Pages sit side by side, each shifted by its width: with 800-wide pages, x = 0, 800,
		// 1600.
		int index = 0;
		foreach (Canvas canvas in this.pageCanvases)
		{
			UnityEngine.Rect res = canvas.GetBounds();
			canvas.MoveToX(index * res.width);
			index++;
		}

		// The dots image shows only its uv width of the texture, so the canvas is shifted by half
		// the unused width to centre them: width 200 and uv width 0.3 shift it by 70.
		float exclude = this.ImageDots.GetBounds().width * (1f - this.ImageDots.GetUvRect().width) * 0.5f;
		this.CanvasDots.MoveToX(this.CanvasDots.GetBounds().xMin + exclude);

		// The swipe is reinitialised after the pages have moved and before reloadSwipe asks it to
		// move to a page.
		this.Swipe.Initialize();

		this.reloadSwipe();

		this.CanvasDots.Visible = true;
	}

	/// <summary>
	/// Swipes to the configured mode
	/// </summary>
	private void reloadSwipe()
	{
		// Until populatePages has added entries, modeEntries is empty and nothing is found;
		// populatePages calls this again once all pages are filled.
		this.selectedEntry = this.modeEntries.Find(this.gotoSelect);
		
		if (this.selectedEntry != null)
		{
			this.Swipe.MoveTo(this.selectedEntry.modeCanvas);
		}
	}

	/// <inheritdoc />
	public override void OnChildRemoved(ControlNode group)
	{
		base.OnChildRemoved(group);
	}

	/// <inheritdoc />
	public override void OnDeactivate()
	{
		// The coroutine is stopped before pageCanvases is cleared, because populatePages
		// enumerates that list and would throw on its next step.
		if (Coroutine != null)
		{
			this.StopCoroutine(this.Coroutine);
		}	

		this.Coroutine = null;

		// Saves the GameType chosen by swiping or playing.
		State.EnsureRoot<UserConfigManager>().save();

		State.EnsureRoot<MenuBarManager>().TryChangeState(this);

		this.pageCanvases.Clear();
		this.pageCanvases = null;

		base.OnDeactivate();
	}



	/// <inheritdoc />
	public override void OnEvent(object sender, ref bool consumed)
	{
		if (sender is LanguageCodes.languageChange)
		{

			foreach (ModeEntry context in this.modeEntries)
			{
				context.RefreshText();

			}
		}

		base.OnEvent(sender, ref consumed);
	}

	/// <inheritdoc />
	public override void OnActivate()
	{
		
		base.OnActivate();

		this.AddSingletonNode<StateTopBar>();

		this.userConfig = State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig;

		this.gameEdition = (XmlGameEdition)State.EnsureRoot<GameArgumentsBase>().Edition;


		// The layout is loaded and Initialize run before any of the control fields below are
		// touched.
		this.SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateMenuModeSelection", null));

		State.EnsureRoot<MenuBarManager>().ChangeToState(this);

		this.Initialize();

		this.CanvasPage.Visible = false;
		this.CanvasDots.Visible = false;

		this.ButtonSettings.OnClick = this.Settings;
		this.ButtonBack.OnClick = this.onButtonBack;

		this.isDefaultProfile = State.EnsureRoot<ProfileManager>().CurrentProfile.IsDefaultProfile;
	}

	/// <inheritdoc />
	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		// BuildPages reads gameEdition, set in OnActivate; the swipe is created after the pages
		// exist.
		this.BuildPages();

		this.Swipe = new SwipeAnimator(this.CanvasModeSwipe, PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);

		this.Swipe.IndexChanged = this.OnPageChanged;

		// This first layout runs with empty pages; populatePages then adds the entries one page
		// per frame.
		this.OnRootUpdate();

		this.StartCoroutine(this.Coroutine = this.populatePages());

		// For the default profile the screen does not wait for input; it goes back or returns to
		// the main menu straight away.
		if (this.isDefaultProfile)
		{
			this.OnMenuBarUpdate();
		}
	}
	
	/// <inheritdoc />
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// Swipe input is only processed while content is shown and no modal state covers the menu.
		if ((this.Swipe != null) && (this.CanvasContent != null && this.CanvasContent.Visible) && !this.IsDisabledByModalState)
		{
			this.Swipe.Update();

		}
	}

	/// <summary>
	/// Swiped
	/// </summary>
	protected virtual void OnPageChanged(int pageIndex, int previousIndex)
	{
		if (null == this.pageCanvases)
		{
			return;
		}

		// A page holds several entries; the first one on the shown page sets the config's
		// GameType, which is saved on deactivation.
		this.selectedEntry = this.modeEntries.Find(input => input.modeCanvas == this.pageCanvases[pageIndex]);
		this.userConfig.GameType = this.selectedEntry.modeType;
	}

	/// <summary>
	/// Selects the mode and goes on to the track selection
	/// </summary>
	protected void SelectMode(ModeEntry data)
	{

		this.selectedEntry = data;
		XmlGameUserConfig config = State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig;
		if (null == config)
		{
			Globals.AssertFail("XmlGameUserConfig is null");
			return;
		}
		config.GameType = this.selectedEntry.modeType;
		// GameMode is one above the GameType position: TIMERACE (0) gives GameMode 1, TIMEBOMB (4)
		// gives 5.
		config.GameMode = (GameMode)((int)data.modeType + 1);
		config.RaceType = 0;

		this.closeThenOpen(State.EnsureRoot<StateGameMenuTrackSelection>());
	}

	/// <summary>
	/// Populate
	/// </summary>
	protected virtual void BuildPages()
	{
		this.pageCanvases = new List<Canvas>();

		this.modeEntries = new List<ModeEntry>();

		this.GameTypes = new List<GameType>();
		this.GameTypes.AddRange(this.gameEdition.GameTypes);

		// Two modes per page, rounded up: 5 game types give 3 pages, the last one half filled.
		int CanvasSwipeContent = (int)Math.Ceiling((this.GameTypes.Count / 2F));

		for (int i = 0; i < CanvasSwipeContent; i++)
		{
			// Clones start hidden; populatePages shows each once its panels are filled.
			Canvas canvasC = (Canvas)this.CanvasPage.Clone(true);
			this.CanvasSwipeContent.AddChild(canvasC);
			canvasC.Visible = false;
			canvasC.SetId("Content" + i);

			this.pageCanvases.Add(canvasC);
		}

		UnityEngine.Rect rect = this.ImageDots.GetUvRect();
		// Each page takes a tenth of the dots texture: 3 pages give uv width 0.3; ten or more give
		// 1.
		rect.width = UnityEngine.Mathf.Clamp01(this.pageCanvases.Count * 0.1f);
		this.ImageDots.SetUvRect(rect);
	}

	/// <summary>
	/// Called when a text is updated
	/// </summary>
	protected virtual void OnTextUpdated(ref string text)
	{
	}

	/// <summary>
	/// Closes the menu bar, then changes to the given state
	/// </summary>
	private void closeThenOpen(State target)
	{
		// The state change waits until the menu bar has closed.
		this.CloseThen(() => ((State)this).ChangeToState(target), true);
	}

	/// <summary>
	/// Adds an entry for the next game type
	/// </summary>
	private void addModeEntry(Canvas swipeCanvas, Canvas panelCanvas, ref List<GameType> remainingTypes)
	{
		// Once every type is placed, leftover panels are hidden, e.g. the second panel of the last
		// page when the count is odd.
		if (remainingTypes.Count == 0)
		{
			panelCanvas.Visible = false;
			return;
		}

		// Types are taken from the front, so entries keep the edition's order.
		GameType GAMETYPE = remainingTypes[0];
		remainingTypes.RemoveAt(0);

		ModeEntry mode = new ModeEntry(GAMETYPE, swipeCanvas, panelCanvas);
		mode.RefreshText();
		this.modeEntries.Add(mode);

		// Each call captures its own mode local, so every play button selects its own entry.
		mode.ButtonPlay.OnClick = button => this.onModePlay(mode);
	}

	/// <summary>
	/// onModePlay
	/// </summary>
	private void onModePlay(ModeEntry entry)
	{
		this.SelectMode(entry);
	}

	/// <summary>
	/// gotoMenu
	/// </summary>
	private void gotoMenu()
	{
		this.OnPreUpdate<StateGameMenuMain>();
	}

	/// <summary>
	/// onButtonBack
	/// </summary>
	private void onButtonBack(Button ign)
	{
		this.OnMenuBarUpdate();
	}

	/// <summary>
	/// gotoSelect
	/// </summary>
	private bool gotoSelect(ModeEntry in1)
	{
		// Used by reloadSwipe to find the entry matching the saved GameType.
		return in1.modeType == this.userConfig.GameType;
	}

    /// <summary>
    /// Settings
    /// </summary>
    private void Settings(Button ign)
	{
		this.SetRootState(State.EnsureRoot<StateGameOptions>());
	}

	
	/// <summary>
	/// Binds one mode panel's controls to a game type; modeCanvas is the page holding the panel and
	/// is the swipe target.
	/// </summary>
	protected class ModeEntry
	{
		/// <summary>
		/// ButtonPlay; ButtonPlay
		/// </summary>
		public Button ButtonPlay;

		/// <summary>
		/// LabelTitle; LABELTITLE
		/// </summary>
		public Label LabelTitle;
		/// <summary>
		/// Canvas; CANVAS
		/// </summary>
		public Canvas modeCanvas;

		/// <summary>
		/// Mode; Mode
		/// </summary>
		public GameType modeType;

		/// <summary>
		/// ImageMode; ImageMode
		/// </summary>
		public Image ImageMode;

		/// <summary>
		/// TextInfo; TextInfo
		/// </summary>
		public Text TextInfo;

		/// <summary>
		/// CTOR
		/// </summary>
		public ModeEntry(GameType type, Canvas canvasA, Canvas canvasC)
		{
			this.modeCanvas = canvasA;
			this.modeType = type;
			// Controls are only bound when a panel is given; without one these fields stay null.
			if (canvasC != null)
			{
				Image img = canvasC.GetControlById<Image>("ImageBg");
				Image img2 = canvasC.GetControlById<Image>("ImageBgTitle");

				img.Visible = true;
				img2.Visible = true;

				this.LabelTitle = canvasC.GetControlById<Label>("LabelTitle");
				this.ButtonPlay = canvasC.GetControlById<Button>("ButtonPlay");
				this.ImageMode = canvasC.GetControlById<Image>("ImageMode");

				// The texture name is built from the enum name, e.g.
				// "Gui/Textures/ImageModeFREERIDE.png".
				this.ImageMode.SetTexture(AssetBundleManager.LoadBundledAsset(State.EnsureRoot<StateGameMenuModeSelection>(), "Gui/Textures/ImageMode" + type + ".png", true) as UnityEngine.Texture2D);
				this.TextInfo = canvasC.GetControlById<Text>("TextInfo");

				// Each play button gets an id from its type, e.g. "ButtonPlayEXTREME".
				this.ButtonPlay.SetId("ButtonPlay" + type);

			}
		}

		/// <summary>
		/// Localize game string
		/// </summary>
		public void RefreshText()
		{
			// Keys are built from the enum name, e.g. "StateMenuModeSelection.TIMERACE"; this runs
			// again on each language change.
			this.LabelTitle.SetText(StringTable.Translate("StateMenuModeSelection." + this.modeType));
			this.TextInfo.SetText(StringTable.Translate(this.TextInfo.GetQualifiedId() + "." + this.modeType));
		}
	}

	/// <summary>
	/// What selector to choose
	/// </summary>
	[ObfuscatorSkipType]
	public enum GameType
	{
		/// <summary>
		/// Names feed asset paths, string keys and button ids, and positions set GameMode in
		/// SelectMode, so renaming or reordering changes all of these.
		/// </summary>
		TIMERACE,
		FREERIDE,
		EXTREME,
		EXTREMEICE,
		TIMEBOMB
	}
}
