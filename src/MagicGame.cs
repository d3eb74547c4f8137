using Bitwise;
using Core;
using Magic.Game;
using Magic.Game.Common.User;
using UnityEngine;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Game application
/// </summary>
public partial class MagicGame : MagicApplication
{
	/// <summary>
	/// CTOR
	/// </summary>
	public MagicGame()
	{
	}

	/// <inheritdoc />
	public override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	/// <inheritdoc />
	public override void OnActivate()
	{
		base.OnActivate();

		this.readStrings();
		// Each volume comes from the user config, falls back to the app default section, and
		// otherwise to 1.
		this.ApplySoundVolumes();

		ControlNode.GetRoot().AddChild(State.EnsureRoot<MenuBarManager>());
		ControlNode.GetRoot().AddChild(State.EnsureRoot<AdManagerIga>());
		ControlNode.GetRoot().AddChild(State.EnsureRoot<StateIga>());

		// The two modes hold each other's entry action, so both are wired here once EnsureRoot has
		// created them.
		State.EnsureRoot<ModeMenu>().GotoModePlayAction = this.ShowModePlay;
		State.EnsureRoot<ModePlay>().GotoModeMenuAction = this.ShowModeMenu;
	}

	/// <inheritdoc />
	public override void OnEvent(object sender, ref bool consumed)
	{
		base.OnEvent(sender, ref consumed);
	}

	/// <inheritdoc />
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
	}

	/// <summary>
	/// Goes to ModeMenu
	/// </summary>
	public virtual void ShowModeMenu()
	{
		this.GetChild<ModeMenu>(0);
	}

	/// <summary>
	/// Goes to ModePlay
	/// </summary>
	public virtual void ShowModePlay()
	{
		this.GetChild<ModePlay>(0);
	}

	/// <summary>
	/// Reloads the strings and refreshes the controls below the root
	/// </summary>
	public void ReloadStrings()
	{
		this.readStrings();

		// Runs after readStrings so the rebuilt table holds the fresh language, edition, platform
		// and package values.
		StringTable.Recreate();

		// Applied from the root down so every control in the tree picks up the reloaded text.
		Control.ApplyTooltipToTree(ControlNode.GetRoot());
	}

	/// <summary>
	/// Updates all sound volumes (game setting as well as the global volume) after each reset.
	/// Settings are read from current user configuration.
	/// </summary>
	public void ApplySoundVolumes()
	{
		// The master volume is the global listener volume; the group volumes below are set
		// separately.
		AudioListener.volume = this.getUserData("VOLUME");

		SoundGroupManager sm = State.EnsureRoot<SoundGroupManager>();

		// Each group's key is its enum name, e.g. "AMBIENCE", compared with SoundGroupPair.Id.
		float ambience = this.getUserData(SoundGroupManager.SoundGroup.AMBIENCE.ToString());

		sm.ApplyVolume(SoundGroupManager.SoundGroup.AMBIENCE, ambience);
		sm.ApplyVolume(SoundGroupManager.SoundGroup.MUSIC, this.getUserData(SoundGroupManager.SoundGroup.MUSIC.ToString()));
		sm.ApplyVolume(SoundGroupManager.SoundGroup.PLAYER, this.getUserData(SoundGroupManager.SoundGroup.PLAYER.ToString()));
		sm.ApplyVolume(SoundGroupManager.SoundGroup.STARTBEEP, this.getUserData(SoundGroupManager.SoundGroup.STARTBEEP.ToString()));
	}

	/// <summary>
	/// Convenience sound volume getter.
	/// </summary>
	private float getUserData(string id)
	{
		// A missing id is not an error: user setting first, then the app default, then full volume
		// (1).
		SoundGroupPair soundGroup = State.EnsureRoot<UserConfigManager>().Config.SoundVolumes.Find(x => x.Id == id);

		if (soundGroup == null)
		{
			soundGroup = AppConfig.GetSection<XmlUserConfig>().SoundVolumes.Find(x => x.Id == id);
		}

		if (soundGroup == null)
		{
			return 1f;
		}

		return soundGroup.Value;
	}

	/// <summary>
	/// Read properties and insert into string map
	/// </summary>
	private void readStrings()
	{
		XmlUserConfig uc = State.EnsureRoot<UserConfigManager>().Config;
		GameArgumentsBase a = State.EnsureRoot<GameArgumentsBase>();

		XmlAppEdition e = a.Edition;

		// Clearing first means a reload drops any key that is not set again below.
		StringTable.ClearStrings();
		StringTable.Set("language", uc.Language);
		StringTable.Set("edition", e.Id);
		StringTable.Set("platform", "Android");
		StringTable.Set("package", a.PackageTemplateId);
	}
}
