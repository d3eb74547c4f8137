/*
 * A race-finished screen variant: after the base view is set up, it shows an extra button that
 * opens a fixed URL scheme string through Application.OpenURL.
 */
using UnityEngine;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceFinished : StateGameRaceFinished
{
    public Button ButtonSellenia;

    protected override void SetupView()
    {
        base.SetupView();

		ButtonSellenia.OnClick = new System.Action<Button>(this.OnSelleniaPressed);
		ButtonSellenia.Visible = true;
	}

    /// <summary>
    /// Opens the registered URL scheme.
    /// </summary>
	private void OnSelleniaPressed(Button button)
	{
		Application.OpenURL("togc18:");
	}
}
