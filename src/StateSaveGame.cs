/*
 * Saves the current profile to disk, and in SaveAndClose removes this state afterwards.
 */
using Core;
using Magic.Game.Common.User;
using Magic.Gui.Unity;

public class StateSaveGame : State
{
	public void SaveAndClose()
	{
		SaveProfile();
		RemoveSelf();
	}

	public void SaveProfile()
	{
		Globals.LogCategoryTrace(LogCat.MENU, "Save to Disk");
		EnsureRoot<ProfileManager>().save();
	}
}
