/*
 * Exit menu: activation opens a confirmation dialog; when that dialog is removed, confirming quits
 * the application and declining removes this state.
 */
using Magic.Gui.Unity.Controls;
using Core;

public class StateMenuExit : State
{
    #region Methods

    public override 
void OnActivate()
	{
		base.OnActivate();
		AddSingletonNode<StateConfirm>().Text.SetText(StringTable.Translate("StateMenuExit.Text"));
	}

    public override 
void OnChildRemoved(ControlNode newState)
	{
		base.OnChildRemoved(newState);
		
		if(newState is StateConfirm)
		{
			var comp = newState as StateConfirm;
			if(comp.Confirmed)
				Globals.QuitApplication();
			else
				RemoveSelf();
		}
	}

    #endregion
}
