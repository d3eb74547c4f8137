/*
 * Extends the main menu: once base initialisation succeeds, it stores the edition and wires a
 * button that hands a fixed URI to the operating system. The remaining overrides only call the
 * base.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameMobileMenuMain : StateGameMenuMain
{
	public Button ButtonSellenia;

	protected XmlGameEdition edition;
	public override void OnEvent(object message, ref bool isConsumed)
	{
		base.OnEvent (message, ref isConsumed);
	}

	protected override bool Initialize2()
	{
		if (!base.Initialize2())
		{
			return false;
		}
		// Throws if the edition is not an XmlGameEdition.
		this.edition = (XmlGameEdition)State.EnsureRoot<GameArgumentsBase>().Edition;
		ButtonSellenia.OnClick = OnClickSellenia;
		ButtonSellenia.Visible = true;
		return true;
	}

	protected override void OnMenuBarUpdate()
	{
		base.OnMenuBarUpdate();
	}

	private void OnClickSellenia( Button button )
	{
		Application.OpenURL("togc18:");
	}


}
