/*
 * Empty base state that the mobile options screen extends.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity;

public class StateGameOptions : State
{
}
