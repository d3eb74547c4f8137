/*
 * End-of-race screen. On activation it sets the HUD to finished, moves the race camera under an
 * EndCamera object if one exists, saves this run's ghost and queues a DelayedCallback to Continue.
 * UpdateOrdered ticks that callback; a key press after all keys were released calls Trigger on it
 * and drops it from the queue. Continue builds the view, whose ranking and summary tabs are child
 * root states, and back navigation ends in the restart, replay or start-menu states. Deactivation
 * restores the camera parent and resets the per-visit flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using Appearances;
using Skiing;
using Records;
using ColorPicking;
using App.Serialization;
using AvatarCustomization;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameRaceFinished : StateGameMenuBar
{
    public Button ButtonBack;
    public Button ButtonReplay;
    public Button ButtonRestart;
    public Button ButtonSettings;

    public Canvas CanvasCats;
    public Canvas CanvasContainer;

    public RadioButton RadioButtonRanking;
    public RadioButton RadioButtonSummary;
    public int IsSingleGhostReplay;


    public List<int> StatusList;
    public GhostData fastestGhost;

    private List<DelayedCallback> FinishgameList = new List<DelayedCallback>();

    private Transform TrackCamTransform;	
    private bool keyReleased;
    private bool ghostSaved;
    private bool finishModeSet;
    private Hud HUD;
    private bool startSuppressed;
	private Transform TrackCamersParent;
    private ModeGameRace raceMode;
    private StateTopBar menuBar;

    private Canvas pCanvasCurrentContent;


    protected override void SetRootState(State state)
    {
        base.SetRootState(state);

        if (state is StateGameRaceRanking)
        {
            this.CanvasContent.Visible = true;
            RadioButtonRanking.SetSelected(true);
            // The active tab's canvas is kept so UpdateOrdered can pin it to the top of
            // CanvasContainer.
            pCanvasCurrentContent = (state as StateGameRaceRanking).CanvasRankingRoot;
        }
        else if (state is StateGameRaceSummary)
        {
            this.CanvasContent.Visible = true;
            RadioButtonSummary.SetSelected(true);
            pCanvasCurrentContent = (state as StateGameRaceSummary).CanvasSummary;
        }
        else
        {
            // Any other child, such as the options, hides the tabs and stops the alignment.
            this.CanvasContent.Visible = false;
            pCanvasCurrentContent = null;
        }
    }

    private State litGetDefaultTabControlState()
    {
        // Replays have no default tab. Otherwise the ranking tab is the default while its radio
        // button is selected, and the summary tab in every other case.
        if (raceMode.IsReplay)
            return null;
        if (RadioButtonRanking != null && RadioButtonRanking.IsSelected())
            return State.EnsureRoot<StateGameRaceRanking>();
        else
            return State.EnsureRoot<StateGameRaceSummary>();
    }

    protected override void OnMenuBarUpdate()
    {
		State lState = this.litGetDefaultTabControlState();
        // If the default tab is already showing, the menu closes to the start menu. If the base
        // can step back out of a child, the default tab is reopened. Otherwise the menu also
        // closes to the start menu.
        if (GetCurrentState() == lState)
			this.CloseThen(new System.Action(this.ConfirmRanking), true);
        else if (TryGoBack())
        {
            if (lState != null)
                this.SetRootState(lState);
        }
        else
            this.CloseThen(new System.Action(this.ConfirmSummary), true);
    }

    /// <summary>
    /// Called when a child view gets removed.
    /// </summary>
    public override void OnChildRemoved(ControlNode node)
    {
        base.OnChildRemoved(node);
    }

    public override void OnDeactivate()
    {
        // clear notifications
        State.EnsureRoot<MenuBarManager>().TryChangeState(this);

        base.OnDeactivate();
        
        keyReleased = false;
        finishModeSet = false;
        ghostSaved = false;
        FinishgameList.Clear();

		// restore starting camera
        if (TrackCamTransform != null && TrackCamersParent != null)
            TrackCamTransform.parent = TrackCamersParent;
        TrackCamTransform = null;
        TrackCamersParent = null;
    }

    public override void OnActivate()
    {
        base.OnActivate();

        AlwaysReceiveKeyEscEvent = true;
        raceMode = State.EnsureRoot<ModeGameRace>();
        menuBar = State.EnsureRoot<StateTopBar>();
        pCanvasCurrentContent = null;
        
        State.EnsureRoot<MenuBarManager>().ChangeToState(this);

        HUD = State.EnsureRoot<Hud>();
		startSuppressed = true;

		this.AddSingletonNode<Hud>().SetState(Hud.HudState.FINISHED);
        
        // The camera is detached and paused, then zeroed locally, so it takes on exactly the
        // EndCamera's position and rotation.
        GameObject trackCamera = GameObject.Find("EndCamera");
        if (trackCamera != null)
        {
            raceMode.RaceWorld.DetachCamera();
            raceMode.RaceWorld.CameraObject.GetComponent<TargetCameraBase>().Pause = true;
            TrackCamTransform = raceMode.RaceWorld.CameraObject.transform;
            TrackCamersParent = TrackCamTransform.parent;
            TrackCamTransform.parent = trackCamera.transform;
            TrackCamTransform.localPosition = Vector3.zero;
            TrackCamTransform.localRotation = Quaternion.identity;
            TrackCamTransform.localScale = Vector3.one;
        }

        // OnDeactivate clears the flag, so the save runs once per activation.
        if (!ghostSaved)
        {
            ghostSaved = true;
            this.litSaveTrainingGhost();          
        }
			
        // The delay comes from CancelTimers, 5 here, and a subclass can override it.
        this.FinishgameList.Add(new DelayedCallback(true, new System.Action(this.Continue), this.CancelTimers()));
    }

    protected new virtual float CancelTimers()
    {
        return 5f;
    }

    public override void OnConfirmEvent(ref bool handled)
    {
        // When the finish delay was skipped, this blocked flag may be set; it swallows exactly one
        // confirm event, then clears itself.
        if (IsGuiActionKeyBlocked)
        {
            IsGuiActionKeyBlocked = false;
            return;
        }

        base.OnConfirmEvent(ref handled);
    }


    public override void OnEscapeEvent(ref bool handled)
    {
        // While the web view plugin is active, escape is left unhandled for it.
        if (State.EnsureRoot<WebViewPluginManager>().IsActive())
        {
            handled = false;
            return;
        }

        if (IsGuiActionKeyBlocked)
        {
            IsGuiActionKeyBlocked = false;
            return;
        }

        // Escape acts only once the menu bar is visible, which means Continue has run.
        if (!CanvasMenuBar.Visible) return;

        handled = true;
        OnMenuBarUpdate();
    }

    protected override bool TryGoBack()
    {
		if (base.TryGoBack()) return true;
        return false;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        
        DelayedCallback prBeforeFinished = null;
        // Only the head of the queue is processed each frame.
        if (this.FinishgameList.Count > 0)
            prBeforeFinished = this.FinishgameList[0];
        // skip the delay when a key gets pressed after all keys were released
        if (!InputHelper.AnyKeyDown())
            this.keyReleased = true;
        else if (keyReleased && prBeforeFinished != null)
        {
            // A new key press after a frame with no key down calls Trigger on the head callback,
            // then empties the queue, so the countdown below no longer runs.
            this.IsGuiActionKeyBlocked = LateUpdate2();

            prBeforeFinished.Trigger();

            this.FinishgameList.Clear();
            prBeforeFinished = null;
        }

        // update relative gui
        if (!IsDisabledByModalState && prBeforeFinished != null)
        {
            // The countdown advances only while no modal state covers this screen; the head is
            // removed once its timer stops running.
            if (prBeforeFinished.Update())
                this.FinishgameList.RemoveAt(0);
        }
         
        if (CanvasContainer != null && pCanvasCurrentContent != null)
			pCanvasCurrentContent.MoveToY(CanvasContainer.GetBounds().y);
    }

    protected new void GetLoadingPhase()
    {
        // This runs the base back step before going to the restart state.
        TryGoBack();

        // save was done right when entering this state
        this.OnPreUpdate<StateGameRaceRestart>();
    }

	/// <summary>
	/// Inits the control and its callback handler.
	/// </summary>
	protected virtual void SetupView()
	{
		SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceFinished", null));

        Initialize();
		
		ButtonRestart.OnClick = new System.Action<Button>(this.OnRestartPressed);
		
		// Restart is enabled only when credit3TC is zero.
		ButtonRestart.SetEnabled(raceMode.credit3TC == 0);
		
		ButtonReplay.OnClick = new System.Action<Button>(this.OnReplayPressed);
		ButtonBack.OnClick = new System.Action<Button>(this.OnBackPressed);
		ButtonSettings.OnClick = new System.Action<Button>(this.OnSettingsPressed);
		RadioButtonRanking.OnClick = new System.Action<Button>(this.OnRankingPressed);
		RadioButtonSummary.OnClick = new System.Action<Button>(this.OnSummaryPressed);

        // Both stay hidden until Continue makes them visible.
        CanvasContent.Visible = false;
        CanvasMenuBar.Visible = false;
	}

    /// <summary>
    /// Returning false makes Continue open the summary; a subclass can return true to skip it.
    /// </summary>
    protected new virtual bool RefreshRoot()
    {
        return false;
    }

    private void Replay(bool replay)
    {
        TryGoBack();

        if (replay)
        {
            // The replay state gets the live skier's race data and the single-ghost setting before
            // it opens.
            ModeGameRace mode = State.EnsureRoot<ModeGameRace>();
            StateGameRaceStartReplay startReplay = State.EnsureRoot<StateGameRaceStartReplay>();
            startReplay.ReplayData = mode.RaceWorld.getLiveSkier().RaceSource;
            startReplay.IsSingleGhostReplay = IsSingleGhostReplay;
            this.OnPreUpdate<StateGameRaceStartReplay>();
        }
        else
            this.OnPreUpdate<StateGameRaceStartMenu>();
    }
    
	/// <summary>
	/// Save the training ghost if it's better than the current one.
	/// </summary>
	private void litSaveTrainingGhost()
	{
		if (raceMode.IsReplay) return;

        // get training ghost from this run
        GhostData ghostData = raceMode.RaceWorld.getLiveSkier().RaceSource;

        // get player ghost from the file
        XmlGameOfflineProfile profile = State.EnsureRoot<OfflineProfileManager>().CurrentProfile as XmlGameOfflineProfile;
        XmlGameOfflineProfile.GhostDataPair trainingGhost = profile.GetTrainingGhost(raceMode.CurrentTrackName, raceMode.CurrentWeather, raceMode.CurrentGameMode);
        bool savePlayerData = (trainingGhost == null);

        // When the result kind is 0, a larger total time replaces the stored ghost; otherwise a
        // smaller one does. For example, 60000 against a stored 61000 saves the run when the kind
        // is not 0.
        if (trainingGhost != null)
		{
			if ((int) raceMode.RaceWorld.Skiers()[0].GetData().GetResultKind() == 0) savePlayerData = ghostData.TotalFinalTime() > trainingGhost.Time;
			else savePlayerData = ghostData.TotalFinalTime() < trainingGhost.Time;
		}

        // apply general users information, these are not stored in the data itself
		string pCurrentTimestampText = (raceMode.LiveControls as ControlSchemeOptions).ResetSent().descShort;

		ghostData.GetSettings().control = pCurrentTimestampText;
        ghostData.credit = (int) raceMode.credit3TC;
        // Dividing milliseconds by 60000 gives whole minutes; 120000 ms becomes 2.
        ghostData.timestamp = (int) (TimingProbe.NowMilliseconds() / 60000);

		// optimize time sheet to save space
		ghostData.FirstRaceData().raceData.optimizeGhostData();

		// A rewound run never replaces the player's ghost, and timestamp 8 is checked below to
		// skip the auto-upload.
		if (ghostData.FirstRaceData().raceData.isRewinded())
        {
            Globals.LogCategoryTrace(LogCat.GAMEPLAY, "ghost is marked as rewinded");

            savePlayerData = false;
            // prevent uploading lap rewinded ghost
            ghostData.timestamp = 8;
        }
        XmlGameOfflineProfile.GhostDataPair newGhost = new XmlGameOfflineProfile.GhostDataPair
        {
            Data = ghostData.Serialize (),
            Track = raceMode.CurrentTrackName,
            Weather = raceMode.CurrentWeather,
            GameMode = raceMode.CurrentGameMode,
            Time = ghostData.TotalFinalTime()
        };
        // The fastest opposing ghost is computed here and kept in a public field for later use.
        fastestGhost = getFastestGhost();
		if (savePlayerData)
        {
            // save training ghost
            profile.SetTrainingGhost(newGhost);

            Globals.LogCategoryTrace(LogCat.GAMEPLAY, "saving a training ghost");
        }
		else
        {
            // save to the default profile instead
            profile = State.EnsureRoot<OfflineProfileManager>().DefaultProfile as XmlGameOfflineProfile;
            profile.SetTrainingGhost(newGhost);
        }
        State.EnsureRoot<OfflineProfileManager>().save();

        if (ghostData.timestamp != 8 && (State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig).AutoUpload)
        {
            // The URL is built from the mode, track, weather and total time, and ends in O when
            // the run was saved to the current profile or D when it went to the default profile.
            string action = "togc18:" + raceMode.CurrentGameMode + ":" + raceMode.CurrentTrackName + ":" + raceMode.CurrentWeather + ":" + ghostData.TotalFinalTime() + ":";

            Application.OpenURL(savePlayerData ? action + "O" : action + "D");
        }
	}
    private void summaryFinished ()
    {

    }
	/// <summary>
	/// Shows the race summary once if it's not a replay.
	/// </summary>
	private void ShowSummary ()
	{
		// The summary opens at most once per visit; finishModeSet is cleared on deactivation.
		if (raceMode.IsReplay) return;
        if (!finishModeSet)
        {
            finishModeSet = true;
            State.EnsureRoot<StateGameRaceSummary>().CallbackFinishedAnimation = new System.Action(summaryFinished);
            this.SetRootState(State.EnsureRoot<StateGameRaceSummary>());
        }
	}

    /// <summary>
    /// Shows the result view after the finish delay.
    /// </summary>
    private void Continue ()
    {
        // Continue returns early while the top bar state is active.
        if (menuBar.IsActive()) return;

        this.SetupView();

        this.CanvasContent.Visible = true;

        CanvasMenuBar.Visible = true;
        this.AddSingletonNode<StateTopBar>();
        HUD.HideAllObjects();
        
        // A replay shows only the menu bar, without tab content.
        if (raceMode.IsReplay)
        {
            CanvasMenuBar.Visible = true;
            CanvasContent.Visible = false;
        }
        else if (!RefreshRoot()) ShowSummary();
    }


    private void ConfirmRanking ()
    {
        Replay(false);
    }

    private void ConfirmSummary()
    {
        Replay(false);
    }

    private void OnRestartPressed(Button button)
    {
        this.CloseThen(new System.Action(this.OnRestartConfirmed), true);
    }

    private void OnReplayPressed(Button button)
    {
        // The parameterless Replay overload calls Replay(true).
        this.CloseThen(new System.Action(this.Replay), true);
    }

    private void OnBackPressed(Button button)
    {
        OnMenuBarUpdate();
    }

    private void OnSettingsPressed(Button button)
    {
        this.SetRootState(State.EnsureRoot<StateGameOptions>());
    }

    private void OnRankingPressed(Button button)
    {
        this.SetRootState(State.EnsureRoot<StateGameRaceRanking>());
    }

    private void OnSummaryPressed(Button button)
    {
        this.SetRootState(State.EnsureRoot<StateGameRaceSummary>());
    }

    private void OnRestartConfirmed()
    {
        GetLoadingPhase();
    }
    
	private void Replay ()
    {
        Replay(true);
    }

    private GhostData getFastestGhost()
    {
        // Takes the minimum TotalFinalTime over the non-live skiers, and ties keep the first
        // skier. If there is none, it falls back to the stored training ghost for this track,
        // weather and mode, but only if that ghost loads and has Version 2; otherwise it returns
        // null.
        GhostData mtvGhost = null;

        // get fastest ghost from all skiers, except live skier
        int minTime = 99999999;
        foreach (SkierPhysics skier in raceMode.RaceWorld.Skiers())
        {
            if (skier.isLiveSkier) continue;
            // get ghost
            GhostData gd = skier.RaceSource;
            int nTime = gd.TotalFinalTime();

            if (nTime < minTime)
            {
                minTime = nTime;
                mtvGhost = gd;
            }
        }

        if (mtvGhost == null)
        {
            bool qIsOnline;
            XmlGameOfflineProfile.GhostDataPair ghostDataPair = XmlGameOfflineProfile.GetTrainingGhostForRacing(raceMode.CurrentTrackName, raceMode.CurrentWeather, raceMode.CurrentGameMode, out qIsOnline);
            GhostData ghostData;
            if (null != ghostDataPair && GhostData.TryLoad(ghostDataPair.Data, out ghostData) && ghostData.Version == 2) mtvGhost = ghostData;
        }
        return mtvGhost;
    }

    /// <summary>
    /// Wraps a DelayTimer that starts on construction. Update advances it by Time.deltaTime and
    /// returns true once it has stopped running. Trigger ends it early, passing stopFlag to Stop.
    /// </summary>
    public class DelayedCallback
    {
        private bool stopFlag;
        private DelayTimer timer;

        public DelayedCallback(bool stopFlag, System.Action callback, float delay)
        {
            timer = new DelayTimer(delay, callback);
            this.stopFlag = stopFlag;
            timer.Start();
        }

        public void Trigger()
        {
            if (timer != null) timer.Stop(stopFlag);
        }

        public bool Update()
        {
            timer.Update(Time.deltaTime);
            return !timer.IsRunning;
        }
    }
}
