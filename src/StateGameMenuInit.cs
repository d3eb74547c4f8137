/*
 * After enabling, calls OnPreUpdate with StateGameMenuMain as its type argument.
 */
using Magic.Gui.Unity.Reader;

using Magic.Game.Common.User;


public class StateGameMenuInit : State
{
    #region Methods

    protected override 
void OnLateEnable()
	{
		base.OnLateEnable();
		OnPreUpdate<StateGameMenuMain>();
	}

    #endregion
}
