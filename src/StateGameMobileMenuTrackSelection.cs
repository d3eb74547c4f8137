using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// Menu trackselection (mobile)
/// </summary>
public class StateGameMobileMenuTrackSelection : StateGameMenuTrackSelection
{
	public Button ButtonCuche;

	public override void OnActivate()
	{
		base.OnActivate();

		// Assigning rather than adding keeps one click handler however often this state activates.
		this.ButtonCuche.OnClick = this.onButtonTask;
		this.ButtonCuche.Visible = true;
	}

	/// <summary>
	/// Opens the fixed app link.
	/// </summary>
	private void onButtonTask(Button ign)
	{
		Application.OpenURL("togc18:");
	}
}
