/*
 * On each ordered update, sets IsModal to whether the platform touch screen keyboard is currently
 * visible.
 */
using UnityEngine;

public class StateTouchScreenKeyboard : State {


	public StateTouchScreenKeyboard ()
	{
	}

	public override void OnActivate ()
	{
		base.OnActivate ();
	}

	//---------------------------------------------------------------------------
	public override void UpdateOrdered ()
	{
		base.UpdateOrdered ();

		IsModal = TouchScreenKeyboard.visible;

	}
	
}// end of StateTouchScreenKeyboard
