/*
 * A race game mode that, on activation, reads the user config to choose track, weather, game mode,
 * quality and frame rate. It then loads the track bundles and scenes, registers named post-loading
 * actions and builds the race world; InitWorld finishes setup once loading is done. Each ordered
 * update feeds live control input into the first race data of ghostData and steps the world, while
 * pause and replay toggles adjust sound emitters, racing lines and controls. ghostData must be
 * set, by SetUpTrainingSession or SetRaceData, before live updates run, because UpdateOrdered
 * dereferences it. Deactivation saves settings, disposes the world and destroys the track and HUD
 * objects.
 */
using System;
using UnityEngine;
using Core;

using Magic.Game.Common.User;
public class ModeGameRace : ModeRace
{
	[ObfuscatorSkipType]
	public enum GameQuality
	{
		LOW_GPU_CPU,
		LOW_GPU,
		NORMAL,
		HIGH_GPU
	}

	/// <summary>
	/// Set from the user config in setQuality; InitWorld passes it to the weather switcher, and
	/// RemoveLowEndObjects relies on the enum order above.
	/// </summary>
	public ModeGameRace.GameQuality QualityLevel = ModeGameRace.GameQuality.NORMAL;

	public ScriptSoundGroup SoundScriptBeep;

	/// <summary>
	/// True only after InitWorld finds a "Startbeep" object, so SetPaused touches SoundScriptBeep
	/// only when it is assigned.
	/// </summary>
	public bool StartBeepActive;

	public long credit3TC;

	/// <summary>
	/// Set by OnApplicationPause; UpdateOrdered clears it after stopping all skiers once the track
	/// is ready.
	/// </summary>
	private bool textureDirty;

	/// <summary>
	/// While true, UpdateOrdered skips the race and only rechecks the loading state each frame.
	/// </summary>
	protected bool ReturnToMenuPending;

	/// <summary>
	/// Holds the header, appearance, settings and per-round race data for the local skier; live
	/// input is written into its first round.
	/// </summary>
	private Appearances.GhostData ghostData;

	private Records2.LineRecord lineRecord;

	private Skiing.ControlInputBase liveControls;

	private Skiing.GameRaceWorld raceWorld;

	public Skiing.ControlInputBase LiveControls
	{
		get
		{
			return this.liveControls;
		}
		protected set
		{
			this.liveControls = value;
		}
	}

	public Skiing.GameRaceWorld RaceWorld
	{
		get
		{
			return this.raceWorld;
		}
		protected set
		{
			this.raceWorld = value;
		}
	}

	public ModeGameRace()
	{
	}

	public Appearances.RaceInfo RaceInfo = new Appearances.RaceInfo();

	/// <summary>
	/// Builds training ghost data from the current profile, using nickname, edition id and location
	/// for the header and a fresh avatar snapshot for the appearance. Exactly one empty round is
	/// added so that FirstRaceData has a target for UpdateOrdered.
	/// </summary>
	public void SetUpTrainingSession()
	{
		Records.RaceHeader header = new Records.RaceHeader();
		ProfileManager extendedComponent = State.EnsureRoot<ProfileManager>();
		header.Key = extendedComponent.CurrentProfile.Player.Nickname;
		header.Owner = State.EnsureRoot<GameArgumentsBase>().Edition.Id;
		header.Revision = extendedComponent.CurrentProfile.Player.Location;
		AvatarCustomization.AvatarSettings.GetInstance().SnapshotAvatar();
		Appearances.AvatarAppearance appearance = new Appearances.AvatarAppearance(extendedComponent.CurrentProfile.Settings);
		RaceControls.SkiSettings settings = new RaceControls.SkiSettings(base.CurrentGameMode, base.CurrentTrackName, base.CurrentWeather);
		this.ghostData = new Appearances.GhostData(Records.RaceData.DataType.DATATYPE_TRAINING, 0, header, appearance, settings, base.CurrentGameMode);
		this.ghostData.raceData.Add(new Appearances.SingleRoundData());
		this.lineRecord = null;
	}

	/// <summary>
	/// Removes the top bar if it is showing and disposes the world before handing control to the
	/// base exit.
	/// </summary>
	public override void ExitToMenu()
	{
		if (State.EnsureRoot<StateTopBar>().IsActive())
		{
			State.EnsureRoot<StateTopBar>().RemoveSelf();
		}
		this.DisposeRaceWorld();
		base.ExitToMenu();
	}

	/// <summary>
	/// Does nothing past the base call until the track is ready. Replay mode (true) shows racing
	/// lines only if the config's ShowGhostLine is set and drops live controls, which clears the
	/// HUD control. Live mode (false) resets RaceInfo, creates new controls and calls OnRaceReady.
	/// </summary>
	public override void SetReplayMode(bool A_1)
	{
		base.SetReplayMode(A_1);
		if (this.RaceWorld == null || !this.RaceWorld.IsTrackReady)
		{
			return;
		}
		SoundEmitter[] array = UnityEngine.Object.FindObjectsOfType(typeof(SoundEmitter)) as SoundEmitter[];
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				SoundEmitter soundEmitter = array[i];
				soundEmitter.StartEmitting = true;
			}
		}
		if (!A_1)
		{
			this.RaceInfo.initData();
		}
		this.RaceWorld.Reset();
		bool showGhostLine = ((XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config).ShowGhostLine;
		this.SetRacingLinesVisible(A_1 && showGhostLine);
		this.LiveControls = ((!A_1) ? this.CreateLiveControls() : null);
		if (this.LiveControls != null)
		{
			this.OnRaceReady();
		}
		else
		{
			State.EnsureRoot<Hud>().setControl(null);
		}
	}

	protected override void OnChildChanged(ControlNode A_1, ControlNode A_2)
	{
		base.OnChildChanged(A_1, A_2);
	}

	/// <summary>
	/// Tears down in order: race data, HUD, saved profiles and config, the race world, then the
	/// flags and the track and HUD scene objects. "Track" and "HudScene" are destroyed without
	/// checking that they exist; "TrackHq" and the arcade symbols are destroyed only when found.
	/// </summary>
	public override void OnDeactivate()
	{
		this.RaceInfo.initData();
		this.ghostData = null;
		State.EnsureRoot<Hud>().destroyHud();
		State.EnsureRoot<AdManagerIga>().GetProfile().SaveProfiles();
		State.EnsureRoot<UserConfigManager>().save();
		this.DisposeRaceWorld();
		this.SoundScriptBeep = null;
		this.StartBeepActive = false;
		this.ReturnToMenuPending = false;
		this.textureDirty = false;
		UnityEngine.Object.Destroy(GameObject.Find("Track"));
		GameObject gameObject = GameObject.Find("TrackHq");
		if (gameObject)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		UnityEngine.Object.Destroy(GameObject.Find("HudScene"));
		GameObject gameObject2 = GameObject.Find("MiniMode-Arcade-Symbols");
		if (gameObject2)
		{
			UnityEngine.Object.Destroy(gameObject2);
		}
		base.OnDeactivate();
	}

	/// <summary>
	/// setQuality runs before the config check, so the frame rate is applied even when the config
	/// is not an XmlGameUserConfig and activation stops there.
	/// </summary>
	public override void OnActivate()
	{
		base.OnActivate();
		this.setQuality();
		XmlGameUserConfig xmlGameUserConfig = State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig;
		if (xmlGameUserConfig == null)
		{
			Core.Globals.AssertFail("corrupt user config");
			return;
		}
		base.CurrentTrackName = xmlGameUserConfig.TrackName;
		base.CurrentTrackId = State.EnsureRoot<GameArgumentsBase>().GetTrackId(base.CurrentTrackName);
		base.CurrentWeather = (Magic.Game.Common.User.Weather)xmlGameUserConfig.Weather;
		base.CurrentGameMode = xmlGameUserConfig.GameMode;
		// Extreme ice mode overrides the configured weather with ICE.
		if (base.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE)
		{
			base.CurrentWeather = Magic.Game.Common.User.Weather.ICE;
		}
		Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "start loading track = " + base.CurrentTrackName, null);
		string currentTrackName = base.CurrentTrackName;
		this.PrintTree("PhysicCO");
		this.LoadBundles(currentTrackName, false);
		base.LoadScene2("Hud", true);
		Core.Globals.LogCategoryTrace(LogCat.PHYSICS, "Try loading bundle Physic" + currentTrackName);
		this.PrintTree("Physic" + currentTrackName);
		GameObject gameObject = GameObject.Find("SkierScene");
		// An existing skier scene is kept alive across scene loads; otherwise it is loaded.
		if (!gameObject)
		{
			base.LoadScene2("Skier", true);
		}
		else
		{
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
		StateLoading extendedComponent = State.EnsureRoot<StateLoading>();
		// The loading state is attached as a child only if it is not already active, and it is
		// told not to remove its parent.
		if (!extendedComponent.IsActive())
		{
			this.AddChild(extendedComponent);
			extendedComponent.RemoveParent = false;
		}
		// The actions are registered by name in this order; InitWorld relies on the RaceWorld
		// created below.
		base.AddPostLoadingAction2("InitWorld", new Markup.LoadCallback(this.InitWorld));
		base.AddPostLoadingAction2("CookShadersEnable", new Markup.LoadCallback(this.EnableShaderCooking));
		base.AddPostLoadingAction2("CookShadersDisable", new Markup.LoadCallback(this.DisableShaderCooking));
		base.AddPostLoadingAction2("SwitchAdMaterials", new Markup.LoadCallback(this.ApplyAdMaterials));
		this.RaceWorld = new Skiing.GameRaceWorld(currentTrackName, base.CurrentGameMode);
		this.AddSingletonNode<StateGameRaceStartMenu>();
	}

	public override void OnEvent(object A_1, ref bool A_2)
	{
		base.OnEvent(A_1, ref A_2);
	}

	public override void OnChildRemoved(ControlNode A_1)
	{
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
	}

	/// <summary>
	/// Pause and resume are forwarded to every SoundEmitter and to the start beep when it is
	/// active. Only on pause are the skiers' sound groups told to exit; resume does no matching
	/// call here.
	/// </summary>
	public override void SetPaused(bool A_1)
	{
		base.SetPaused(A_1);
		SoundEmitter[] array = UnityEngine.Object.FindObjectsOfType(typeof(SoundEmitter)) as SoundEmitter[];
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				SoundEmitter soundEmitter = array[i];
				soundEmitter.A(A_1);
			}
		}
		if (this.StartBeepActive)
		{
			if (A_1)
			{
				this.SoundScriptBeep.AudioSource.Pause();
			}
			else
			{
				this.SoundScriptBeep.AudioSource.Play();
			}
		}
		if (!A_1)
		{
			return;
		}
		foreach (Skiing.SkierBase current in this.RaceWorld.Skiers())
		{
			if (current.Sounds != null)
			{
				current.Sounds.OnExit();
			}
		}
	}

	/// <summary>
	/// While a menu return is pending nothing else updates. Otherwise live input is recorded at the
	/// world clock's step count only while the world runs and the live skier's status value is
	/// below 7, and the world itself is stepped whenever the mode is unpaused and the track is
	/// ready.
	/// </summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.ReturnToMenuPending)
		{
			this.CheckLoadingState();
			return;
		}
		if (!this.IsPaused && this.RaceWorld != null && this.RaceWorld.IsTrackReady)
		{
			if (this.LiveControls != null && this.RaceWorld.IsRunning() && (int)this.RaceWorld.getLiveSkier().GetStatus() < 7)
			{
				this.LiveControls.Update(ref this.ghostData.FirstRaceData().raceData, this.RaceWorld.Clock().stepCount);
			}
			this.RaceWorld.Update();
		}
		// A dirty texture flag from an application pause is handled once per pause by stopping
		// every skier.
		if (this.textureDirty && this.RaceWorld != null && this.RaceWorld.IsTrackReady)
		{
			Core.Globals.TraceMessage("Dirty texture, renewing", null);
			this.RaceWorld.StopAllSkiers();
			this.textureDirty = false;
		}
	}

	/// <summary>
	/// Creates controls lazily, so a replay that set LiveControls to null gets new controls at the
	/// next late update.
	/// </summary>
	public virtual void OnLateUpdate()
	{
		if (this.LiveControls == null)
		{
			this.LiveControls = this.CreateLiveControls();
		}
	}

	/// <summary>
	/// Overrides must return an AvatarCustomization.ControlSchemeOptions or also override
	/// OnRaceReady, which casts to that type with as and would dereference null.
	/// </summary>
	public virtual Skiing.ControlInputBase CreateLiveControls()
	{
		return new AvatarCustomization.ControlSchemeOptions();
	}

	public virtual void OnRaceReady()
	{
		State.EnsureRoot<Hud>().setControl((this.LiveControls as AvatarCustomization.ControlSchemeOptions).ResetSent());
	}

	/// <summary>
	/// For a replay the record is built with index -1 before the skier exists and patched
	/// afterwards; for a live run it is built after creation. A negative index from CreateSkier
	/// logs an error and records nothing. Any RaceInfo entry with the same index is removed first,
	/// so this method leaves one entry per skier index.
	/// </summary>
	public void AddSkier(bool isReplay)
	{
		Appearances.RaceInfo.SkierData skierData = default(Appearances.RaceInfo.SkierData);
		if (isReplay)
		{
			skierData = new Appearances.RaceInfo.SkierData(this.ghostData.Serialize(), -1, true);
		}
		int num = this.RaceWorld.CreateSkier(this.ghostData, false);
		if (num < 0)
		{
			Core.Globals.traceError("createskier failed", null);
			return;
		}
		if (!isReplay)
		{
			skierData = new Appearances.RaceInfo.SkierData(this.ghostData.Serialize(), num, true);
		}
		else
		{
			skierData.idx = num;
		}
		int num2 = this.RaceInfo.searchSkierIdx(num);
		if (num2 != -1)
		{
			this.RaceInfo.removeData(num2);
		}
		this.RaceInfo.addData(skierData);
	}

	/// <summary>
	/// RestartRace is called before the reference is dropped, and the live controls are cleared
	/// even when no world exists.
	/// </summary>
	protected virtual void DisposeRaceWorld()
	{
		if (this.RaceWorld != null)
		{
			this.RaceWorld.RestartRace();
			this.RaceWorld = null;
		}
		this.LiveControls = null;
	}

	/// <summary>
	/// If loading has already finished, this reports the error and exits through ModePlay.
	/// Otherwise it sets the pending flag so that UpdateOrdered calls it again each frame until
	/// loading is no longer active.
	/// </summary>
	public void CheckLoadingState()
	{
		StateLoading extendedComponent = State.EnsureRoot<StateLoading>();
		if (!extendedComponent.IsActive())
		{
			this.ReturnToMenuPending = false;
			Core.Globals.ReportError("FatalError, returning to MainMenu", null);
			State.EnsureRoot<ModePlay>().ExitToMenu();
		}
		else
		{
			this.ReturnToMenuPending = true;
		}
	}

	/// <summary>
	/// Resets the world's physics timer on every fixed step once the track is ready.
	/// </summary>
	public void FixedUpdate()
	{
		if (this.RaceWorld != null && this.RaceWorld.IsTrackReady)
		{
			this.RaceWorld.ResetPhysicsTimer();
		}
	}

	/// <summary>
	/// Returns null before any ghost data is set.
	/// </summary>
	public RaceControls.SkiSettings GetRaceContext()
	{
		if (this.ghostData != null)
		{
			return this.ghostData.GetSettings();
		}
		return null;
	}

	/// <summary>
	/// With true, a ghost skier is created from the event data of each entry not marked as main;
	/// with false, nothing happens.
	/// </summary>
	public void SetDeactivatesButtons(bool A_1)
	{
		for (int i = 0; i < this.RaceInfo.skierDataList.Count; i++)
		{
			Appearances.RaceInfo.SkierData value = this.RaceInfo.skierDataList[i];
			if (!value.isMain && A_1)
			{
				value.idx = this.RaceWorld.CreateSkier(value.eventData, true);
			}
		}
	}

	public void OnApplicationPause()
	{
		if (!base.IsActive())
		{
			return;
		}
		this.textureDirty = true;
	}

	public void CreateEditorProxy()
	{
		if (!base.IsReplay)
		{
			this.RaceWorld.SetLiveSkierLane(0);
		}
		this.RaceWorld.RefreshGhostAlpha();
	}

	/// <summary>
	/// Settings go straight to the live skier when one exists; otherwise they are stored in
	/// ghostData, which must be non-null, for skiers created later.
	/// </summary>
	public void ApplyRaceContext(RaceControls.SkiSettings A_1)
	{
		if (this.RaceWorld != null && this.RaceWorld.getLiveSkier() != null)
		{
			this.RaceWorld.getLiveSkier().ApplyEffect(A_1);
		}
		else
		{
			this.ghostData.SetSettings(A_1);
		}
	}

	public void SetRaceData(Appearances.GhostData A_1, Records2.LineRecord A_2)
	{
		this.ghostData = A_1;
		this.lineRecord = A_2;
	}

	/// <summary>
	/// Looks up the mesh by the exact name given in CreateRacingLinesMesh, so both names must stay
	/// in sync; each RacingLine component is toggled as well.
	/// </summary>
	public virtual void SetRacingLinesVisible(bool A_1)
	{
		GameObject gameObject = GameObject.Find("RacingLines (DecalMesh)");
		if (gameObject != null && gameObject.GetComponent<Renderer>() != null)
		{
			gameObject.GetComponent<Renderer>().enabled = A_1;
		}
		UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(RacingLine));
		RacingLine[] array2 = array as RacingLine[];
		if (array2 != null && array2.Length != 0)
		{
			for (int i = 0; i < array2.Length; i++)
			{
				RacingLine racingLine = array2[i];
				racingLine.enabled = A_1;
			}
		}
	}

	/// <summary>
	/// Takes milliseconds and always prefixes a sign, with zero counting as "+". Example: -75250
	/// gives abs 75250, 75.25 s, 1 minute and 15.25 s left, so "-1:15.250"; 5400 has no minutes and
	/// gives "+5.400".
	/// </summary>
	public static string FormatSignedTime(int A_0)
	{
		string text = (A_0 >= 0) ? "+" : "-";
		A_0 = (int)Scheduling.MathUtil.Abs((double)A_0);
		float num = (float)A_0 / 1000f;
		int num2 = (int)(num / 60f);
		num -= (float)(num2 * 60);
		if (num2 > 0)
		{
			return string.Concat(new object[]
			{
				text,
				num2,
				":",
				num.ToString("00.000")
			});
		}
		return text + num.ToString("0.000");
	}

	/// <summary>
	/// Milliseconds to minutes:seconds with the seconds padded to two digits. Example: 75250 gives
	/// "1:15.250" and 5400 gives "0:05.400".
	/// </summary>
	public static string FormatTime(int A_0)
	{
		float num = (float)A_0 / 1000f;
		int num2 = (int)(num / 60f);
		num -= (float)(num2 * 60);
		return string.Concat(new object[]
		{
			num2,
			":",
			num.ToString("00.000")
		});
	}

	/// <summary>
	/// Truncates, not rounds, to tenths. Example: 75299 ms is 75.299 s, so 1 minute and 15.299 s,
	/// which truncates to 15.2 and gives "1:15.2".
	/// </summary>
	public static string FormatTimeTenths(int A_0)
	{
		float num = (float)A_0 * 0.001f;
		int num2 = (int)(num / 60f);
		num -= (float)(num2 * 60);
		num = (float)((int)(num * 10f)) * 0.1f;
		return string.Concat(new object[]
		{
			num2,
			":",
			num.ToString("00.0")
		});
	}

	/// <summary>
	/// Copies the profile's location and appearance into the existing ghost data, then stops and
	/// reactivates all skiers so that a ready track uses the new values.
	/// </summary>
	public void RefreshProfileSettings()
	{
		if (this.ghostData == null)
		{
			return;
		}
		int location = State.EnsureRoot<ProfileManager>().CurrentProfile.Player.Location;
		this.ghostData.Header.Revision = location;
		Appearances.AvatarAppearance appearance = new Appearances.AvatarAppearance(State.EnsureRoot<ProfileManager>().CurrentProfile.Settings);
		this.ghostData.ResultDetails = appearance;
		if (this.RaceWorld != null && this.RaceWorld.IsTrackReady)
		{
			this.RaceWorld.StopAllSkiers();
			this.RaceWorld.ActivateSkiers();
		}
	}

	/// <summary>
	/// Vertex and triangle budgets are 500 each for racing lines and skier tracks, and 40 vertices
	/// with 20 triangles for shadow blobs; each mesh is parented under the track root.
	/// </summary>
	private void CreateRacingLinesMesh(GameObject A_1)
	{
		GameObject gameObject = new GameObject("RacingLines (DecalMesh)");
		gameObject.transform.parent = A_1.transform;
		DecalMesh decalMesh = gameObject.AddComponent<DecalMesh>();
		decalMesh.MaxVertexCount = 500;
		decalMesh.MaxTriangles = 500;
	}

	private void CreateShadowBlobsMesh(GameObject A_1)
	{
		GameObject gameObject = new GameObject("ShadowBlobs (DecalMesh)");
		gameObject.transform.parent = A_1.transform;
		DecalMesh decalMesh = gameObject.AddComponent<DecalMesh>();
		decalMesh.MaxVertexCount = 40;
		decalMesh.MaxTriangles = 20;
	}

	private void CreateSkierTracksMesh(GameObject A_1)
	{
		GameObject gameObject = new GameObject("SkierTracks (DecalMesh)");
		gameObject.transform.parent = A_1.transform;
		DecalMesh decalMesh = gameObject.AddComponent<DecalMesh>();
		decalMesh.MaxVertexCount = 500;
		decalMesh.MaxTriangles = 500;
	}

	/// <summary>
	/// Clears material previews on every ShaderDatabase. It returns true even when none exist, as
	/// EnableShaderCooking does.
	/// </summary>
	private bool DisableShaderCooking()
	{
		UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase));
		ShaderDatabase[] array2 = array as ShaderDatabase[];
		if (array2 == null || array2.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < array2.Length; i++)
		{
			ShaderDatabase shaderDatabase = array2[i];
			shaderDatabase.ClearPreviews();
		}
		return true;
	}

	private bool EnableShaderCooking()
	{
		UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase));
		ShaderDatabase[] array2 = array as ShaderDatabase[];
		if (array2 == null || array2.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < array2.Length; i++)
		{
			ShaderDatabase shaderDatabase = array2[i];
			shaderDatabase.ShowMaterialPreviews();
		}
		return true;
	}

	/// <summary>
	/// Switches materials from the "Ads" set to the track-specific set, for example "AdsAlpine" for
	/// a track named Alpine.
	/// </summary>
	public bool ApplyAdMaterials()
	{
		AdMaterialSwitcher.SwitchMaterials(this, "Ads", "Ads" + base.CurrentTrackName);
		return true;
	}

	private void setQuality()
	{
		this.QualityLevel = ((XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config).GameQuality;
		// The target frame rate is clamped to 30–120, so a value of 20 becomes 30 and 144 becomes
		// 120.
		int num = ((XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config).TargetFrameRate;
		if (num < 30)
		{
			num = 30;
		}
		else if (num > 120)
		{
			num = 120;
		}
		Application.targetFrameRate = num;
	}

	/// <summary>
	/// Returns false only when the "Track" root is missing; a missing audio listener is logged but
	/// setup continues.
	/// </summary>
	private bool InitWorld()
	{
		Core.Globals.SetAudioListenerEnabled("Menu", false);
		AudioListener audioListener = Core.Globals.SetAudioListenerEnabled("Track", true);
		if (audioListener == null)
		{
			Core.Globals.ReportError("EnableAudioListener: listener not found in Track.", null);
		}
		GameObject gameObject = GameObject.Find("Track");
		if (gameObject == null)
		{
			Core.Globals.ReportError("track root is missing", null);
			return false;
		}
		this.RemoveLowEndObjects(gameObject);
		GameObject gameObject2 = GameObject.Find("Weather");
		if (gameObject2 != null)
		{
			WeatherSwitcherBase component = gameObject2.GetComponent<WeatherSwitcherBase>();
			if (component != null)
			{
				component.A(base.CurrentWeather, new ModeGameRace.GameQuality?(this.QualityLevel), false);
			}
		}
		State.EnsureRoot<Hud>().initHud();
		GameObject gameObject3 = GameObject.Find("Startbeep");
		if (gameObject3 != null)
		{
			this.SoundScriptBeep = gameObject3.GetComponent<ScriptSoundGroup>();
			this.StartBeepActive = true;
		}
		string text = base.CurrentTrackName;
		// The physics track is initialised before the world is built from the track root.
		this.RaceWorld.InitPhysicTrack();
		State.EnsureRoot<AssetBundleManager>().OnBundleLoadFailed("Physic" + text);
		this.RaceWorld.InitWorld(gameObject);
		// The crash-map override is loaded from the bundle by track name and replaces the bitmap
		// only when both the texture and the world's CrashMap exist.
		string path = "Physic/CrashmapOverride/trackarea_" + text + ".png";
		Texture2D texture2D = null;
		if (texture2D == null)
		{
			texture2D = (AssetBundleManager.LoadBundledAsset(this, path, true) as Texture2D);
		}
		if (texture2D != null && this.RaceWorld.CrashMap != null)
		{
			this.RaceWorld.CrashMap.Bitmap = texture2D;
		}
		// Rowdy mode removes the flags, trying three spellings of the object name and destroying
		// the first one found.
		if (base.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
		{
			GameObject gameObject4 = GameObject.Find("Flags");
			if (gameObject4 == null)
			{
				gameObject4 = GameObject.Find("flags");
				if (gameObject4 == null)
				{
					gameObject4 = GameObject.Find("flag_prefabs");
				}
			}
			if (gameObject4 != null)
			{
				UnityEngine.Object.Destroy(gameObject4);
			}
		}
		GameObject gameObject5 = GameObject.Find("world");
		if (gameObject5 != null && gameObject5.GetComponent<Renderer>() != null)
		{
			gameObject5.GetComponent<Renderer>().receiveShadows = false;
		}
		this.CreateRacingLinesMesh(gameObject);
		this.CreateShadowBlobsMesh(gameObject);
		this.CreateSkierTracksMesh(gameObject);
		// After the decal meshes are created, a GC pass and an unload of unused assets free memory
		// left over from loading.
		AssetBundleManager.OnLateUpdate();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		return true;
	}

	private void RemoveLowEndObjects(GameObject A_1)
	{
		// LOW_GPU_CPU and LOW_GPU are the first two enum values, so both low settings destroy
		// every object tagged DisableOnLowEndGPU.
		if (this.QualityLevel <= ModeGameRace.GameQuality.LOW_GPU)
		{
			GameObject[] array = GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					GameObject obj = array[i];
					UnityEngine.Object.Destroy(obj);
				}
			}
		}
	}
}
