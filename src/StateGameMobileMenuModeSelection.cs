using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// Menu modeselection (mobile)
/// </summary>
public class StateGameMobileMenuModeSelection : StateGameMenuModeSelection
{
	public Button ButtonCuche;

	public override void OnActivate()
	{
		base.OnActivate();

		// Plain assignment replaces any earlier handler, so repeated activation never stacks click
		// handlers.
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
