/*
 * Pause menu for a running race. Activation pauses the race mode, registers with the menu bar
 * manager, loads the GUI, wires the four buttons and inserts the race overlay before this state in
 * the parent. Each action closes active children through ForEachActiveChild and then asks the
 * parent state to pre-update into the start-menu, restart or replay-start state. Deactivation
 * unpauses the race unless GetLoadingPhase set keepPaused, which hands off to the resume state
 * with time still stopped.
 */
using Magic.Gui.Unity.Controls;

public class StateGameRacePaused : StateGameMenuBar
{
	public Button ButtonBack;

	public Button ButtonReplay;

	public Button ButtonRestart;

	public Button ButtonSettings;

	/// <summary>
	/// Reset to false on every activation; only GetLoadingPhase sets it to true.
	/// </summary>
	private bool keepPaused;

	private ModeGameRace modeRace;

	private bool isOpen;

	public StateGameRacePaused() { }

	/// <summary>
	/// Hides the race overlay canvas before switching the root state, as the settings button does.
	/// </summary>
	protected override void SetRootState(State state) {
		State.EnsureRoot<StateGameRaceOverlay>().SetCanvasVisible(false);
		base.SetRootState(state);
		isOpen = false;
	}

	/// <summary>
	/// When a back step succeeds the overlay is shown again; otherwise the hint is hidden and the
	/// menu closes to the start menu.
	/// </summary>
	protected override void OnMenuBarUpdate() {
		if (TryGoBack()) {
			State.EnsureRoot<StateGameRaceOverlay>().SetCanvasVisible(true);
		} else {
			HideHintFor(ButtonBack);
			ForEachActiveChild(OnStartMenuClosed);
		}
	}

	public override void OnChildRemoved(ControlNode node) {
		base.OnChildRemoved(node);
	}

	public override void OnDeactivate() {
		base.OnDeactivate();
		State.EnsureRoot<ModeGameRace>().SetPaused(keepPaused);
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);
		isOpen = false;
	}

	public override void OnActivate() {
		keepPaused = false;
		base.OnActivate();
		AddSingletonNode<StateTopBar>().ShowRewindMode();
		State.EnsureRoot<MenuBarManager>().ChangeToState(this);
		SetRootControl((Core.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGuiSource(this, "StateGameRacePaused", null));
		Initialize();
		modeRace = State.EnsureRoot<ModeGameRace>();
		modeRace.SetPaused(true);
		ButtonRestart.OnClick = new System.Action<Button>(OnRestartClick);
		ButtonBack.OnClick = new System.Action<Button>(OnBackClick);
		ButtonReplay.OnClick = new System.Action<Button>(OnReplayClick);
		ButtonSettings.OnClick = new System.Action<Button>(OnSettingsClick);
		// Restart is enabled only while credit3TC is zero.
		ButtonRestart.SetEnabled(modeRace.credit3TC == 0L);
		// Replay is enabled only while the race world is running.
		ButtonReplay.SetEnabled(modeRace.RaceWorld.IsRunning());
		Parent.InsertChildBefore(State.EnsureRoot<StateGameRaceOverlay>(), this);
		isOpen = true;
	}

	/// <summary>
	/// Escape is handled only while the menu bar canvas is visible; if there is nothing to go back
	/// to, it resumes through GetLoadingPhase.
	/// </summary>
	public override void OnEscapeEvent(ref bool handled) {
		if (CanvasMenuBar.Visible) {
			handled = true;
			if (TryGoBack()) {
				State.EnsureRoot<StateGameRaceOverlay>().SetCanvasVisible(true);
			} else {
				GetLoadingPhase();
			}
		}
	}

	protected override bool TryGoBack() {
		if (base.TryGoBack()) {
			isOpen = true;
			return true;
		}
		return false;
	}

	protected virtual void OnButtonClick(Button button) { }

	/// <summary>
	/// Removes the overlay, sets keepPaused so OnDeactivate leaves the race paused, and queues the
	/// resume state.
	/// </summary>
	public void GetLoadingPhase() {
		Parent.RemoveChild(State.EnsureRoot<StateGameRaceOverlay>());
		TryGoBack();
		keepPaused = true;
		OnPreUpdate<StateGameRaceResume>();
	}

	private void CloseAndReplay() {
		ForEachActiveChild(OnReplayClosed);
	}

	/// <summary>
	/// Records the replay's last frame, then picks the source: for a single-ghost replay, the event
	/// data of the skier found by searchSkierIdx(0); otherwise the live skier's recorded source.
	/// The flag is copied so the next replay keeps the same kind.
	/// </summary>
	private void StartReplay() {
		if (Parent is State) {
			ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
			modeGameRace.RaceWorld.RecordReplayMaxFrame();
			StateGameRaceStartReplay stateGameRaceStartReplay = State.EnsureRoot<StateGameRaceStartReplay>();
			if (State.EnsureRoot<StateGameRaceRacing>().IsSingleGhostReplay != 0) {
				stateGameRaceStartReplay.ReplayData = modeGameRace.RaceInfo.readData(modeGameRace.RaceInfo.searchSkierIdx(0)).eventData;
			}
			else {
				stateGameRaceStartReplay.ReplayData = modeGameRace.RaceWorld.getLiveSkier().RaceSource;
			}
			stateGameRaceStartReplay.IsSingleGhostReplay = State.EnsureRoot<StateGameRaceRacing>().IsSingleGhostReplay;
			var state = Parent as State;
			state.OnPreUpdate<StateGameRaceStartReplay>();
		}
	}

	private void RestartRace() {
		if (Parent is State) {
			HideHintFor(ButtonRestart);
			var state = Parent as State;
			state.OnPreUpdate<StateGameRaceRestart>();
		}
	}

	private void ReturnToStartMenu() {
		if (Parent is State) {
			var state = Parent as State;
			state.OnPreUpdate<StateGameRaceStartMenu>();
		}
	}

	public override void CancelTimers() {
		SetDeactivatesButtons(false);
		base.CancelTimers();
	}

	private void OnStartMenuClosed() {
		ReturnToStartMenu();
	}

	private void OnRestartClick(Button button) {
		ForEachActiveChild(OnRestartClosed);
	}

	private void OnBackClick(Button button) {
		OnMenuBarUpdate();
	}

	private void OnReplayClick(Button button) {
		TryGoBack();
		// The replay starts one frame after the back step, once active children have been closed.
		Timer.ScheduleAfterFrames(OnReplayTimer, 1);
	}

	private void OnSettingsClick(Button button) {
		SetRootState(State.EnsureRoot<StateGameOptions>());
	}

	private void OnReplayClosed() {
		StartReplay();
	}

	private void OnRestartClosed() {
		RestartRace();
	}

	private void OnReplayTimer() {
		CloseAndReplay();
	}
}
