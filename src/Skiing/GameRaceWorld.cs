/*
 * Runs a skiing race scene. It loads track curves, lane flags, finish data and a crash map,
 * creates live and ghost skiers on lanes, and advances them with a fixed-step clock while a camera
 * rig follows one chosen skier. The expected order is construction, InitPhysicTrack, InitWorld,
 * CreateSkier for each skier, then StartAllSkiers, because CreateSkier reads the curves, flags,
 * track object and camera object those calls set. Update runs each frame: it adds to race time,
 * runs as many StepFrame steps as fit, then ticks every skier with the leftover fraction as
 * interpolation. Reset and gotoSnapShot rewind this shared state, and SelectNextSkier moves the
 * camera from one skier to another.
 */
using App.Serialization;
using Appearances;
using Core;
using Magic.Game.Common.User;
using Physics;
using RaceControls;
using Scheduling;
using System.Collections.Generic;
using UnityEngine;

namespace Skiing
{
	public class GameRaceWorld
	{
		protected const float CentiScale = 100f;

		protected const float UnitScale = 1f;

		/// <summary>
		/// Taken from the posMap0 scene object by InitCrashMap and handed to each skier that
		/// CreateSkier builds afterwards.
		/// </summary>
		public FeatureMap CrashMap;

		/// <summary>
		/// Race time in seconds. Update adds each capped frame delta and steps the clock until the
		/// clock catches up; Reset sets it to -1.
		/// </summary>
		public double RaceTime;

		/// <summary>
		/// The last frame delta after capping. While the race is not running, Update keeps ticking
		/// skiers with the previous value.
		/// </summary>
		public double FrameDelta;

		public CheckpointList FinishCurves;

		/// <summary>
		/// Per-lane curves from LoadAll; CreateSkier gives each skier the set for its own lane as
		/// its track segments.
		/// </summary>
		public FinishCurveRegistry EndPositions;

		public GameObject CameraObject;

		public FeatureMap GroundFeatureMap;

		/// <summary>
		/// InitWorld sets this only after the crash map loads, or when the runtime flag allows it
		/// to continue without one.
		/// </summary>
		public bool IsTrackReady;

		/// <summary>
		/// The track's spline start truncated to two decimals; it is 0 when the track is not found.
		/// </summary>
		public double SplineStartPos;

		private XmlGameUserConfig userConfig;

		/// <summary>
		/// Index in Skiers of the camera skier; it is set when a live skier is created and again by
		/// SelectNextSkier.
		/// </summary>
		private int currentSkierIndex;

		private GameMode gameMode;

		private PhysicFlagSet physicFlags;

		private TrackCurveLoader physicTrackCurve;

		private RaceCameraRig cameraRig;

		private GameObject trackObject;

		/// <summary>
		/// While true, StepFrame and UpdateCamera leave the camera rig untouched.
		/// </summary>
		private bool cameraDetached;

		private string trackName;

		private PhysxSimulation physxSimulation;

		/// <summary>
		/// The skier the camera follows; after SelectNextSkier it can differ from liveSkier.
		/// </summary>
		private SkierPhysics camSkier;

		/// <summary>
		/// The most recently created non-ghost skier; gotoSnapShot and RecordReplayMaxFrame act on
		/// it.
		/// </summary>
		private SkierPhysics liveSkier;

		private bool running;

		private TrackPhysics trackPhysics;

		private List<SkierPhysics> skiers;

		private PhysicsManager clock;

		/// <summary>
		/// Filled from the track's checkpoints by InitWorld and assigned to each new skier's
		/// CheckpointTimes.
		/// </summary>
		public List<double> checkpointDistances = new List<double>();

		/// <summary>
		/// Upper bound on one frame's delta: a 0.5 s hitch advances race time by only 0.1 s.
		/// </summary>
		public double maxFrameDelta = 0.1;

		private ModeGameRace raceMode = State.EnsureRoot<ModeGameRace>();

		/// <summary>
		/// Only stores the map and mode and builds the clock and a stopped simulation; track data,
		/// skiers and the camera come later from the Init methods and CreateSkier.
		/// </summary>
		public GameRaceWorld(string map, GameMode mode)
		{
			this.trackName = map;
			this.gameMode = mode;
			this.SetSkiers(new List<SkierPhysics>());
			this.SetClock(new ColliderWorld(30.0));
			this.Clock().IsReady();
			double num = 0.02;
			this.physxSimulation = new PhysxSimulation((float)num, 0.1f);
			// The simulation starts stopped; UpdatePhysxState prepares it when a visible skier has
			// pending physics.
			this.physxSimulation.Stop();
			// Ghost visibility, ghost offset and camera jitter are read from this config.
			this.userConfig = (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
		}

		public SkierPhysics getCamSkier()
		{
			return this.camSkier;
		}

		protected void setCamSkier(SkierPhysics skier)
		{
			this.camSkier = skier;
		}

		public int CurrentSkierIndex()
		{
			return this.currentSkierIndex;
		}

		public bool IsRunning()
		{
			return this.running;
		}

		protected void SetRunning(bool value)
		{
			this.running = value;
		}

		public SkierPhysics getLiveSkier()
		{
			return this.liveSkier;
		}

		protected void setLiveSkier(SkierPhysics skier)
		{
			this.liveSkier = skier;
		}

		public TrackPhysics TrackPhysics()
		{
			return this.trackPhysics;
		}

		protected void SetTrackPhysics(TrackPhysics physics)
		{
			this.trackPhysics = physics;
		}

		public List<SkierPhysics> Skiers()
		{
			return this.skiers;
		}

		protected void SetSkiers(List<SkierPhysics> list)
		{
			this.skiers = list;
		}

		public PhysicsManager Clock()
		{
			return this.clock;
		}
		
		protected void SetClock(PhysicsManager physicsManager)
		{
			this.clock = physicsManager;
		}
		
		/// <summary>
		/// Builds one skier from decoded run data and returns its index in Skiers. It returns -1
		/// when ghost data does not fit the mode, track and weather, when the lane index is out of
		/// range, or when the lane's curve or flags are null.
		/// </summary>
		public int CreateSkier(GhostData decodedSki, bool isGhost)
		{
			// The rig is built lazily and Reset drops it, so the first skier after a reset
			// recreates it.
			if (this.cameraRig == null)
			{
				this.cameraRig = new RaceCameraRig(this.CameraObject);
			}
			ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
			string currentTrackName = modeGameRace.CurrentTrackName;
			Weather currentWeather = modeGameRace.CurrentWeather;
			SkiSettings skiSettings = decodedSki.GetSettings();
			if (isGhost && !skiSettings.IsValidFor(this.gameMode, currentTrackName, currentWeather))
			{
				Globals.ReportError("CreateSkier: ghost could not be created, invalid ski data", null);
				return -1;
			}
			string str = isGhost ? "SkierGhost_" : "SkierLive_";
			// The name ends with the current count, so the third skier added, if a ghost, is
			// SkierGhost_2.
			str += this.Skiers().Count;
			bool flag = false;
			// Marks a ghost that is drawn only as a line: this holds in a live race when the
			// config hides the ghost body but shows the ghost line.
			if (isGhost && !modeGameRace.IsReplay && !this.userConfig.ShowGhost && this.userConfig.ShowGhostLine)
			{
				flag = true;
			}
			XmlAppTrack track = State.EnsureRoot<GameArgumentsBase>().Edition.GetTrack(currentTrackName);
			XmlAppTrackAirfriction[] airfrictions = track.Airfrictions;
			int laneIdx = decodedSki.FirstRaceData().laneIdx;
			// The lane must index both the track curves and the lane flags.
			if (laneIdx < 0 || laneIdx >= this.physicTrackCurve.TrackCurves.Count || laneIdx >= this.physicFlags.Lanes.Count)
			{
				Globals.ReportError("invalid lane idx " + laneIdx, null);
				return -1;
			}
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "skier " + str + " on lane " + laneIdx, null);
			SplineCurve curve = this.physicTrackCurve.TrackCurves[laneIdx];
			PhysicLane lane = this.physicFlags.Lanes[laneIdx];
			if (curve == null || lane == null)
			{
				Globals.NoOp();
				return -1;
			}
			RaceController raceController = RaceController.CreateRun(this.gameMode, this.Clock(), modeGameRace.RaceInfo, false, currentTrackName, curve);
			// Truncates the start speed to two decimals: 12.349 becomes floor(1234.9)/100 = 12.34.
			double num = MathUtil.Floor(track.StartSpeed * 100.0) / 100.0;
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "startspeed = " + num, null);
			SkierPhysics skier = new SkierPhysics("SkierModel", str, this.Clock(), decodedSki, currentWeather, raceController, this, isGhost, flag, airfrictions, false, num);
			this.ConfigureSkierQuality(skier, isGhost);
			skier.SetupBase(isGhost);
			skier.SkierBaseModel.transform.parent = this.trackObject.transform;
			if (this.physicTrackCurve == null)
			{
				Globals.ReportError("mPhysicTrackCurve == null", null);
				return -1;
			}
			if (this.physicFlags == null)
			{
				Globals.ReportError("mPhysicFlags == null", null);
				return -1;
			}
			// The skier's data is filled in before it is placed at the start and ticked once.
			skier.Spline = curve;
			skier.GetData().CrashMap = this.CrashMap;
			skier.GetData().ScoreMap = this.GroundFeatureMap;
			skier.GetData().CheckpointTimes = this.checkpointDistances;
			skier.GetData().Gates = lane.qg;
			skier.GetData().TrackSegments = this.EndPositions.GetCurves(laneIdx);
			skier.GetData().SetRunMode(RaceController.RunPhase.Running);
			skier.BeamToStart();
			// A zero-delta tick with interpolation 1 updates the new skier at its start before any
			// Update runs.
			skier.Tick(0.0, 1.0, false);
			skier.GetData().OnCrashChanged(false);
			// The count before the add is the new skier's index, and it picks the line colour by
			// creation order, not by lane.
			int count = this.Skiers().Count;
			this.Skiers().Add(skier);
			skier.SetLineColor(this.GetLaneColor(count));
			skier.ghostOffsetFrames = 0;
			if (isGhost && !modeGameRace.IsReplay)
			{
				int num2 = this.userConfig.GhostOffset;
				if (num2 > 0)
				{
					// The offset is scaled by 0.0333 and truncated: 60 gives 1 frame, while
					// anything below 31 gives 0 and keeps the default of 0.
					num2 = (int)((float)num2 * 0.0333f);
					if (num2 > 0)
					{
						skier.ghostOffsetFrames = num2;
					}
				}
			}
			// In a live race the live skier's line is hidden. The skier becomes both the live and
			// the camera skier, with the third-person camera and, if found, the lane's start-hut
			// camera as the start transform.
			if (!isGhost)
			{
				if (!modeGameRace.IsReplay)
				{
					skier.SetLineColor(Color.clear);
				}
				this.setCamSkier(skier);
				this.currentSkierIndex = count;
				this.setLiveSkier(skier);
				this.cameraRig.SetTarget(this.getCamSkier());
				this.cameraRig.TrySelectCamera(RaceCameraRig.CameraType.CAM_THIRD_PERSON);
				this.cameraRig.AllowPausing = false;
				GameObject gameObject = GameRaceWorld.FindSceneObject("StartHutCam", laneIdx);
				if (gameObject != null)
				{
					this.cameraRig.SetStartTransform(gameObject.transform);
				}
				this.cameraDetached = false;
				// Every new skier was set to OnCrashChanged(false) above; the camera skier gets
				// true, the same as in SwitchToSkier.
				this.getCamSkier().GetData().OnCrashChanged(true);
			}
			return count;
		}
		
		/// <summary>
		/// Clears all skiers and the camera rig through Reset, then closes the clock.
		/// </summary>
		public void RestartRace()
		{
			this.Reset();
			this.Clock().Close();
		}
		
		/// <summary>
		/// Lane 0 first tries the bare name and its lower-case form; every lane then tries the name
		/// with the index appended. ("StartHutCam", 0) tries StartHutCam, starthutcam,
		/// StartHutCam0, starthutcam0, while lane 2 tries only StartHutCam2 and starthutcam2.
		/// </summary>
		public static GameObject FindSceneObject(string name, int i)
		{
			if (i == 0)
			{
				GameObject gameObject = GameObject.Find(name);
				if (gameObject == null)
				{
					gameObject = GameObject.Find(name.ToLower());
				}
				if (gameObject != null)
				{
					return gameObject;
				}
			}
			name += i;
			GameObject gameObject2 = GameObject.Find(name);
			if (gameObject2 != null)
			{
				return gameObject2;
			}
			return GameObject.Find(name.ToLower());
		}
		
		/// <summary>
		/// Returns zero until InitPhysicTrack has created the curve loader.
		/// </summary>
		public int LaneCount()
		{
			if (this.physicTrackCurve == null)
			{
				return 0;
			}
			return this.physicTrackCurve.TrackCurves.Count;
		}
		
		public RaceCameraRig CameraRig()
		{
			return this.cameraRig;
		}
		
		/// <summary>
		/// Rewinds every skier to a snapshot. It returns false, moving no one, if a skier checked
		/// would be crashing at that snapshot. An inactive skier reached first ends the check with
		/// true, and nothing is rewound.
		/// </summary>
		public bool gotoSnapShot(int targetSnapShot)
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				if (skier.IsInactive())
				{
					return true;
				}
				if (skier.GetSnapShotStatus(targetSnapShot) == SkierBase.SkierStatus.CRASHING)
				{
					return false;
				}
			}
			foreach (SkierPhysics skier2 in this.Skiers())
			{
				skier2.gotoSnapShot(targetSnapShot);
				skier2.Tick(0.0, 1.0, false);
			}
			// In a live race, the live skier's data is removed and the clock's step count is set
			// to that skier's current frame, so stepping resumes from there.
			if (!this.raceMode.IsReplay)
			{
				this.getLiveSkier().removeData();
				this.Clock().stepCount = this.getLiveSkier().currentFrame;
				this.raceMode.LiveControls.ResetSent();
			}
			State.EnsureRoot<Hud>().CreateEditorProxy();
			this.RaceTime = this.Clock().ElapsedTime;
			// A clock time of zero is treated as the start: race time becomes -1, as after Reset,
			// and the follow camera is recentered.
			if (this.RaceTime == 0.0)
			{
				this.RaceTime -= 1.0;
				this.cameraRig.RecenterFollowCam();
			}
			this.UpdateCamera(0f, (float)this.RaceTime);
			return true;
		}
		
		/// <summary>
		/// Points every GhostAlphaBlender under each non-camera skier at the camera skier's rig. It
		/// does nothing when there is no camera skier or only one skier.
		/// </summary>
		public void ApplyGhostAlpha()
		{
			if (this.getCamSkier() != null && this.Skiers().Count > 1)
			{
				foreach (SkierPhysics skier in this.Skiers())
				{
					if (skier != this.getCamSkier())
					{
						GhostAlphaBlender[] componentsInChildren = skier.SkierBaseModel.GetComponentsInChildren<GhostAlphaBlender>();
						if (componentsInChildren != null)
						{
							foreach (GhostAlphaBlender ghostAlphaBlender in componentsInChildren)
							{
								ghostAlphaBlender.Target = this.getCamSkier().SkierRig.transform;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Loads track physics, lane curves, lane flags and finish data in that order, and the
		/// flags are built from the curves. A curve or flag failure reports an error, asks the race
		/// mode to check its loading state and returns with the later fields unset. Track physics
		/// that fail to initialise are set to null, and InitWorld then creates new ones.
		/// </summary>
		public void InitPhysicTrack()
		{
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "GameRaceWorld.InitPhysicTrack: Initialized PhysicManager.", null);
			this.SetTrackPhysics(new TrackPhysics(this.Clock(), this.trackName, false));
			bool flag = this.TrackPhysics().A(Application.isEditor);
			if (!flag)
			{
				this.SetTrackPhysics(null);
			}
			else
			{
				this.TrackPhysics().A();
			}
			this.physicTrackCurve = new TrackCurveLoader(this.trackName);
			flag = this.physicTrackCurve.Load();
			if (!flag)
			{
				Globals.ReportError("Init track curve failed.", null);
				this.raceMode.CheckLoadingState();
				return;
			}
			this.physicFlags = new PhysicFlagSet(this.Clock(), this.trackName, this.physicTrackCurve.TrackCurves, false);
			flag = this.physicFlags.LoadAndInitialize();
			if (!flag)
			{
				Globals.ReportError("Init flags failed.", null);
				this.raceMode.CheckLoadingState();
				return;
			}
			this.FinishCurves = new CheckpointList();
			this.FinishCurves.CollectCheckpoints();
			this.EndPositions = new FinishCurveRegistry();
			this.EndPositions.LoadAll();
			// Only warns for lanes that have neither end curves nor a finish checkpoint; loading
			// goes on.
			for (int i = 0; i < this.physicTrackCurve.TrackCurves.Count; i++)
			{
				if (this.EndPositions.GetCurves(i) == null && this.FinishCurves.GetCheckpoint(i) == null)
				{
					Globals.WarnMessage("neither EndPosition nor FinishCurves specified for lane " + i, null);
				}
			}
		}
		
		/// <summary>
		/// Needs a track object with a Camera child. Sets the camera, the spline start, the
		/// checkpoint distances and the crash map, and marks the track ready on success.
		/// </summary>
		public void InitWorld(GameObject oTrack)
		{
			this.trackObject = oTrack;
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "GameRaceWorld.InitWorld: Initialized PhysicTrack.", null);
			if (this.TrackPhysics() == null)
			{
				Globals.WarnCategoryMessage(LogCat.PHYSICS, "trackphysics is null, creating new trackphysics", null);
				this.SetTrackPhysics(new TrackPhysics(this.Clock(), this.trackName, false));
				this.TrackPhysics().A(true);
			}
			this.CameraObject = oTrack.transform.Find("Camera").gameObject;
			this.CameraObject.GetComponentInChildren<Camera>().enabled = true;
			this.SplineStartPos = 0.0;
			XmlAppTrack track = State.EnsureRoot<GameArgumentsBase>().Edition.GetTrack(this.trackName);
			if (track != null)
			{
				this.SplineStartPos = MathUtil.Floor(track.SplineStartPos * 100.0) / 100.0;
				Globals.TraceCategoryMessage(LogCat.PHYSICS, "SplineStartPos = " + this.SplineStartPos, null);
				for (int i = 0; i <= track.Checkpoints.Length - 1; i++)
				{
					this.checkpointDistances.Add((double)track.Checkpoints[i]);
				}
			}
			// Without a crash map the world stays not ready, unless the aiF runtime flag is
			// enabled.
			if (!this.InitCrashMap())
			{
				Globals.ReportError("Init crash map failed.", null);
				if (!Globals.IsRuntimeFlagEnabled(FeatureFlags.aiF))
				{
					this.raceMode.CheckLoadingState();
					return;
				}
			}
			this.IsTrackReady = true;
		}
		
		public void RefreshGhostAlpha()
		{
			this.ApplyGhostAlpha();
		}
		
		public void StopAllSkiers()
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				if (skier != null)
				{
					skier.GetVerticalSpeed();
				}
			}
		}
		
		/// <summary>
		/// Cleans up and drops all skiers, resets the clock and its step count, sets race time to
		/// -1 and destroys the camera rig, so CreateSkier must run again before a new race.
		/// </summary>
		public void Reset()
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				skier.Cleanup();
				skier.currentFrame = 0;
			}
			this.Skiers().Clear();
			this.setCamSkier(null);
			this.setLiveSkier(null);
			this.RaceTime = -1.0;
			this.Clock().stepCount = 0;
			this.Clock().Reset();
			if (this.TrackPhysics() != null)
			{
				this.TrackPhysics().A();
			}
			if (this.cameraRig != null)
			{
				this.cameraRig.SetTarget(null);
				this.cameraRig.DestroyTrigger();
				this.cameraRig = null;
			}
			this.SetRunning(false);
		}
		
		public void ResetAllSkiers()
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				skier.Reset();
			}
		}
		
		public void SetCameraEnabled(bool collapse)
		{
			this.cameraRig.SetPaused(!collapse);
			if (collapse)
			{
				this.cameraRig.UpdateSkierState(0f, 0f, 0f);
			}
		}

		public void SetLiveSkierLane(int credit)
		{
			if (this.getLiveSkier() != null)
			{
				this.getLiveSkier().SetCredit(credit);
			}
		}
		
		/// <summary>
		/// Moves the camera to the skier after the current camera skier and wraps to 0 after the
		/// last. If the camera skier is not in the list, FindIndex gives -1 and index 0 is chosen.
		/// The list must not be empty.
		/// </summary>
		public void SelectNextSkier()
		{
			int index = this.Skiers().FindIndex(this.IsCamSkier);
			index++;
			if (index >= this.Skiers().Count)
			{
				index = 0;
			}
			this.currentSkierIndex = index;
			this.SwitchToSkier(this.Skiers()[index]);
		}
		
		/// <summary>
		/// Ghosts get the ghost quality setting and live skiers the normal skier quality.
		/// </summary>
		public void ConfigureSkierQuality(SkierBase skier, bool isGhost)
		{
			skier.IsActive = isGhost;
			if (isGhost)
			{
				skier.Quality = (State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig).SkierGhostQuality;
				return;
			}
			skier.Quality = (State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig).SkierQuality;
		}
		
		/// <summary>
		/// Starts only skiers whose status is below RACING, so skiers already racing are left
		/// alone.
		/// </summary>
		public void StartAllSkiers()
		{
			this.SetRunning(true);
			foreach (SkierPhysics skier in this.Skiers())
			{
				if (skier.GetStatus() < SkierBase.SkierStatus.RACING)
				{
					skier.Start();
				}
			}
		}
		
		/// <summary>
		/// One fixed clock step. All skiers read input and advance their frame before any skier
		/// updates, and the clock's step count rises by one between the two passes.
		/// </summary>
		protected void StepFrame()
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				skier.ReadInputs();
				skier.currentFrame++;
			}
			this.Clock().stepCount++;
			foreach (SkierPhysics skier2 in this.Skiers())
			{
				skier2.UpdateSkier();
			}
			if (this.cameraDetached)
			{
				return;
			}
			this.cameraRig.UpdateCameras((float)this.Clock().StepDuration);
		}
		
		public void DetachCamera()
		{
			this.cameraDetached = true;
			this.cameraRig.SetTarget(null);
		}
		
		/// <summary>
		/// Stores the clock step count as the live run's replay end only once, while no positive
		/// value is stored yet; replays skip it.
		/// </summary>
		public void RecordReplayMaxFrame()
		{
			if (this.raceMode.IsReplay)
			{
				return;
			}
			if (this.getLiveSkier().RaceSource.FirstRaceData().maxFrameForReplay <= 0)
			{
				this.getLiveSkier().RaceSource.FirstRaceData().maxFrameForReplay = this.Clock().stepCount;
			}
		}
		
		/// <summary>
		/// A locked request is ignored in MINIMODE_EXTREME.
		/// </summary>
		public void SetCameraLocked(bool locked)
		{
			if (locked && this.gameMode == GameMode.MINIMODE_EXTREME)
			{
				return;
			}
			this.cameraRig.SwitchToNextCamera(locked);
		}
		
		public bool SetCameraType(RaceCameraRig.CameraType cameraType)
		{
			return this.cameraRig.TrySelectCamera(cameraType);
		}
		
		/// <summary>
		/// Race time grows by the capped frame delta. Then as many fixed steps run as whole step
		/// durations fit in the gap to the clock's elapsed time: with a step of 0.02 and a gap of
		/// 0.05, two steps run. The leftover gap in step units, clamped to 0..1, is the
		/// interpolation passed to each Tick and to the camera.
		/// </summary>
		public void Update()
		{
			if (!this.IsRunning())
			{
				foreach (SkierPhysics skier in this.Skiers())
				{
					skier.Tick(this.FrameDelta, 1.0, false);
				}
				return;
			}
			this.FrameDelta = (double)Time.deltaTime;
			// While the simulation awaits init, the delta comes from its Init call instead of
			// Unity's frame time.
			if (this.physxSimulation.initPending)
			{
				this.FrameDelta = (double)this.physxSimulation.Init();
			}
			if (this.FrameDelta > this.maxFrameDelta)
			{
				this.FrameDelta = this.maxFrameDelta;
			}
			this.RaceTime += this.FrameDelta;
			double num = (double)(this.RaceTime - this.Clock().ElapsedTime);
			int num2 = (int)(num / this.Clock().StepDuration);
			for (int i = 0; i < num2; i++)
			{
				this.StepFrame();
			}
			if (num2 > 0)
			{
				this.UpdatePhysxState();
			}
			float num3 = (float)((this.RaceTime - this.Clock().ElapsedTime) / this.Clock().StepDuration);
			num3 = Mathf.Clamp01(num3);
			foreach (SkierPhysics skier2 in this.Skiers())
			{
				// For a skier with a recorded replay end: up to that frame, visibility is switched
				// by comparing squared distance to the camera skier with MaxLodDistance squared.
				// Past that frame, the ghost is turned off and Time.timeScale 0 makes later
				// Time.deltaTime zero.
				int maxFrameForReplay = skier2.RaceSource.FirstRaceData().maxFrameForReplay;
				if (maxFrameForReplay > 0)
				{
					if (skier2 != this.getCamSkier() && this.getCamSkier() != null && maxFrameForReplay > 0 && maxFrameForReplay >= this.Clock().stepCount)
					{
						Vector3 vector = skier2.RagdollConfig.CurrentPosition().ToVector3() - this.getCamSkier().RagdollConfig.CurrentPosition().ToVector3();
						if (!skier2.isInVisible && vector.sqrMagnitude > skier2.MaxLodDistance * skier2.MaxLodDistance)
						{
							skier2.GetLateralForce();
						}
						else if (skier2.isInVisible && vector.sqrMagnitude < skier2.MaxLodDistance * skier2.MaxLodDistance)
						{
							skier2.ShowSkier();
						}
					}
					if (maxFrameForReplay < this.Clock().stepCount)
					{
						skier2.setGhostOff();
						Time.timeScale = 0f;
					}
				}
				if (skier2.isOnlyLine)
				{
					skier2.setGhostOff();
				}
				skier2.Tick(this.FrameDelta, (double)num3, false);
			}
			this.UpdateCamera((float)num3, (float)this.RaceTime);
		}
		
		public void ActivateSkiers()
		{
			foreach (SkierPhysics skier in this.Skiers())
			{
				if (skier != null)
				{
					skier.GetPreviousPosition();
				}
			}
		}
		
		public void ResetPhysicsTimer()
		{
			this.physxSimulation.UpdateUnityPhysics();
		}
		
		/// <summary>
		/// Runs only after frames that stepped at least once. A pending skier prepares a stopped
		/// simulation, but an invisible one just has its pending flag cleared. While the simulation
		/// runs, pending skiers get their ragdoll disabled, and the simulation stops once no skier
		/// is airborne.
		/// </summary>
		private void UpdatePhysxState()
		{
			int num = 0;
			foreach (SkierPhysics skier in this.Skiers())
			{
				if (!this.physxSimulation.isRunning && skier.PhysicsPending)
				{
					bool flag = true;
					if (skier.isInVisible)
					{
						flag = false;
						skier.PhysicsPending = false;
					}
					if (flag)
					{
						this.physxSimulation.Prepare();
					}
				}
				if (this.physxSimulation.isRunning && skier.PhysicsPending)
				{
					skier.EnableRagdoll(false);
				}
				if (skier.IsAirborne())
				{
					num++;
				}
			}
			if (this.physxSimulation.isRunning && num <= 0)
			{
				this.physxSimulation.Stop();
			}
		}

		/// <summary>
		/// Maps a creation index to a line colour: 0 red, 1 blue, 2 green, 3 magenta, anything else
		/// grey, all with alpha 0.25.
		/// </summary>
		private Color GetLaneColor(int lane)
		{
			Color result;
			switch (lane)
			{
			case 0:
				result = Color.red;
				break;
			case 1:
				result = Color.blue;
				break;
			case 2:
				result = Color.green;
				break;
			case 3:
				result = Color.magenta;
				break;
			default:
				result = Color.grey;
				break;
			}
			result.a = 0.25f;
			return result;
		}
		
		/// <summary>
		/// Uses a FeatureMap on posMap0. A lone component is used whatever its name; otherwise the
		/// last one named CrashMap wins. Returns false when the object or the map is missing.
		/// </summary>
		private bool InitCrashMap()
		{
			GameObject gameObject = GameObject.Find("posMap0");
			if (gameObject == null)
			{
				Globals.ReportError("posMap0 not found.", null);
				return false;
			}
			FeatureMap[] components = gameObject.GetComponents<FeatureMap>();
			if (components.Length == 1)
			{
				this.CrashMap = components[0];
			}
			else
			{
				foreach (FeatureMap featureMap in components)
				{
					if (featureMap.Name == "CrashMap")
					{
						this.CrashMap = featureMap;
					}
				}
			}
			if (this.CrashMap == null)
			{
				Globals.ReportError("could not find FeatureMap on posMap0 object", null);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Swaps roles. The old camera skier gets ghost quality, takes the new skier as ghost
		/// target and gets OnCrashChanged(false). The new skier gets live quality, no ghost target
		/// and OnCrashChanged(true), and it becomes the camera target here and in the racing state.
		/// </summary>
		private void SwitchToSkier(SkierPhysics skier)
		{
			if (skier == null)
			{
				return;
			}
			SkierPhysics camSkier = this.getCamSkier();
			this.ConfigureSkierQuality(camSkier, true);
			camSkier.GetForwardSpeed();
			camSkier.SetGhostTarget(skier);
			camSkier.GetData().OnCrashChanged(false);
			this.ConfigureSkierQuality(skier, false);
			skier.GetForwardSpeed();
			skier.SetGhostTarget(null);
			skier.GetData().OnCrashChanged(true);
			this.cameraRig.SetTarget(skier);
			this.setCamSkier(skier);
			State.EnsureRoot<StateGameRaceRacing>().CamSkier = skier;
		}
		
		/// <summary>
		/// Skipped while detached; each call also copies the user's camera jitter setting.
		/// </summary>
		private void UpdateCamera(float interpolation, float raceTime)
		{
			if (this.cameraDetached)
			{
				return;
			}
			this.cameraRig.UpdateSkierState(interpolation, (float)this.FrameDelta, raceTime);
			this.cameraRig.JitterEnabled = this.userConfig.CamJitter;
		}

		/// <summary>
		/// Predicate that SelectNextSkier passes to FindIndex.
		/// </summary>
		private bool IsCamSkier(SkierPhysics skier)
		{
			return this.getCamSkier() == skier;
		}
	}
}
