/*
 * Loading screen for a race. BuildLayout fills the track picture, translated track name, country
 * flag and a "mode, weather" description from the user config, then builds a hint list and shows
 * the first hint. UpdateOrdered swaps in another hint every HINT_DURATION seconds. Each shown hint
 * is removed from the list, so hints do not repeat within one screen. Rotation stops once the list
 * is empty or the state deactivates. The last hint shown is stored in the config and skipped next
 * time, and race-specific hints that have not been seen yet are shown first.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Core;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuLoading : StateLoading
{
	#region Constants

    /// <summary>
    /// Seconds between hint changes, counted with Time.deltaTime in UpdateOrdered.
    /// </summary>
    public const float HINT_DURATION = 10f;

    #endregion

    #region Fields

    public Canvas CanvasHint;

    public Image ImageFlag;

    public Image ImageLoadingscreen;

    public Label LabelDescription;

    public Label LabelTrack;

    public Text TextHint;

    protected XmlGameUserConfig userConfig;

    private List<LoadingHint> hints;

    private System.Random random = new System.Random();

    protected bool isParallel;

    private float timeSinceLastHint;

    private bool updateHints;

    #endregion

    #region Methods

    /// <summary>
    /// The "g" format gives short date plus short time, in the culture chosen from the edition and
    /// the configured language.
    /// </summary>
    private 
string TimeToString(DateTime dtas)
    {
        var culture = State.EnsureRoot<UserConfigManager>().Config.Language;
        var apculture = State.EnsureRoot<GameArgumentsBase>().Edition.Culture;
        var ci = LanguageCodes.GetCulture(apculture, culture);

	    return dtas.ToString("g", ci);
    }

    public override 
void OnDeactivate()
	{
		base.OnDeactivate();
        AssetBundleManager.OnLateUpdate();
        // Stops UpdateOrdered from rotating hints after the screen goes away.
        updateHints = false;
	}

    protected override 
void BuildLayout()
	{
		base.BuildLayout();
		updateHints = true;
		timeSinceLastHint = 0f;

		userConfig = (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
        isParallel = (State.EnsureRoot<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(userConfig.TrackName);


        string nameOfMode = string.Empty;
        // Without a loading image control, the track name, mode and flag are all skipped, and the
        // description holds only the weather text.
        if (ImageLoadingscreen != null)
        {
            Texture2D image2d = TryGetTrackLoadingImage(userConfig.TrackName);
            if (image2d != null)
                ImageLoadingscreen.SetTexture(image2d);
            LabelTrack.SetText(StringTable.Translate(userConfig.TrackName));

            // The mode is prefixed with ", ", so the description ends up as "<mode>, <weather>".
            nameOfMode = GetModeString() + ", ";

            // get the flag texture
            var edition = State.EnsureRoot<GameArgumentsBase>().Edition;
	        var track = edition.GetTrack(userConfig.TrackName);
            if(track != null)
            {
                var country = edition.GetTrack(userConfig.TrackName).Country;
                // The flag file is named after the track's Country; for example, "AT" loads
                // "Gui/Textures/Avatar/Flag/AT.png".
                image2d = AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Avatar/Flag/" + country + ".png", true) as Texture2D;
            }
            if (image2d != null)
                ImageFlag.SetTexture(image2d);
        }

        SetupHints();

        nameOfMode += GetWeatherString(userConfig.Weather);
        LabelDescription.SetText(nameOfMode);
    }

    public override 
void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (updateHints)
        {
            timeSinceLastHint += Time.deltaTime;
            // On reaching 10 seconds the counter resets to zero, and any overshoot within that
            // frame is dropped.
            if (timeSinceLastHint >= HINT_DURATION)
            {
                timeSinceLastHint = 0f;
                UpdateHint();
            }
        }
    }

    /// <summary>
    /// No separator is inserted; for example, a Unity name "Hill" gives
    /// "Gui/Textures/LoadingHill.jpg".
    /// </summary>
    protected virtual 
Texture2D TryGetTrackLoadingImage(string trackName) => AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Loading" + TryGetTrackUnityName(trackName) + ".jpg", true) as Texture2D;

    protected 
string TryGetTrackUnityName(string trackName)
	{
		var edition = State.EnsureRoot<GameArgumentsBase>().Edition;
        // The name match is exact and case-sensitive; a non-empty UnityTrack replaces the name,
        // otherwise the name itself is returned.
        XmlAppTrack track = edition.GetTracks().Find(t => t.Name.Equals(trackName));
		var smallTrackName = trackName;
		if(track != null && !string.IsNullOrEmpty(track.UnityTrack)) 
			smallTrackName = track.UnityTrack;

		return smallTrackName;
	}

    /// <summary>
    /// Hook for subclasses to rewrite hint text; by default it returns the text unchanged.
    /// </summary>
    protected virtual 
string TransformLanguageString(string text) => text;

    private 
string GetModeString()
	{
        // Parallel tracks use their own key instead of the configured game mode.
        if (isParallel)
            return StringTable.Translate("StateMenuModeSelection.ModeParallel");
        return StringTable.Translate("StateMenuModeSelection." + userConfig.GameMode);
	}

    private 
void SetupHints()
	{
        if (TextHint == null)
            return;

		hints = new List<LoadingHint>();

		string lastHintKey = userConfig.LastLoadingHint;
		int hintIndex = -1;
        // The regex matches keys formed from the hint control's qualified id, a dot and digits,
        // which makes up the general hint pool.
        var loadingKeyValueList = StringTable.Load("^" + TextHint.GetQualifiedId() + ".\\d+");
        foreach (KeyValuePair<string, string> hint in loadingKeyValueList)
        {
            var key = hint.Key;
            // Skipping the previous hint keeps two loads in a row from opening with the same text.
            if (lastHintKey == key)
                continue;
            hints.Add(new LoadingHint(hint, false));
        }

        // Add specific hints for Mode
        foreach (KeyValuePair<string, string> hint in StringTable.Load("^StateLoading." + userConfig.GameMode + "." + userConfig.RaceType))
        {
            string key = hint.Key;
            if (lastHintKey == key)
                continue;
            hints.Add(new LoadingHint(hint, true));
            // hintIndex ends on the last unseen race hint in enumeration order, and that hint is
            // shown first; -1 means a random pick.
            if (!userConfig.SeenLoadingHints.Contains(key))
                hintIndex = hints.Count - 1;
        }

		UpdateHint(hintIndex);
	}

    private void UpdateHint(int hintIndex = -1)
	{
		if(this.hints == null || this.hints.Count == 0)
			return;

        // Next(0, Count) picks any index from 0 to Count - 1.
        if (hintIndex < 0)
            hintIndex = this.random.Next(0, this.hints.Count);

        LoadingHint hint = this.hints[hintIndex];
        // Only race hints are recorded as seen, so general hints never become "unseen first"
        // candidates.
        if (hint.isRaceHint && !userConfig.SeenLoadingHints.Contains(hint.Key))
            userConfig.SeenLoadingHints.Add(hint.Key);

        TextHint.SetText(TransformLanguageString(hint.Text));
        userConfig.LastLoadingHint = hints[hintIndex].Key;
		// Removing the shown hint means that, once every hint has been displayed, the early return
		// above keeps the last text on screen.
		this.hints.RemoveAt(hintIndex);
	}

    private
string GetWeatherString(int weatherInt)
    {
	    // The call site passes userConfig.Weather, which is also the value switched on here; 2
	    // maps to ICE, 4 to SNOW and anything else to SUN, and the enum name serves as the
	    // translation key.
	    switch(userConfig.Weather)
	    {
		    case    2:	return StringTable.Translate(Weather.ICE.ToString());
		    case    4:	return StringTable.Translate(Weather.SNOW.ToString());
		    default:	return StringTable.Translate(Weather.SUN.ToString());
	    }
    }

    #endregion

    /// <summary>
    /// Pairs a string-table key and its text with whether it came from the mode- and race-specific
    /// set.
    /// </summary>
    private struct LoadingHint
    {
        public string Key;
        public bool isRaceHint;
        public string Text;
        public LoadingHint(KeyValuePair<string, string> hint, bool state)
        {
            this.Key = hint.Key;
            this.Text = hint.Value;
            isRaceHint = state;
        }
    }
}
