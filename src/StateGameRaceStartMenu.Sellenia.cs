using Magic.Gui.Unity.Reader;

public partial class StateGameRaceStartMenu
{
	/// <summary>
	/// Sets up the screen once the race scene is there ("InitScene"): a fresh training run with the live skier at the
	/// start (as a restart makes it), the layout and its buttons. The mobile screen also shows its partner-app button.
	/// </summary>
	protected virtual bool SetupSelleniaButton()
	{
		ModeGameRace mode = State.EnsureRoot<ModeGameRace>();
		mode.SetUpTrainingSession();
		mode.SetReplayMode(false);
		mode.AddSkier(false);
		SetRootControl((Core.GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceStartMenu", null));
		Initialize();
		ButtonStart.OnClick = startRace;
		Button3TC.OnClick = startRace;
		ButtonBack.OnClick = OnBackPressed;
		ButtonSettings.OnClick = OnSettingsPressed;
		ButtonSki.OnClick = OnSkiPressed;
		ButtonGhost.OnClick = OnGhostPressed;
		return true;
	}
}
