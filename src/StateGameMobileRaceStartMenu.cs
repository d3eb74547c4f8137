/*
 * Mobile start menu that, once the base setup succeeds, shows ButtonSellenia and makes it open a
 * fixed URL through Application.OpenURL.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameMobileRaceStartMenu : StateGameRaceStartMenu
{
	protected override bool SetupSelleniaButton()
	{
		if (!base.SetupSelleniaButton())
		{
			return false;
		}
		ButtonSellenia.Visible = true;
		ButtonSellenia.OnClick = OnSelleniaButtonPressed;
		return true;
	}

	private void OnSelleniaButtonPressed(Button button)
	{
		Application.OpenURL("togc18:");
	}

	public Button ButtonSellenia;
}
