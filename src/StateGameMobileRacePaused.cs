/*
 * Mobile pause screen that adds a button to the shared pause menu; the button asks the platform to
 * open a fixed custom URL scheme and is made visible on each activation.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameMobileRacePaused : StateGameRacePaused {
	public Button ButtonCuche;

	public StateGameMobileRacePaused() { }

	public override void OnActivate() {
		base.OnActivate();
		ButtonCuche.OnClick = new System.Action<Button>(this.OpenCompanionApp);
		ButtonCuche.Visible = true;
	}

	void OpenCompanionApp (Button button) {
		Application.OpenURL("togc18:");
	}
}
