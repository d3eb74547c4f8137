using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Provides the screen definition for Profile GameMode.
/// </summary>
public class StateProfile : State {
	public RadioButton RadioButtonAchievements;
	public RadioButton RadioButtonProfile;

	private State currentChild;

	/// <summary>
	/// Sets up the State before it's run
	/// </summary>
	public override void OnActivate() {
		base.OnActivate();
		// Cleared so that ShowState does not remove a child left over from an earlier activation.
		this.currentChild = null;
		base.SetRootControl((Core.GuiLayout)GuiReader.LoadGuiSource(this, "StateProfile", null));
		RadioButtonProfile.OnClick = OnProfileClicked;
		RadioButtonAchievements.Visible = false;
		ShowState(EnsureRoot<StatePlayerProfile>());
	}

	/// <summary>
	/// Sets a state to the profile state as a child of this state.
	/// </summary>
	/// <param name="child">State of profile</param>
	protected void ShowState(State child) {
		// Keeps the radio selection in step when the state is shown from code.
		if (child is StatePlayerProfile) RadioButtonProfile.SetSelected(true);
		// Only one child is shown at a time, and the previous one is removed first.
		if (this.currentChild != null) this.currentChild.RemoveSelf();

		AddChild(child);
		this.currentChild = child;
	}

	private void OnProfileClicked(Button A_1) {
		ShowState(EnsureRoot<StatePlayerProfile>());
	}

	private void OnAchievementsClicked(Button A_1) {
	}
}
