/*
 * Adapts the base racing state for touch devices. Each frame it reads one action from the mobile
 * HUD and turns it into a pause, a camera switch, a replay speed step or a skier change, then runs
 * the base update. On activation it lists each ghost's ski settings in a popup and enables the
 * tilt camera only outside replays, when tilt steering and camera tilt are both on. It adds a
 * control hint in live races and shows the replay speed label at 1x. The hint node is removed
 * before the race starts or pauses, and a controls-changed event works out the tilt camera again.
 */
using System;
using UnityEngine;

public class StateGameMobileRaceRacing : StateGameRaceRacing
{
	/// <summary>
	/// Set in OnActivate from the root Hud; UpdateOrdered and the base ChangeReplaySpeed read it,
	/// so activation must run first.
	/// </summary>
	public MobileHud MobileHud;

	protected override void PauseRace()
	{
		// The hint is removed only when it is a child of this state; RemoveChild is given the root
		// instance from EnsureRoot.
		if(this.FindChild(node => node is StateGameMobileRaceControlHint) != null)
			this.RemoveChild(State.EnsureRoot<StateGameMobileRaceControlHint>());
		base.PauseRace();
	}

	/// <summary>
	/// Builds one line per skier whose ghost has settings, in the form carve-grip-speed with an
	/// optional control suffix. For example, carve 3, grip 2, speed 5 and control "tilt" give
	/// "3-2-5-tilt". The popup is queued only if at least one line was made.
	/// </summary>
	private void showGhostMessage()
	{
		Appearances.GhostData gd;
		Appearances.RaceInfo.SkierData sd;
		string text = string.Empty;
		bool first = false;
		gd = null;
		for(int i = 0; i < raceMode.RaceInfo.getSkierCount(); i++)
		{
			sd = raceMode.RaceInfo.readData(i);
			// Outside a single-ghost replay, ghosts whose first race has a final time of 0 are
			// skipped; entries with null data pass here and are dropped by the settings check
			// below.
			if(this.IsSingleGhostReplay == 0 && sd.data != null && sd.data.FirstRaceData().finalTime == 0)
				continue;
			gd = sd.data;
			if(gd != null && gd.GetSettings() != null)
			{
				int carve = gd.GetSettings().carve;
				int speed = gd.GetSettings().speed;
				int grips = gd.GetSettings().grip;
				string ski = carve + "-" + grips + "-" + speed;
				string ctrl = gd.GetSettings().control;
				if(!string.IsNullOrEmpty(ctrl))
					ski += "-" + ctrl;
				
				string name = gd.Header.Key;
				// The flag marks that a line was already written, so a newline goes only between
				// entries.
				if(first)
					text += "\n";
				// The translated template's %name% and %ski% placeholders are filled; the ghost's
				// header key is translated and is also its own fallback.
				text += Core.StringTable.Translate("StateNotificationPopup.TextDesc.Decryptor").Replace("%name%", Core.StringTable.TranslateWithDefault(name, name)).Replace("%ski%", ski);
				first = true;
			}
		}

		if(!string.IsNullOrEmpty(text))
		{
			StateNotificationPopup p = State.EnsureRoot<StateNotificationPopup>();
			StateNotificationPopup.PopupData data = new StateNotificationPopup.PopupData();
			data.Description = text;
			data.IconPath = Core.StringTable.Translate("StateNotificationPopup.IconPath.Decryptor");
			p.EnqueuePopup(data);
		}
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		this.showGhostMessage();
		this.MobileHud = State.EnsureRoot<Hud>() as MobileHud;
		bool hasTilt = true;
		AvatarCustomization.ControlSchemeOptions controls = raceMode.LiveControls as AvatarCustomization.ControlSchemeOptions;
		// The component can only be switched on here, since hasTilt is always true; OnEvent and
		// the base OnDeactivate are what turn it off.
		if(controls != null && controls.IsCameraTiltEnabled() && controls.ResetSent() is RaceControls.TiltSteeringControl)
		{
			MobileTiltCam comp;
			comp = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
			if(comp != null && !raceMode.IsReplay)
				comp.Enabled = hasTilt;
		}

		if(!raceMode.IsReplay)
			this.AddSingletonNode<StateGameMobileRaceControlHint>();
		if(raceMode.IsReplay)
		{
			// Index 3 is the 1x entry of the list built by the base GetChildrenOfType, so the
			// label reads "1x".
			replaySpeedIndex = 3;
			MobileHud.showReplayFactor(replaySpeeds[replaySpeedIndex] + "x");
		}
	}

	protected override void ChangeReplaySpeed(bool faster)
	{
		// While timeScale is 0, speed presses are ignored, so neither the index nor the label
		// changes.
		if(Time.timeScale == 0f)
			return;
		base.ChangeReplaySpeed(faster);
	}

	public override void OnEvent(object eventData, ref bool handled)
	{
		base.OnEvent(eventData, ref handled);
		if(eventData is StateGameMobileOptions.ControlsChanged && raceMode != null && raceMode.LiveControls != null)
		{
			AvatarCustomization.ControlSchemeOptions controls = raceMode.LiveControls as AvatarCustomization.ControlSchemeOptions;
			MobileTiltCam comp;
			comp = raceMode.RaceWorld.CameraObject.GetComponentInChildren<MobileTiltCam>();
			if(comp != null && !raceMode.IsReplay)
			{
				// The same two conditions as in OnActivate are checked again, so switching tilt
				// steering off in the options also turns the camera off.
				bool hasTilt = controls.ResetSent() is RaceControls.TiltSteeringControl && controls.IsCameraTiltEnabled();
				comp.Enabled = hasTilt;
			}
		}	
	}

	public override void StartRace()
	{
		if(this.FindChild(node => node is StateGameMobileRaceControlHint) != null)
			this.RemoveChild(State.EnsureRoot<StateGameMobileRaceControlHint>());
		base.StartRace();
	}

	public override void UpdateOrdered()
	{
		// HUD actions are handled before the base update, so a pause or speed change applies in
		// the same frame.
		switch(MobileHud.getAction())
		{
		case MobileHud.Action.Pause:
			PauseRace();
			break;
		case MobileHud.Action.Camera:
			if(raceMode.IsReplay)
			{
				int camMode;
				// A stored value of 2 picks helicopter, 1 picks first person and anything else
				// picks third person. The chosen camera's enum value is written back, so the next
				// press branches on that value.
				switch(userConfig.ReplayCameraMode)
				{
				case 2:
					camMode = (int)Skiing.RaceCameraRig.CameraType.CAM_HELICOPTER;
					break;
				case 1:
					camMode = (int)Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON;
					break;
				default:
					camMode = (int)Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON;
					break;
				}
				raceMode.RaceWorld.SetCameraType((Skiing.RaceCameraRig.CameraType)camMode);
				userConfig.ReplayCameraMode = camMode;
			}
			else
			{
				// Live races toggle FirstPerson; the old value picks the camera, so true switches
				// to third person.
				bool firstPerson = userConfig.FirstPerson;
				userConfig.FirstPerson = !firstPerson;
				raceMode.RaceWorld.SetCameraType(firstPerson ? Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON : Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON);
			}
			break;
		case MobileHud.Action.Faster:
			ChangeReplaySpeed(true);
			break;
		case MobileHud.Action.Slower:
			ChangeReplaySpeed(false);
			break;
		case MobileHud.Action.Skier:
			raceMode.RaceWorld.SelectNextSkier();
			MobileHud.CreateEditorProxy();
			break;		
		}
		
		base.UpdateOrdered();
	}
}
