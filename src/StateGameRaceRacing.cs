/*
 * Runs one race or replay from start to finish. Activation loads config, HUD and GUI, decides
 * whether the start beep plays and adds version-2 training ghosts. In a replay it sets the replay
 * camera; otherwise it parks the main camera under an animated StartCam object. UpdateOrdered
 * waits for a fresh key press, or just starts in a replay, then starts all skiers and hands queued
 * skier events to the HUD. It also switches cameras when the camera skier's status changes. After
 * the finish a countdown runs, then FinishRace passes the ghost on and moves to the finished
 * state. Deactivation records stats, saves the profile unless a replay follows, and clears state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class StateGameRaceRacing : State
{
	public Skiing.SkierPhysics CamSkier;
	protected XmlGameUserConfig userConfig;
	protected ModeGameRace raceMode;
	protected Hud hud;
	/// <summary>
	/// Checked as 0, 1 or 2. OnActivate loads multi-ghost data in a replay only when it is 1 and
	/// then sets it to 2. It is passed to the finished state and reset to 0 on deactivation.
	/// </summary>
	public int IsSingleGhostReplay;

	protected List<float> replaySpeeds;
	/// <summary>
	/// Position in replaySpeeds; ChangeReplaySpeed clamps it to 0 through Count-1.
	/// </summary>
	protected int replaySpeedIndex;

	private GameObject mainCamera;
	private Transform mainCameraParent;
	private GameObject startCam;

	/// <summary>
	/// Last seen camera skier status; set to UNINITIALIZED on activation, so the first real status
	/// counts as a change.
	/// </summary>
	private Skiing.SkierBase.SkierStatus status;
	/// <summary>
	/// Becomes true on the first frame with no key held, so a key still held from the previous
	/// screen cannot start the race.
	/// </summary>
	private bool inputFacadeLoaded;

	protected GameObject auxObject;
	protected bool hasCourseFinish;
	/// <summary>
	/// Makes sure OnPreUpdate, and with it FinishRace, runs only once per race.
	/// </summary>
	protected bool raceEnded;
	protected float finishCountdown;

	protected List<Skiing.SkierPhysics> trackedSkiers = new List<Skiing.SkierPhysics>();

	/// <summary>
	/// Set by FinishRace; OnDeactivate then skips SaveProfile.
	/// </summary>
	private bool requestReplayStart;

	protected float CurrentReplaySpeed
	{
		get { return replaySpeeds[replaySpeedIndex]; }
	}

	public override void OnChildRemoved(ControlNode child)
	{
		base.OnChildRemoved(child);
		// This restores control whenever any child leaves, for example the pause node added after
		// PauseRace cleared the flag.
		this.SetControlFlag(true);
	}

	public override void OnDeactivate()
	{
		// Stats are gathered first, because raceMode is cleared at the end; RefreshRoot returns
		// null before the race starts.
		Geometry.ProfileStats.PlayerStats completeRun = RefreshRoot();

		if(!raceMode.IsReplay)
		{
			Profiles.ProfileStatsHolder pr = Singletons.SingletonBase.Instance() as Profiles.ProfileStatsHolder;
			pr.Instance().setStats(completeRun);

			if(!requestReplayStart)
				State.EnsureRoot<StateSaveGame>().SaveProfile();
		}

		base.OnDeactivate();
		if(raceMode.RaceWorld != null && raceMode.RaceWorld.CameraObject != null)
		{
			MobileTiltCam comp;
			comp = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
			if(comp != null)
				comp.Enabled = false;
		}

		// Per-race fields are reset so the next activation starts clean; raceMode is cleared last
		// because the steps above still use it.
		IsSingleGhostReplay = 0;
		finishCountdown = 0f;
		CamSkier = null;
		if(raceMode.StartBeepActive)
			raceMode.SoundScriptBeep.StopPlayback();
		RestoreCameraParent();
		State.EnsureRoot<Hud>().GetChildrenOfType();
		raceMode = null;
	}

	public override void OnActivate()
	{
		base.OnActivate();
		requestReplayStart = false;
		inputFacadeLoaded = false;
		// Fills the replay speed list and sets the index to 1x before anything reads
		// CurrentReplaySpeed.
		this.GetChildrenOfType();
		userConfig = (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
		raceMode = State.EnsureRoot<ModeGameRace>();
		
		hud = State.EnsureRoot<Hud>();
		finishCountdown = GetFinishCountdown();
		// True when end-position curve 0 exists; UpdateOrdered uses it to decide whether the
		// FINISHED status switches the camera.
		hasCourseFinish = raceMode.RaceWorld.EndPositions.GetCurves(0) != null;
		State.EnsureRoot<OfflineProfileManager>().load();
		
		this.SetControlFlag(true);	
		this.SetRootControl((Core.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGuiSource((State)this, "StateGameRaceRacing", (List<string>)null));
		status = Skiing.SkierBase.SkierStatus.UNINITIALIZED;
		raceMode.SetTimeScale(1f);
		raceMode.StartBeepActive = false;
		if(raceMode.SoundScriptBeep != null)
		{
			Magic.Game.Common.User.SoundGroupPair sg;
			MagicGame.SoundIdMatcher matcher = new MagicGame.SoundIdMatcher();
			matcher.SoundId = "STARTBEEP";
			sg = userConfig.SoundVolumes.Find(new Predicate<Magic.Game.Common.User.SoundGroupPair>(matcher.MatchesUserSoundId));
			// The beep plays when no STARTBEEP volume entry exists or its value is exactly 1; any
			// other volume leaves it off.
			if(sg == null || sg.Value == 1f)
				raceMode.StartBeepActive = true;
		}
		raceMode.SetPaused(false);
		string trackName = raceMode.CurrentTrackName;
		Magic.Game.Common.User.Weather trackWeather = raceMode.CurrentWeather;
		Magic.Game.Common.User.GameMode gameMode = raceMode.CurrentGameMode;
		// Live races load the stored training ghost; only version 2 is accepted, and other
		// versions produce a toast.
		if(!raceMode.IsReplay)
		{
			bool trainingGhostForRaceIsDeleted;
			XmlGameOfflineProfile.GhostDataPair result = XmlGameOfflineProfile.GetTrainingGhostForRacing(trackName, trackWeather, gameMode, out trainingGhostForRaceIsDeleted);
			if(result != null)
			{
				Appearances.RaceInfo.SkierData sd;
				sd = new Appearances.RaceInfo.SkierData(result.Data, -1, false);
				if(sd.data != null)
				{
					if(sd.data.Version == 2)
						raceMode.RaceInfo.addData(sd);
					else
						this.showToast(Core.StringTable.Translate("StateGameRaceRacing.WrongVersion"));
				}
			}
		}

		if(State.EnsureRoot<OfflineProfileManager>().isMultiGhost)
		{
			// Live races, and replays flagged 1, add every training ghost from this profile that
			// matches track, weather and game mode. Ghosts that are not version 2 are skipped
			// without notice.
			if(!raceMode.IsReplay || this.IsSingleGhostReplay == 1)
			{
				if(this.IsSingleGhostReplay == 1)
					this.IsSingleGhostReplay = 2;
				Magic.Game.Common.Profile.XmlOfflineProfile sa = State.EnsureRoot<OfflineProfileManager>().FindOrCreateProfile("CHIEFANALYSTPROFIL");
				if(sa != null)
				{
					List<XmlGameOfflineProfile.GhostDataPair> ghosts = ((XmlGameOfflineProfile)sa).TrainingGhosts;
					for(int a = 0; a < ghosts.Count; a++)
					{
						XmlGameOfflineProfile.GhostDataPair ss = ghosts[a];
						if(ss.Track == trackName && ss.Weather == trackWeather && ss.GameMode == gameMode)
						{
							string sSerialized = ss.Data;
							Appearances.RaceInfo.SkierData sdata = new Appearances.RaceInfo.SkierData(sSerialized, -1, false);
							if(sdata.data != null && sdata.data.Version == 2)
								raceMode.RaceInfo.addData(sdata);
						}
					}
				}
			}
		}

		raceMode.RaceWorld.SetCameraEnabled(true);
		raceMode.SetRacingLinesVisible(userConfig.ShowGhostLine);
		// The flag is false only in a live race with both the ghost and the ghost line hidden.
		raceMode.SetDeactivatesButtons((!raceMode.IsReplay && !userConfig.ShowGhost && !userConfig.ShowGhostLine) ? false : true);
		raceMode.CreateEditorProxy();
		mainCamera = raceMode.RaceWorld.CameraObject;
		if(raceMode.IsReplay)
		{
			raceMode.RaceWorld.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_REPLAY);
		}
		else
		{
			// The main camera is reparented under StartCam with an identity local transform, and
			// the race camera stays off while the animation plays; RestoreCameraParent undoes
			// this.
			startCam = GameObject.Find("StartCam");
			if(startCam != null)
			{
				mainCameraParent = mainCamera.transform.parent;
				mainCamera.transform.parent = startCam.transform;
				mainCamera.transform.localPosition = Vector3.zero;
				mainCamera.transform.localRotation = Quaternion.identity;
				mainCamera.transform.localScale = Vector3.one;
				raceMode.RaceWorld.SetCameraEnabled(false);
				startCam.GetComponent<Animation>().Play();
			}
		}

		CamSkier = raceMode.RaceWorld.getCamSkier();
		this.AddSingletonNode<Hud>().SetState(Hud.HudState.BEFORE_STARTING);
		if(raceMode.StartBeepActive)
			raceMode.SoundScriptBeep.PlayInternal();
		raceEnded = false; 
	}

	public void GetLoadingPhase()
	{
		GameObject music = GameObject.FindWithTag("TrackMusic");
		if(music != null)
		{
			ScriptSoundGroup g = music.GetComponent<ScriptSoundGroup>();
			if(g != null)
				g.PlayInternal();
		}
	}

	public override void OnEvent(object eventData, ref bool handled)
	{
		base.OnEvent(eventData, ref handled);
		if(eventData is Core.EscapeBinding)
			AddSingletonNode();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		if(raceMode == null || raceMode.RaceWorld == null)
			return;
		
		// The first frame with no key pressed arms input; CanUpdateRace then needs a new press.
		if(!inputFacadeLoaded && !App.Serialization.InputHelper.AnyKey())
			inputFacadeLoaded = true;
			
		// The delta is zero while paused, so the finish countdown stops as well.
		float deltaTime = !raceMode.IsPaused ? Time.deltaTime : 0f;
		
		if(!raceMode.RaceWorld.IsRunning())
		{
			// Once the intro animation ends, the camera is restored even if the race is still
			// waiting for input.
			if(startCam != null && !startCam.GetComponent<Animation>().isPlaying)
				RestoreCameraParent();
			// Replays start as soon as they are unpaused; live races also wait for CanUpdateRace.
			if(raceMode.IsPaused || (!CanUpdateRace() && !raceMode.IsReplay))
				return;
				
			RestoreCameraParent();
			StartRace();
		}
		
		ProcessRaceEvents();
		
		// OnDeactivate clears raceMode, so it is checked again before further use.
		if(raceMode == null)
			return;
		
		if(CamSkier != null)
		{
			Skiing.SkierBase.SkierStatus skierStatus = CamSkier.GetStatus();
			bool statusChanged = status != skierStatus;

			switch(skierStatus)
			{
				case Skiing.SkierBase.SkierStatus.STARTING:
					if(statusChanged)
					{
						if(!raceMode.IsReplay)
						{
							if(raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREME)
							{
								raceMode.RaceWorld.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON);
								hud.setExtremeMode();
								hud.ForceInputViewUpdate = true;
							}
							else
								raceMode.RaceWorld.SetCameraType(!userConfig.FirstPerson ? Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON : Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON);
						}
						else
						{
							raceMode.RaceWorld.SetCameraType((Skiing.RaceCameraRig.CameraType)userConfig.ReplayCameraMode);
						}
					}
					break;
				case Skiing.SkierBase.SkierStatus.FINISHED:
				case Skiing.SkierBase.SkierStatus.FINISHANIMATION:
				case Skiing.SkierBase.SkierStatus.FINISHEDCRASH:
					// The camera switches if the course has finish curves or the status is
					// FINISHANIMATION or later. For example, FINISHED on a course without finish
					// curves keeps the camera, but the countdown still runs.
					if(hasCourseFinish || skierStatus >= Skiing.SkierBase.SkierStatus.FINISHANIMATION)
					{
						if(statusChanged)
						{
							// CAM_REPLAY is tried first; if SetCameraType returns false, third
							// person is used instead.
							if(!raceMode.RaceWorld.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_REPLAY))
							raceMode.RaceWorld.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON);
							raceMode.SetTimeScale(1f);
						}
					}
					// With the default 1 second, FinishRace fires once about one second of
					// unpaused frame time has passed.
					finishCountdown -= deltaTime;
					if(finishCountdown <= 0f && !raceEnded)
						OnPreUpdate();
					break;
			}
			
			status = skierStatus;
		}
	}

	/// <summary>
	/// Returns null before start. Time is OverallTime when positive, otherwise the clock's seconds
	/// times 1000 (12.5 s gives 12500), and TotalFinalTime replaces it when positive. Finishes is 1
	/// only if all finished and replays is 1 in a replay; stats are recorded as TRAINING.
	/// </summary>
	protected virtual Geometry.ProfileStats.PlayerStats RefreshRoot()
	{
		if(CamSkier == null || raceMode == null || raceMode.RaceWorld == null || CamSkier.GetStatus() == Skiing.SkierBase.SkierStatus.BEFORE_START)
			return null;
		Appearances.GhostData ghost = raceMode.RaceWorld.getLiveSkier().RaceSource;
		int trackId = raceMode.CurrentTrackId;
		int weather = (int)raceMode.CurrentWeather;
		Magic.Game.Common.User.GameMode gameMode = raceMode.CurrentGameMode;
		float raceTime = (float)raceMode.RaceWorld.Clock().ElapsedTime;
		int time = ghost.OverallTime <= 0 ? (int)(raceTime * 1000f) : ghost.OverallTime;
		int finalTime = ghost.TotalFinalTime();
		if(finalTime > 0)
			time = finalTime;
		int distance = ghost.TotalDistance();
		int starts = 1;
		int finishes = !ghost.AllFinished() ? 0 : 1;
		int unused = 0;
		int crashes = ghost.TotalCrashCount();
		int maxSpeed = ghost.MaxSpeed();
		int maxJump = ghost.MaxJumpDistance();
		int replays = 0;
		if(raceMode.IsReplay)
			replays = 1;
		return State.EnsureRoot<AdManagerIga>().GetProfile().GetCurrentProfile().AddPlayerStats(trackId, -1, weather, gameMode, Magic.Game.Common.User.RaceType.TRAINING, time, distance, starts, finishes, unused, maxSpeed, maxJump, crashes, replays);
	}

	/// <summary>
	/// Steps one entry and clamps: 8x plus faster stays at 8x, and 0.125x plus slower stays at
	/// 0.125x. It then updates the mobile HUD label and the race time scale.
	/// </summary>
	protected virtual void ChangeReplaySpeed(bool faster) //Change replay speed
	{
		replaySpeedIndex += ((!faster) ? -1 : 1);
		replaySpeedIndex = ((replaySpeedIndex < 0) ? 0 : replaySpeedIndex);
		replaySpeedIndex = ((replaySpeedIndex < replaySpeeds.Count) ? replaySpeedIndex : replaySpeeds.Count - 1);
		((StateGameMobileRaceRacing)this).MobileHud.showReplayFactor(replaySpeeds[replaySpeedIndex] + "x");
		raceMode.SetTimeScale(replaySpeeds[replaySpeedIndex]);
	}

	protected virtual bool CanPause()
	{
		return true;
	}

	/// <summary>
	/// Seconds to wait after the finish before FinishRace; subclasses can override it.
	/// </summary>
	protected virtual float GetFinishCountdown()
	{
		return 1f;
	}

	/// <summary>
	/// The first non-main skier's data, or null if there is none, goes to the ranking state.
	/// requestReplayStart is set so OnDeactivate skips saving, and the replay flag is copied over
	/// before the transition.
	/// </summary>
	protected virtual void FinishRace()
	{
		Appearances.RaceInfo raceInfo = raceMode.RaceInfo;
		Appearances.GhostData ghost = null;
		
		for(int i = 0; i < raceInfo.getSkierCount(); i++)
		{
			Appearances.RaceInfo.SkierData myskier = raceInfo.readData(i);
			if(!myskier.isMain)
			{
				ghost = myskier.data;
				break;
			}
		}

		State.EnsureRoot<StateGameRaceRanking>().GhostDataTraining = ghost;
		requestReplayStart = true;
		State.EnsureRoot<StateGameRaceFinished>().IsSingleGhostReplay = this.IsSingleGhostReplay;
		this.OnPreUpdate<StateGameRaceFinished>();
	}

	protected virtual void PauseRace()
	{
		// Pausing is ignored once the camera skier reaches FINISHED or a later status.
		if(CamSkier != null && CamSkier.GetStatus() >= Skiing.SkierBase.SkierStatus.FINISHED)
			return;
		this.SetControlFlag(false);
		this.AddSingletonNode<StateGameRacePaused>();
	}

	protected void RestartRace()
	{
		this.OnPreUpdate<StateGameRaceRestart>();
	}

	/// <summary>
	/// Seven speeds that double from 0.125 to 8; index 3 is 1x.
	/// </summary>
	protected virtual void GetChildrenOfType()
	{
		replaySpeeds = new List<float>();
		replaySpeeds.Add(0.125f);
		replaySpeeds.Add(0.25f);
		replaySpeeds.Add(0.5f);
		replaySpeeds.Add(1f);
		replaySpeeds.Add(2f);
		replaySpeeds.Add(4f);
		replaySpeeds.Add(8f);
		replaySpeedIndex = 3;
	}

	/// <summary>
	/// Called for the escape binding; it pauses only when the race is not already paused.
	/// </summary>
	protected virtual void AddSingletonNode()
	{
		if(!raceMode.IsPaused)
		{
			PauseRace();
		}
	}

	/// <summary>
	/// Pauses on application pause, but only while this state is active and unpaused.
	/// </summary>
	public void OnApplicationPause()
	{
		if(!this.IsActive())
			return;
		if(raceMode != null)
		{
			if(!raceMode.IsPaused)
			{
				PauseRace();
			}
		}
	}

	/// <summary>
	/// Runs for vibrate events from the skier; it vibrates only when the user config allows it.
	/// </summary>
	protected void CreateEditorProxy()
	{
		if(userConfig.Vibration)
			App.Serialization.PlatformSupport.Vibrate();
	}

	protected void OnPreUpdate()
	{
		// The flag is set before FinishRace so UpdateOrdered does not call it again.
		raceEnded = true;
		FinishRace();
	}

	/// <summary>
	/// Events are taken from the front in order. Check points, jumps and bonus time go to the HUD,
	/// vibrate runs CreateEditorProxy, and other types are only logged.
	/// </summary>
	protected void ProcessRaceEvents()
	{
		Skiing.SkierPhysics skier = raceMode.RaceWorld.getCamSkier();
		while(skier.GetData().Events.Count > 0 && raceMode != null)
		{
			RaceControls.EventBase raceEvent = skier.GetData().Events[0];
			skier.GetData().Events.RemoveAt(0);
			Core.Globals.LogCategoryTrace(LogCat.GAMEPLAY, "Event: " + raceEvent);
			if(raceEvent is RaceControls.EventCheckPoint)
				State.EnsureRoot<Hud>().OnCheckPoint(raceEvent as RaceControls.EventCheckPoint);
			else if(raceEvent is RaceControls.EventJump)
				State.EnsureRoot<Hud>().OnJump(raceEvent as RaceControls.EventJump);
			else if(raceEvent is RaceControls.EventVibrate)
				CreateEditorProxy();
			else if(raceEvent is RaceControls.EventAddBonusTime)
				State.EnsureRoot<Hud>().OnBonusTime(raceEvent as RaceControls.EventAddBonusTime);
		}
	}

	protected void RestoreCameraParent()
	{
		// Does nothing once startCam is null; clearing startCam at the end makes repeat calls from
		// UpdateOrdered harmless.
		if(startCam != null)
		{
			startCam.GetComponent<Animation>().Stop();
			if(mainCamera.transform.parent != mainCameraParent)
			{
				mainCamera.transform.parent = mainCameraParent;
				mainCamera.transform.localPosition = Vector3.zero;
				mainCamera.transform.localRotation = Quaternion.identity;
				mainCamera.transform.localScale = Vector3.one;
			}
			raceMode.RaceWorld.SetCameraEnabled(true);
			startCam = null;
		}
	}

	protected virtual bool CanUpdateRace()
	{
		// Needs input to be armed, a key held now, and Escape not held.
		return inputFacadeLoaded && App.Serialization.InputHelper.AnyKey() &&
			!Input.GetKey(KeyCode.Escape);
	}

	public virtual void StartRace()
	{
		if(!raceMode.IsReplay)
		{
			// Live races clear ShowControlHint; replays leave it unchanged. Then the HUD moves to
			// STARTING and every skier starts.
			userConfig.ShowControlHint = false;
		}

		State.EnsureRoot<Hud>().SetState(Hud.HudState.STARTING);
		raceMode.RaceWorld.StartAllSkiers();
	}

	private void showToast(string text)
	{
		StateToast st = State.EnsureRoot<StateToast>();
		// An active toast is removed first, so adding it again restarts it with the new text and a
		// visibility of 1.5.
		if(st.IsActive())
			st.RemoveSelf();
		st.Visiblity = 1.5f;
		ControlNode.GetRoot().AddChild(st);
		st.Text.SetText(text);
	}
}
