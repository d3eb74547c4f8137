/*
 * Screen for the saved training ghost of the current track, weather and game mode. On activation
 * it reads the ghost display toggles and offset from the user config, and it enables replay and
 * delete only if the reloaded offline profile holds non-empty ghost data for that key. Replay
 * parses the stored string into GhostData and replaces the race mode's children with the
 * replay-start state, or shows an error state. Delete removes the entry and saves the profile.
 */
using Appearances;
using ColorPicking;
using Core;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceGhostTraining : StateGameRaceGhostTraining {

	public Button ButtonDelete;
	public Button ButtonReplayOwnGhost;

	public Canvas CanvasShowGhost;
	public Canvas CanvasShowGhostLine;

	public TextInput TextInputGhostOffset;

	ToggleButton ElementShowGhost;
	ToggleButton ElementShowGhostLine;

	protected XmlGameUserConfig userConfig;
	protected XmlGameOfflineProfile offlineProfile;
	protected ModeGameRace modeRace;

	protected bool isShowGhost;
	protected bool isShowLine;

	public override void OnActivate() {

		base.OnActivate();

		modeRace = State.EnsureRoot<ModeGameRace>();
		SetRootControl((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGuiSource(this, "StateGameRaceGhostTraining", null));

		userConfig = (XmlGameUserConfig) State.EnsureRoot<UserConfigManager>().Config;
		// The toggles flip only the local flags; the config changes only when saveData copies them
		// back.
		ElementShowGhost = new ToggleButton(CanvasShowGhost, this.setShowGhost);
		ElementShowGhostLine = new ToggleButton(CanvasShowGhostLine, this.setShowLine);
		ButtonReplayOwnGhost.OnClick = this.playGhost;
		ButtonDelete.OnClick = this.deleteGhost;

		isShowGhost = userConfig.ShowGhost;
		isShowLine = userConfig.ShowGhostLine;

		ElementShowGhost.SetOn(isShowGhost);
		ElementShowGhostLine.SetOn(isShowLine);


		int ghostOffset = userConfig.GhostOffset;
		TextInputGhostOffset.SetText(ghostOffset.ToString ());

		var trackName = modeRace.CurrentTrackName;
		var weather = modeRace.CurrentWeather;
		var gameMode = modeRace.CurrentGameMode;
		var hasGhost = false;

		// The profile is reloaded before the lookup so the button state reflects what is stored.
		State.EnsureRoot<OfflineProfileManager>().load ();
		offlineProfile = (XmlGameOfflineProfile) State.EnsureRoot<OfflineProfileManager>().CurrentProfile;
		var ghostPair = offlineProfile.GetTrainingGhost(trackName, weather, gameMode);
		if(ghostPair != null){
			hasGhost = !string.IsNullOrEmpty (ghostPair.Data);
		}

		ButtonReplayOwnGhost.SetEnabled(hasGhost);
		ButtonDelete.SetEnabled(hasGhost);

	}

	/// <summary>
	/// Copies the flags and offset into the config and saves it; offset text that is not an integer
	/// is stored as 0.
	/// </summary>
	private void saveData()
	{

		var config = userConfig;
		if (config != null) {
			config.ShowGhost = isShowGhost;
			config.ShowGhostLine = isShowLine;

			int ghostOffset;
			if (!int.TryParse (TextInputGhostOffset.GetText (), out ghostOffset)) {
				ghostOffset = 0;
			}
			config.GhostOffset = ghostOffset;
			State.EnsureRoot<UserConfigManager>().save();
		}
	}

	void startReplay (string ghostData){

		var replayState = State.EnsureRoot<StateGameRaceStartReplay>();
		// TryLoad fills ReplayData directly. IsSingleGhostReplay set to 1 is later passed to
		// AddSkier as true; on failure only an error state is added and the mode's children are
		// left unchanged.
		if (GhostData.TryLoad(ghostData, out replayState.ReplayData)) {
			replayState.IsSingleGhostReplay = 1;
			modeRace.RemoveAllChildren ();
			modeRace.AddChild (replayState);

		} else {
			// invalid ghost data
			var errorState = this.AddSingletonNode<StateError>();
			errorState.Text.SetText (StringTable.Translate("StateGameRaceGhost.InvalidGhost"));
			return;

		}


	}

	void deleteGhost(Button button){

		var trackName = modeRace.CurrentTrackName;
		var weather = modeRace.CurrentWeather;
		var gameMode = modeRace.CurrentGameMode;

		offlineProfile.RemoveTrainingGhost (trackName, weather, gameMode);

		State.EnsureRoot<OfflineProfileManager>().save ();

		// Both buttons are disabled because no ghost remains for this key.
		ButtonReplayOwnGhost.SetEnabled(false);
		ButtonDelete.SetEnabled(false);

	}

	void playGhost(Button button)
	{
		// The profile is reloaded here too, so a ghost stored since activation is found; if there
		// is no entry for the key, nothing happens.
		State.EnsureRoot<OfflineProfileManager>().load ();
		offlineProfile = (XmlGameOfflineProfile) State.EnsureRoot<OfflineProfileManager>().CurrentProfile;

		var trackName = modeRace.CurrentTrackName;
		var weather = modeRace.CurrentWeather;
		var gameMode = modeRace.CurrentGameMode;

		// load ghost
		var ghostData = string.Empty;
		var ghostPair = offlineProfile.GetTrainingGhost(trackName, weather, gameMode);
		if(ghostPair != null){
			ghostData = ghostPair.Data;
			startReplay (ghostData);
		}
	}


	/// <summary>
	/// Each call toggles the flag, so it stays in step with the toggle button only if the button
	/// starts in the matching state, which OnActivate sets.
	/// </summary>
	private void setShowGhost() { isShowGhost = !(isShowGhost); }
	private void setShowLine() { isShowLine = !(isShowLine); }

}


public class StateGameRaceGhostTraining : State {
	public StateGameRaceGhostTraining() { }
}
