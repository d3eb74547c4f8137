/*
 * Drives the race HUD on mobile screens. initHud binds named scene objects to HUD slots, loads the
 * time textures and scales everything against a 960×640 reference layout, and setControl then
 * picks either a replay overlay or a steering widget set. The base Hud's state hooks
 * (setToStarting, setToCheckpoint, setToFinished and the rest) toggle elements and swap the player
 * panel texture, comparing the player's times with a ghost's checkpoint times when more than one
 * skier races. getAction turns taps and replay speed input into an Action; it relies on the hit
 * rectangles from initElementSize and on the input handler setControl creates for replays.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.Game.Common.User;
using AvatarCustomization;
using RaceControls;

public class MobileHud : Hud {
    public Texture2D TextureHudExtreme;
    public Texture2D TextureHudRacing;
    public Texture2D TextureHudTime;
    public Texture2D TextureHudTimeGreen;
    public Texture2D TextureHudTimeRed;
    public Texture2D TextureHudTimeSingle;

    /// <summary>
    /// Result of getAction; None when nothing relevant was tapped or pressed.
    /// </summary>
    public enum Action {
        None,
        Pause,
        Camera,
        Faster,
        Slower,
        Skier
    }

    /// <summary>
    /// Wraps one scene object found by name, with its first child GUIText and GUITexture. baseInset
    /// keeps the texture's authored pixel inset, so Resize always scales from the original size and
    /// never from an already scaled one.
    /// </summary>
    public class HudElement : Hud.HudFlag {
        public GUITexture GuiTexture;
        public Rect baseInset;
        public string elementName;
        public GameObject element;
        public GUIText Text;

        /// <summary>
        /// If no object has this name, element, Text and GuiTexture stay null; Resize then does
        /// nothing, but IsEnabled and SetEnabled need element to exist.
        /// </summary>
        public HudElement(string name) {
            this.elementName = name;
            this.element = GameObject.Find(name);
            if (this.element != null) {
                this.Text = this.element.GetComponentInChildren<GUIText>();
                this.GuiTexture = this.element.GetComponentInChildren<GUITexture>();
                if (GuiTexture != null) {
                    baseInset = GuiTexture.pixelInset;
                }
            }
        }

        public override bool IsEnabled() {
            return this.element.activeSelf;
        }

        public override void SetEnabled(bool enabled) {
            this.element.SetActive(enabled);
        }

        /// <summary>
        /// Scales baseInset and places the texture relative to its screen anchor: by default it
        /// lies left of and below the anchor; an anchor at exactly x 0.5 centres it horizontally,
        /// hanging below when y is non-zero and sitting above when y is 0; an anchor at exactly x 0
        /// extends it right and below. Example: a 100×50 inset at scale 2×1.5 becomes 200×75, and
        /// at anchor (0.5, 1) the inset is (-100, -75, 200, 75).
        /// </summary>
        public void Resize(float scaleX, float scaleY) {
            if (this.GuiTexture == null) {
                return;
            }
            float width = this.baseInset.width * scaleX;
            float height = this.baseInset.height * scaleY;
            this.GuiTexture.pixelInset = new Rect(-width, -height, width, height);
            if (this.GuiTexture.transform.position.x == 0.5f) {
                float top = (this.GuiTexture.transform.position.y != 0f) ? (-height) : 0f;
                this.GuiTexture.pixelInset = new Rect(-width * 0.5f, top, width, height);
            } else if (this.GuiTexture.transform.position.x == 0f) {
                this.GuiTexture.pixelInset = new Rect(0f, -height, width, height);
            }
        }
    }

    private HudElement buttonCamera;

    private HudElement ghost;

    private HudElement message;

    private HudElement onlineTime;

    private HudElement player;

    private HudElement imageReplay;

    private HudElement replayFactor;

    private HudElement speed;

    private HudElement speedAd;

    private HudElement buttonSkier;

    /// <summary>
    /// Tap areas in screen pixels, rebuilt by initElementSize whenever the screen size changes.
    /// </summary>
    private Rect rectPause;

    private Rect rectCamera;

    private Rect rectSkier;

    /// <summary>
    /// Created only by setControl for replays; getAction polls it only in replay mode.
    /// </summary>
    private SpeedInputHandler replayControls;

    /// <summary>
    /// Screen size divided by the 960×640 reference; zero before initElementSize runs and again
    /// after destroyHud.
    /// </summary>
    private float scaleX;

    private float scaleY;

    /// <summary>
    /// -1 marks that the speed text's authored line spacing has not been captured yet.
    /// </summary>
    private float baseLineSpacing = -1f;

    /// <summary>
    /// Maps control scheme names to switch cases in setControl; built once on first use and shared
    /// by all instances.
    /// </summary>
    private static Dictionary<string, int> controlSchemeIndices;

    public MobileHud() {
    }

    public HudElement MobileHudButtonCam {
        get {
            return this.buttonCamera;
        }
    }

    /// <summary>
    /// Non-null only while liveControls is a ReplayOverlay, which setControl creates for replays or
    /// when no steering is given.
    /// </summary>
    public ReplayOverlay ReplayView {
        get {
            return this.liveControls as ReplayOverlay;
        }
    }

    /// <summary>
    /// Zeroing the scale makes the next initElementSize call recompute sizes even when the screen
    /// has not changed. The StateIga call pairs with the ChangeToState call in initHud.
    /// </summary>
    public override void destroyHud() {
        this.scaleX = 0f;
        this.scaleY = 0f;
        this.speed = null;
        this.speedAd = null;
        this.player = null;
        this.ghost = null;
        this.onlineTime = null;
        this.imageReplay = null;
        this.buttonCamera = null;
        this.buttonSkier = null;
        this.replayFactor = null;
        this.message = null;
        StateIga.EnsureRoot<StateIga>().TryChangeState(this);
        base.destroyHud();
    }

    public MobileHud.Action getAction() {
        // Nothing is returned while paused. A tap is tested against the camera and skier buttons,
        // each only when enabled, then the pause area, and the first match wins; a tap outside all
        // of them falls through to the replay check.
        if (!raceMode.IsPaused) {
            if (Input.GetMouseButtonDown(0)) {
                if (this.buttonCamera.IsEnabled() && this.rectCamera.Contains(RootNode.MousePosition)) {
                    return Action.Camera;
                }
                if (this.buttonSkier.IsEnabled() && this.rectSkier.Contains(RootNode.MousePosition)) {
                    return Action.Skier;
                }
                if (this.rectPause.Contains(RootNode.MousePosition)) {
                    return Action.Pause;
                }
            }
            // In replays the speed handler is updated on every call, and faster is checked before
            // slower.
            if (raceMode.IsReplay) {
                this.replayControls.Update();
                if (this.replayControls.fasterPressed) {
                    return Action.Faster;
                }
                if (this.replayControls.slowerPressed) {
                    return Action.Slower;
                }
            }
        }
        return Action.None;
    }

    /// <summary>
    /// Example: on a 1920×1280 screen the scale is 2×2, the pause area is 288×192 pixels at (1632,
    /// 1088), and each button is 115.2×192. The early return keeps repeated calls cheap until the
    /// screen size changes.
    /// </summary>
    public void initElementSize() {
        float newScaleX = (float)Screen.width / 960f;
        float newScaleY = (float)Screen.height / 640f;
        if (this.scaleX == newScaleX && this.scaleY == newScaleY) {
            return;
        }
        this.scaleX = newScaleX;
        this.scaleY = newScaleY;
        this.rectPause = new Rect((float)Screen.width * 0.85f, (float)Screen.height * 0.85f, (float)Screen.width * 0.15f, (float)Screen.height * 0.15f);
        this.rectCamera = new Rect(0f, (float)Screen.height * 0.85f, (float)Screen.width * 0.06f, (float)Screen.height * 0.15f);
        this.rectSkier = new Rect((float)Screen.width * 0.062f, (float)Screen.height * 0.85f, (float)Screen.width * 0.06f, (float)Screen.height * 0.15f);
        this.player.Resize(this.scaleX, this.scaleY);
        this.speed.Resize(this.scaleX, this.scaleY);
        this.onlineTime.Resize(this.scaleX, this.scaleY);
        this.buttonCamera.Resize(this.scaleX, this.scaleY);
        this.buttonSkier.Resize(this.scaleX, this.scaleY);
        this.imageReplay.Resize(this.scaleX, this.scaleY);
        this.speedAd.Resize(this.scaleX, this.scaleY);
        this.message.Resize(this.scaleX, this.scaleY);
        if (this.liveControls != null) {
            this.liveControls.ApplyScale(this.scaleX, this.scaleY);
        }
    }

    /// <summary>
    /// Runs after initElementSize, which sets scaleX. Font sizes are 18 times scaleX, truncated, so
    /// scaleX 1.5 gives 27; the replay factor text never grows past 18. The speed line spacing
    /// works out to base × (1 − scaleX + scaleY), half the captured value at 2×1.5, and the base is
    /// captured only once so repeated calls don't compound.
    /// </summary>
    public void initFontSize() {
        if (this.baseLineSpacing < 0f) {
            this.baseLineSpacing = this.speed.Text.lineSpacing;
        }
        int baseFontSize = 18;
        int textFontSize = (int)((float)baseFontSize * this.scaleX);
        int speedFontSize = (int)((float)baseFontSize * this.scaleX);
        this.player.Text.fontSize = textFontSize;
        this.ghost.Text.fontSize = textFontSize;
        this.onlineTime.Text.fontSize = textFontSize;
        this.message.Text.fontSize = textFontSize;
        this.speed.Text.fontSize = speedFontSize;
        int replayFontSize = (int)((float)baseFontSize * ((this.scaleX >= 1f) ? 1f : this.scaleX));
        this.replayFactor.Text.fontSize = replayFontSize;
        float horizontalAdjust = this.baseLineSpacing * (this.scaleX - 1f) * -1f;
        float verticalAdjust = this.baseLineSpacing * (this.scaleY - 1f);
        this.speed.Text.lineSpacing = this.baseLineSpacing + horizontalAdjust + verticalAdjust;
    }

    /// <summary>
    /// Order matters: elements must be found before sizing and font setup. The base class slots
    /// (HudPlayer, HudGhost and so on) point at these same HudElement objects, so the state hooks
    /// and the show methods change the same scene objects.
    /// </summary>
    public override void initHud() {
        base.initHud();
        this.speed = new HudElement("HudSpeed");
        this.player = new HudElement("HudPlayer");
        this.ghost = new HudElement("HudGhost");
        this.onlineTime = new HudElement("HudOnlineTime");
        this.imageReplay = new HudElement("HudReplay");
        this.buttonCamera = new HudElement("ButtonCamera");
        this.buttonSkier = new HudElement("ButtonSkier");
        this.replayFactor = new HudElement("SpeedText");
        this.speedAd = new HudElement("HudSpeedAd");
        this.message = new HudElement("HudMessage");
        this.HudPlayer = this.player;
        this.HudGhost = this.ghost;
        this.HudSpeed = this.speed;
        this.HudOnlineTime = this.onlineTime;
        this.HudAdSpeed = this.speedAd;
        this.HudMessage = this.message;
        ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
        // Each texture is null if the loaded asset is not a Texture2D, since the as-cast yields
        // null.
        this.TextureHudTime = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudTime.png", true) as Texture2D);
        this.TextureHudTimeSingle = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudTimeSingle.png", true) as Texture2D);
        this.TextureHudTimeRed = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudTimeRed.png", true) as Texture2D);
        this.TextureHudTimeGreen = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudTimeGreen.png", true) as Texture2D);
        this.TextureHudRacing = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudRacing.png", true) as Texture2D);
        this.TextureHudExtreme = (AssetBundleManager.LoadBundledAsset(modeGameRace, "Gui/Textures/Hud/HudExtreme.png", true) as Texture2D);
        this.initElementSize();
        this.initFontSize();
        StateIga.EnsureRoot<StateIga>().ChangeToState(this);
        StateIga.EnsureRoot<StateIga>().BindAdsToRoot((Magic.Gui.Unity.Controls.Control)(object)this.RootControl, this.getHudAdsObject(), false);
    }

    public override void setControl(SteeringControl steering) {
        ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
        // Any previous widget set is reset before it is replaced.
        if (this.liveControls != null) {
            this.liveControls.Reset();
        }
        // Replays, or a missing steering object, get a new speed input handler and a replay
        // overlay with no skier camera data yet; setToBeforeStarting may supply it later.
        if (modeGameRace.IsReplay || steering == null) {
            this.replayControls = new SpeedInputHandler("Replay");
            this.liveControls = new ReplayOverlay(this.replayControls);
            (this.liveControls as ReplayOverlay).setCamSkierControl(null);
        } else {
            // Live races map the scheme name: both Tilt schemes use StartButtons, both Pad schemes
            // use PadSteeringControls and Digital uses ButtonSteeringControls. A null or unknown
            // name leaves liveControls as the previous, already reset set.
            string controlName = (modeGameRace.LiveControls as ControlSchemeOptions).ResetSent().ControlName;
            if (controlName != null) {
                if (MobileHud.controlSchemeIndices == null) {
                    Dictionary<string, int> schemeIndices = new Dictionary<string, int>(5);
                    schemeIndices.Add("TiltAuto", 0);
                    schemeIndices.Add("TiltMan", 1);
                    schemeIndices.Add("PadAuto", 2);
                    schemeIndices.Add("PadMan", 3);
                    schemeIndices.Add("Digital", 4);
                    MobileHud.controlSchemeIndices = schemeIndices;
                }
                int schemeIndex;
                if (MobileHud.controlSchemeIndices.TryGetValue(controlName, out schemeIndex)) {
                    switch (schemeIndex) {
                        case 0: {
                            this.liveControls = new StartButtons(steering);
                            break;
                        }
                        case 1: {
                            this.liveControls = new StartButtons(steering);
                            break;
                        }
                        case 2: {
                            this.liveControls = new PadSteeringControls(steering);
                            break;
                        }
                        case 3: {
                            this.liveControls = new PadSteeringControls(steering);
                            break;
                        }
                        case 4: {
                            this.liveControls = new ButtonSteeringControls(steering);
                            break;
                        }
                    }
                }
            }
        }
        // The chosen set takes the current scale; it is shown only in live races.
        if (this.liveControls != null) {
            this.liveControls.ApplyScale(this.scaleX, this.scaleY);
            if (!modeGameRace.IsReplay) {
                this.liveControls.OnShow();
            }
        }
    }

    public override void setExtremeMode() {
        base.setExtremeMode();
        this.HudPlayer.SetEnabled(true);
    }

    /// <summary>
    /// Hides everything but the player panel, records the replay, time attack and extreme flags
    /// that later hooks read, and sets up the ghost comparison.
    /// </summary>
    protected override void setToBeforeStarting() {
        this.HideAllObjects();
        this.HudPlayer.SetEnabled(true);
        this.isReplay = raceMode.IsReplay;
        if (this.isReplay) {
            // The overlay gets the followed skier's camera data only when the profile asks for
            // controls to be shown.
            if (State.EnsureRoot<OfflineProfileManager>().isShowControls) {
                (this.liveControls as ReplayOverlay).setCamSkierControl(this.camSkier.GetData());
            } else {
                (this.liveControls as ReplayOverlay).setCamSkierControl(null);
            }
        }
        if (raceMode.CurrentGameMode == GameMode.MINIMODE_TIMEATTACK) {
            this.isTimeBomb = true;
        } else {
            this.isTimeBomb = false;
        }
        if (raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME) {
            this.isExtreme = true;
        } else {
            this.isExtreme = false;
        }
        // With two or more skiers a ghost is compared: normal races keep six checkpoint lists, 0
        // to 5, and treat list 5 as the finish; time attack keeps a single list, read as index 0.
        if (raceMode.RaceInfo.getSkierCount() > 1) {
            this.hasGhost = true;
            this.HudGhost.SetEnabled(true);
            this.checkPointList = new List<Hud.IdxList>();
            if (!this.isTimeBomb) {
                this.checkPointList.Add(new Hud.IdxList(0, raceMode.RaceInfo.skierDataList));
                this.checkPointList.Add(new Hud.IdxList(1, raceMode.RaceInfo.skierDataList));
                this.checkPointList.Add(new Hud.IdxList(2, raceMode.RaceInfo.skierDataList));
                this.checkPointList.Add(new Hud.IdxList(3, raceMode.RaceInfo.skierDataList));
                this.checkPointList.Add(new Hud.IdxList(4, raceMode.RaceInfo.skierDataList));
                this.checkPointList.Add(new Hud.IdxList(5, raceMode.RaceInfo.skierDataList));
                this.ghostName = Hud.getCheckPointName(5, this.checkPointList);
                this.prepareGhostText(Hud.getCheckPointTime(5, this.checkPointList));
            } else {
                this.checkPointList.Add(new Hud.IdxList(raceMode.RaceInfo.skierDataList));
                this.ghostName = Hud.getCheckPointName(0, this.checkPointList);
                this.prepareGhostText(Hud.getCheckPointTime(0, this.checkPointList));
            }
        } else {
            this.hasGhost = false;
            this.HudGhost.SetEnabled(false);
        }
        // The personal best is looked up under mode, track and weather joined into one key, the
        // same form SkiSettings uses for its profile key, and its element 5 is shown.
        SkiSettings settings = this.camSkier.RaceSource.GetSettings();
        this.showPlayerTimeText(State.EnsureRoot<UserConfigManager>().Config.get_PB(string.Concat(new object[]
        {
            settings.gameMode,
            settings.track,
            settings.weather
        }))[5]);
        // A configured duration outside 0.5 to 15 is clamped, so 20 becomes 15.
        this.CheckPointDuration = Mathf.Clamp((float)((XmlGameUserConfig)(object)State.EnsureRoot<UserConfigManager>().Config).CheckPointDuration, 0.5f, 15f);
        this.imageReplay.SetEnabled(this.isReplay);
        // The skier switch button appears only when there is a ghost to switch to and this is a
        // replay.
        if (this.hasGhost) {
            this.buttonSkier.SetEnabled(this.isReplay);
        }
        this.SetPlayerTexture(this.hasGhost ? this.TextureHudTime : this.TextureHudTimeSingle);
    }

    protected override void setToCheckpoint() {
        this.HudPlayer.SetEnabled(true);
        this.HudGhost.SetEnabled(this.hasGhost);
        this.HudSpeed.SetEnabled(true);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(true);
        }
        // The difference is player minus ghost, and a ghost time of 0 shows a zero difference.
        // Green appears only when strictly ahead: 61000 against a ghost's 60500 gives a difference
        // of 500 and the red texture.
        int time = this.eventCheckPoint.time;
        if (this.hasGhost) {
            this.ghostName = Hud.getCheckPointName(this.eventCheckPoint.number, this.checkPointList);
            int ghostTime = Hud.getCheckPointTime(this.eventCheckPoint.number, this.checkPointList);
            this.showDifference(ModeGameRace.FormatSignedTime((ghostTime != 0) ? (time - ghostTime) : 0));
            if (time < ghostTime) {
                this.SetPlayerTexture(this.TextureHudTimeGreen);
            } else {
                this.SetPlayerTexture(this.TextureHudTimeRed);
            }
        }
        this.showPlayerTimeText(time);
    }

    /// <summary>
    /// Hides the live-only elements and compares the final time with the ghost.
    /// </summary>
    protected override void setToFinished() {
        this.HudPlayer.SetEnabled(true);
        this.HudGhost.SetEnabled(this.hasGhost);
        this.HudSpeed.SetEnabled(false);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(false);
        }
        this.HudOnlineTime.SetEnabled(false);
        this.buttonCamera.SetEnabled(false);
        this.buttonSkier.SetEnabled(false);
        int finalTime = this.camSkier.RaceSource.FirstRaceData().finalTime;
        if (this.hasGhost) {
            // In normal races a lower time wins: 59000 against 60000 gives -1000 and green, and a
            // tie is red. In time attack the sign is reversed and the player is red only when the
            // final time is below the ghost's.
            if (!this.isTimeBomb) {
                int checkPointTime = Hud.getCheckPointTime(5, this.checkPointList);
                this.showDifference(ModeGameRace.FormatSignedTime(finalTime - checkPointTime));
                if (finalTime >= checkPointTime) {
                    this.SetPlayerTexture(this.TextureHudTimeRed);
                } else {
                    this.SetPlayerTexture(this.TextureHudTimeGreen);
                }
            } else {
                int checkPointTime2 = Hud.getCheckPointTime(0, this.checkPointList);
                this.showDifference(ModeGameRace.FormatSignedTime(checkPointTime2 - finalTime));
                if (finalTime < checkPointTime2) {
                    this.SetPlayerTexture(this.TextureHudTimeRed);
                } else {
                    this.SetPlayerTexture(this.TextureHudTimeGreen);
                }
            }
        } else {
            this.SetPlayerTexture(this.TextureHudTimeSingle);
        }
        this.showPlayerTimeText(finalTime);
    }

    protected override void setToFocus() {
        this.HudPlayer.SetEnabled(true);
        this.HudGhost.SetEnabled(false);
        this.HudSpeed.SetEnabled(true);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(true);
        }
        this.focusShowTime = 3f;
        this.SetPlayerTexture(this.TextureHudTimeSingle);
    }

    /// <summary>
    /// Remembers the checkpoint being approached and shows the ghost's time for it.
    /// </summary>
    protected override void setToPreCheckpoint() {
        this.HudPlayer.SetEnabled(true);
        this.HudGhost.SetEnabled(this.hasGhost);
        this.HudSpeed.SetEnabled(true);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(true);
        }
        this.checkPointNumber = this.eventCheckPoint.number;
        if (this.hasGhost) {
            this.ghostName = Hud.getCheckPointName(this.checkPointNumber, this.checkPointList);
            this.prepareGhostText(Hud.getCheckPointTime(this.checkPointNumber, this.checkPointList));
            this.SetPlayerTexture(this.TextureHudTime);
        } else {
            this.SetPlayerTexture(this.TextureHudTimeSingle);
        }
    }

    protected override void setToRacing() {
        this.HudPlayer.SetEnabled(true);
        this.HudGhost.SetEnabled(false);
        this.HudSpeed.SetEnabled(true);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(true);
        }
        this.SetPlayerTexture(this.TextureHudRacing);
    }

    /// <summary>
    /// Shows the ghost's finish time before the start; the camera button is hidden only in live
    /// extreme races.
    /// </summary>
    protected override void setToStarting() {
        this.HudPlayer.SetEnabled(true);
        this.HudSpeed.SetEnabled(false);
        if (this.HudAdSpeed != null) {
            this.HudAdSpeed.SetEnabled(false);
        }
        this.HudGhost.SetEnabled(this.hasGhost);
        if (this.hasGhost) {
            if (!this.isTimeBomb) {
                this.ghostName = Hud.getCheckPointName(5, this.checkPointList);
                this.prepareGhostText(Hud.getCheckPointTime(5, this.checkPointList));
            } else {
                this.ghostName = Hud.getCheckPointName(0, this.checkPointList);
                this.prepareGhostText(Hud.getCheckPointTime(0, this.checkPointList));
            }
        }
        this.startingShowTime = 3f;
        this.buttonCamera.SetEnabled(!this.isExtreme || this.isReplay);
        this.SetPlayerTexture(this.hasGhost ? this.TextureHudTime : this.TextureHudTimeSingle);
    }

    public void showDifference(string difference) {
        GUIText text = this.ghost.Text;
        // Unity's bool test on the GUIText skips the update when it is null or destroyed.
        if (text) {
            text.text = difference;
        }
    }

    /// <summary>
    /// Short times get ten spaces after the colon and long ones five; an empty request clears the
    /// ghost text.
    /// </summary>
    public void showGhostTime(string time, bool isTimeLong, bool isEmpty) {
        if (isEmpty) {
            this.ghost.Text.text = string.Empty;
        } else {
            this.ghost.Text.text = string.Concat(new string[]
            {
                this.ghostName,
                ":",
                (!isTimeLong) ? "          " : "     ",
                time
            });
        }
    }

    /// <summary>
    /// Appends the jump distance as a new line under whatever the speed text holds, so each call
    /// adds another line until showSpeed replaces the text.
    /// </summary>
    public void showJump(string distance) {
        GUIText text = this.speed.Text;
        text.text = text.text + "\n" + distance;
    }

    /// <summary>
    /// Live extreme races hide the player time until finished. While racing the time shows alone;
    /// otherwise it is prefixed with the player name and padded like showGhostTime.
    /// </summary>
    public void showPlayerTime(string time, bool isTimeLong) {
        if (this.isExtreme && !this.isReplay && this.CurrentState != Hud.HudState.FINISHED) {
            this.player.Text.text = string.Empty;
            return;
        }
        if (this.CurrentState == Hud.HudState.RACING) {
            this.player.Text.text = time;
            return;
        }
        this.player.Text.text = string.Concat(new string[]
        {
            this.playerName,
            ":",
            (!isTimeLong) ? "          " : "     ",
            time
        });
    }

    public void showReplayFactor(string factor) {
        this.replayFactor.Text.text = factor;
    }

    public void showSpeed(string speed) {
        this.speed.Text.text = speed;
    }

    public void showTimeBombMessage(string timeBombMessage) {
        this.messageShowTime = 3f;
        this.message.Text.text = timeBombMessage;
        this.message.SetEnabled(true);
    }

    /// <summary>
    /// Live extreme races, until finished, show the extreme texture whatever texture is passed, in
    /// step with showPlayerTime hiding the time.
    /// </summary>
    private void SetPlayerTexture(Texture2D texture) {
        if (!isReplay && isExtreme && CurrentState != Hud.HudState.FINISHED) {
            player.GuiTexture.texture = TextureHudExtreme;
        } else {
            player.GuiTexture.texture = texture;
        }
    }
}
