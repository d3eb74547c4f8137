using Appearances;
using Bitwise;
using Magic.Game.Common.User;
using RaceControls;
using Records;
using Skiing;
using UnityEngine;

/// <summary>
/// The objects the track, HUD and skier scenes hold (their art is not here), as far as the race code looks them up;
/// a race world on a shipped track with one live skier, or a race begun from the menu as the game begins it.
/// </summary>
public static class RaceScene
{
    /// <summary>
    /// The game started as the player starts it, then a race begun as he begins it: he names himself on the profile
    /// screen, presses Play, the mode's button and the track's weather (sun unless named) and play button. Returns the
    /// race mode once its scenes are loaded and its start menu is up.
    /// </summary>
    public static ModeGameRace StartFromMenu(string track, GameMode mode, string weather = "Sun")
    {
        Application.platform = RuntimePlatform.Android;
        StateGameMenuMain menu = GameStart.StartAsNamedPlayer("Racer_7");
        ((Profiles.ProfileStatsHolder)Singletons.SingletonBase.Instance()).Instance().Reload();
        // The cast makes GameType's value GameMode's minus one, and its name is the mode in the
        // button ids.
        StateGameMenuTrackSelection tracks = GameStart.OpenTrackSelection(menu, ((StateGameMenuModeSelection.GameType)(mode - 1)).ToString());
        // Ids are "RadioButton", then the weather, then the track name.
        GameTest.Click(Find(tracks, "RadioButton" + weather + track));
        GameTest.Click(Find(tracks, "ButtonPlay" + track));
        // the stand-in loads no art: the scenes' objects come when the game has loaded the track (and with it unloaded
        // what was there) until the start menu is set up on them
        for (int frame = 0; frame < 300 && State.EnsureRoot<StateGameRaceStartMenu>().RootControl == null; frame++)
        {
            // Rebuilt whenever the track root is missing, as loading the track removes what was
            // there.
            if (GameObject.Find("Track") == null)
            {
                TrackScene();
                HudScene();
            }
            FrameLoop.RunFrame();
        }
        // Returned even if the start menu is still not up after 300 frames.
        return State.EnsureRoot<ModeGameRace>();
    }

    public static GameRaceWorld Start(string track, GameMode mode, Texture2D crashMap = null)
    {
        // The scene is built first, because InitWorld is given its track root.
        GameObject trackRoot = Build(track, mode, crashMap);
        GameRaceWorld world = new GameRaceWorld(track, mode);
        world.InitPhysicTrack();
        world.InitWorld(trackRoot);
        return world;
    }

    /// <summary>The game's settings and user config for a race on the track, and the scene objects; returns the track root.</summary>
    public static GameObject Build(string track, GameMode mode, Texture2D crashMap = null)
    {
        App.Serialization.MagicSerializer.InitializeContractTypes();
        ControlNode.EnsureRoot();
        GameArgumentsBase arguments = State.EnsureRoot<GameArgumentsBase>();
        ControlNode.GetRoot().AddChild(arguments);
        AppConfig.LoadAppConfig(true);
        // OnLateUpdate runs before GameSettings is read for the default edition, as in
        // StartTheGame.
        arguments.OnLateUpdate();
        arguments.SetEdition(((XmlGameSettings)arguments.GameSettings).GetDefaultEdition());
        XmlGameUserConfig config = new XmlGameUserConfig();
        config.TrackName = track;
        config.GameMode = mode;
        // Sun in both the user config and the race mode, so the two agree.
        config.Weather = (int)Weather.SUN;
        State.EnsureRoot<UserConfigManager>().Config = config;

        ModeGameRace race = State.EnsureRoot<ModeGameRace>();
        race.CurrentTrackName = track;
        race.CurrentWeather = Weather.SUN;
        race.CurrentGameMode = mode;
        race.RaceInfo = new RaceInfo();
        return TrackScene(crashMap);
    }

    /// <summary>The track scene's objects (the root, its camera and crash map) and the skier prefabs; returns the track root.</summary>
    public static GameObject TrackScene(Texture2D crashMap = null)
    {
        GameObject trackRoot = new GameObject("Track");
        GameObject camera = new GameObject("Camera");
        camera.transform.parent = trackRoot.transform;
        // The MainCamera tag is what Camera.main looks for.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        camera.AddComponent<SmoothFollowGame>();
        camera.AddComponent<SmoothLookAtGame>();
        camera.AddComponent<FirstPersonCam>();
        camera.AddComponent<HelicopterCam>();
        // At x 0 and z 250 the end lies inside the crash map's quad, which spans x −40 to 40 and z
        // −40 to 400.
        Child(trackRoot, "EndPosition").position = new Vector3(0, -100, 250);
        CrashMap(crashMap);
        SkierPrefabs();
        return trackRoot;
    }

    /// <summary>A training run of the live skier, as the race mode sets one up.</summary>
    public static GhostData Run(string track, GameMode mode)
    {
        // A training run with a single round added to it.
        GhostData ghost = new GhostData(RaceData.DataType.DATATYPE_TRAINING, 0, new RaceHeader(), null, new SkiSettings(mode, track, Weather.SUN, SkiSettings.Preset.ALLROUND), mode);
        ghost.raceData.Add(new SingleRoundData());
        return ghost;
    }

    /// <summary>Puts the run's skier on the track and sets it off; returns the live skier.</summary>
    public static Skiing.SkierPhysics Ski(GameRaceWorld world, GhostData run)
    {
        world.CreateSkier(run, false);
        world.StartAllSkiers();
        return world.getLiveSkier();
    }

    /// <summary>Runs frames until the skier's run is done or the frames are used up; returns the frames run.</summary>
    public static int RaceUntilDone(GameRaceWorld world, int frames)
    {
        int frame = 0;
        // Done is checked before each frame, and the frame runs before world.Update. If the skier
        // never finishes, the result equals frames.
        for (; frame < frames && !world.getLiveSkier().GetData().GetDone(); frame++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
        return frame;
    }

    /// <summary>The HUD scene: the HUD's texts and images, the ads' place and the race controls' touch overlay.</summary>
    public static void HudScene()
    {
        GameObject scene = new GameObject("HudScene");
        GameObject hud = Child(scene, "Hud").gameObject;
        foreach (string name in new[] { "HudSpeed", "HudPlayer", "HudGhost", "HudOnlineTime", "HudReplay", "ButtonCamera", "ButtonSkier", "HudSpeedAd", "HudMessage" })
        {
            // Each HUD entry gets a GUITexture from Image and a GUIText.
            Image(hud, name).AddComponent<GUIText>();
        }
        Child(scene, "HudAds");
        GameObject input = Child(scene, "Input").gameObject;
        GameObject pad = Child(input, "InputPad").gameObject;
        // The pad's background is 256 across; every other image is 64.
        Image(pad, "InputPadBackground", 256);
        Image(pad, "InputPadThumb");
        Image(Child(input, "InputBrake").gameObject, "Brake");
        Image(Child(input, "InputThrottle").gameObject, "Throttle");
        Image(Child(input, "InputLeft").gameObject, "Left");
        Image(Child(input, "InputRight").gameObject, "Right");
        GameObject replay = Child(input, "Replay").gameObject;
        Image(Child(replay, "ButtonSlower").gameObject, "Slower");
        Image(Child(replay, "ButtonFaster").gameObject, "Faster");
        GameObject speed = Child(replay, "ReplaySpeed").gameObject;
        Image(speed, "Speed");
        Child(speed, "SpeedText").gameObject.AddComponent<GUIText>();
    }

    private static Magic.Gui.Unity.Controls.Control Find(State screen, string id)
    {
        return ((Magic.Gui.Unity.Controls.Control)screen.RootControl).GetControlById<Magic.Gui.Unity.Controls.Control>(id);
    }

    private static GameObject Image(GameObject holder, string name, int size = 64)
    {
        GameObject image = Child(holder, name).gameObject;
        GUITexture texture = image.AddComponent<GUITexture>();
        texture.texture = new Texture2D(size, size);
        // The inset is centred on the object, so size 64 gives (−32, −32, 64, 64).
        texture.pixelInset = new Rect(-size * 0.5f, -size * 0.5f, size, size);
        return image;
    }

    private static void CrashMap(Texture2D bitmap)
    {
        GameObject map = new GameObject("posMap0");
        // Kept inactive while its parts are added, so the map's component wakes only once its
        // bitmap is set.
        map.SetActive(false);
        Mesh quad = new Mesh();
        quad.vertices = new[] { new Vector3(-40, 0, -40), new Vector3(40, 0, -40), new Vector3(-40, 0, 400), new Vector3(40, 0, 400) };
        map.AddComponent<MeshFilter>().sharedMesh = quad;
        if (bitmap == null)
        {
            // Without a bitmap, a single white pixel is used.
            bitmap = new Texture2D(1, 1);
            bitmap.SetPixel(0, 0, Color.white);
        }
        map.AddComponent<FeatureMap>().Bitmap = bitmap;
        map.SetActive(true);
    }

    private static void SkierPrefabs()
    {
        GameObject model = new GameObject("SkierModel");
        SkierSetup setup = model.AddComponent<SkierSetup>();
        setup.CamTargetRoot = Child(model, "CamTargetRoot");
        setup.LeftFoot = Child(model, "LeftFoot");
        setup.RightFoot = Child(model, "RightFoot");
        setup.LeftFoot.gameObject.AddComponent<SkierTracks>();
        setup.SkierRig = Child(model, "SkierRig");
        setup.MeshesRoot = Child(model, "Meshes");
        setup.MeshesRoot.gameObject.AddComponent<Lod>();
        // The meshes root is the only model.
        setup.Models = new[] { setup.MeshesRoot };
        setup.SkierAnimationRoot = Child(model, "Animation");
        setup.SkierAnimationRoot.gameObject.AddComponent<Animation>();
        setup.ShadowBlobMaterialSwitcher = Child(model, "ShadowBlob").gameObject;
        setup.RenderersToDisableForFirstPersonMode = new Renderer[] { Child(model, "Head").gameObject.AddComponent<MeshRenderer>() };
        // Empty arrays rather than null.
        setup.SkierSnowParticles = new ParticleEmitter[0];
        setup.SkierLargeSnowParticles = new ParticleEmitter[0];

        GameObject skierBase = new GameObject("SkierModel_Base");
        SkierBaseSetup baseSetup = skierBase.AddComponent<SkierBaseSetup>();
        baseSetup.CamTarget = Child(skierBase, "CamTarget");
        baseSetup.SkierMountPoint = Child(skierBase, "Mount");
        baseSetup.SoundBaseNode = Child(skierBase, "Sounds");
        baseSetup.SoundSki = Sound(skierBase, "Ski");
        baseSetup.SoundLanding = Sound(skierBase, "Landing");
        baseSetup.SoundCrashing = Sound(skierBase, "Crashing");
        baseSetup.SoundFlagHit = Sound(skierBase, "FlagHit");
    }

    private static Transform Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.transform;
    }

    private static Transform Sound(GameObject parent, string name)
    {
        Transform sound = Child(parent, name);
        sound.gameObject.AddComponent<AudioSource>();
        // Every sound of the skier base is in the PLAYER group.
        sound.gameObject.AddComponent<ScriptSoundGroup>().SoundGroup = SoundGroupManager.SoundGroup.PLAYER;
        return sound;
    }
}
