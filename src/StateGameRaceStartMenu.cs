/*
 * Race start menu state. It opens child screens (options, ski, ghost training), handles back and
 * escape, and updates the profile or ski settings when a child screen closes. It starts the race,
 * and for Button3TC it first fetches a credit value over HTTP and shows the result as a toast.
 * OnActivate takes over the menu bar and sets up the Sellenia button, waiting for loading to
 * finish first if it is still running. OnDeactivate releases the menu bar and the IGA state.
 */
using System;
using System.Collections.Generic;
using Core;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using RaceControls;
using UnityEngine;
using Button = Magic.Gui.Unity.Controls.Button;

public partial class StateGameRaceStartMenu : StateGameMenuBar
{
	protected override void SetRootState(State state)
	{
		// The ski screen gets the current race context before it is shown.
		if (state is StateGameSki)
		{
			State.EnsureRoot<StateGameSki>().SetSavedSki(State.EnsureRoot<ModeGameRace>().GetRaceContext());
		}
		base.SetRootState(state);
	}

	protected override void OnMenuBarUpdate()
	{
		// Back first closes an open child screen; only when there is none does the menu close and
		// then leave to the main menu.
		if (!TryGoBack())
		{
			CloseThen(RefreshRoot, true);
		}
	}

	public override void OnChildRemoved(ControlNode node)
	{
		base.OnChildRemoved(node);
	}

	public override void OnDeactivate()
	{
		// The menu bar and IGA state are handed back around the base deactivation, and the
		// animated mesh goes back to its saved parent.
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);
		base.OnDeactivate();
		State.EnsureRoot<StateIga>().TryChangeState(this);
		if (_animationRoot != null)
		{
			_animationRoot.GetComponent<Animation>().Stop();
			_mesh.transform.parent = _meshParent;
		}
		_mesh = null;
		_meshParent = null;
		_animationRoot = null;
	}

	public override void OnActivate()
	{
		base.OnActivate();
		AddSingletonNode<StateTopBar>();
		_menuBarManager = State.EnsureRoot<MenuBarManager>();
		_menuBarManager.ChangeToState(this);
		_isDisabled = IsDisabledByModalState;
		_buttons = new List<string>();
		State.EnsureRoot<ModeGameRace>().SetTimeScale(1f);
		var stateLoading = State.EnsureRoot<StateLoading>();
		// While loading is active, button setup is queued as a post-loading action named
		// "InitScene" instead of running now.
		if (stateLoading.IsActive())
		{
			State.EnsureRoot<ModeGameRace>().AddPostLoadingAction2("InitScene", SetupSelleniaButton);
		}
		else
		{
			SetupSelleniaButton();
		}
	}

	public override void OnEscapeEvent(ref bool handled)
	{
		// Escape is consumed only while the menu bar is visible.
		if (!CanvasMenuBar.Visible)
		{
			return;
		}
		handled = true;
		OnMenuBarUpdate();
	}

	protected override bool TryGoBack()
	{
		// Read before base.TryGoBack, which closes that child state.
		var state = GetCurrentState();
		if (base.TryGoBack())
		{
			if (state is StateGameAvatar)
			{
				State.EnsureRoot<ModeGameRace>().RefreshProfileSettings();
			}
			else if (state is StateGameSki)
			{
				StateGameSki stateGameSki = State.EnsureRoot<StateGameSki>();
				if (!stateGameSki.WasLocked)
				{
					ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
					SkiSettings editedSki = stateGameSki.EditedSki;
					XmlDictionary<string> settings = State.EnsureRoot<ProfileManager>().CurrentProfile.Settings;
					bool wasOnlineSaved = settings.OnlineSaved.HasValue() && settings.OnlineSaved.GetValue();
					// A ski that is not valid for the current mode, track and weather is reset to
					// its preset before it is applied and saved.
					if (modeGameRace != null && !editedSki.IsValidFor(modeGameRace.CurrentGameMode, modeGameRace.CurrentTrackName, modeGameRace.CurrentWeather))
					{
						editedSki.ResetToPreset();
					}
					// The online-saved flag is only updated when it was already true, and stays
					// true only if the ski was not changed.
					if (wasOnlineSaved)
					{
						settings.OnlineSaved = !stateGameSki.HasSkiChanged;
					}
					if (modeGameRace != null)
					{
						modeGameRace.ApplyRaceContext(editedSki);
					}
					editedSki.SaveSettings();
				}
			}
			return true;
		}
		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Only when no child screen is open does the bar follow a change in modal disabling: it
		// hides while disabled and shows again after.
		if (RootControl != null && GetCurrentState() == null && _isDisabled != IsDisabledByModalState)
		{
			var isHiding = !IsDisabledByModalState;
			_isDisabled = IsDisabledByModalState;
			_menuBarManager.ShowBar(this, isHiding);
		}
	}

	protected virtual void startRace(Button button)
	{
		// Other buttons clear any earlier credit; Button3TC starts the race only when a nonzero
		// credit comes back.
		if (Button3TC != button)
		{
			ModeGameRace modeGameRace = State.EnsureRoot<ModeGameRace>();
			modeGameRace.credit3TC = 0L;
		}
		else if (getCredit3TC() == 0L)
		{
			return;
		}
		CloseThen(startRace, true);
	}

	protected virtual long getCredit3TC()
	{
		var modeGameRace = State.EnsureRoot<ModeGameRace>();
		var weather = (int)modeGameRace.CurrentWeather;
		var creditUrl = State.EnsureRoot<ProfileManager>().Config.CreditURL;
		var player = State.EnsureRoot<ProfileManager>().CurrentProfile.Player;
		long result = 0;
		var request = creditUrl + "?nick=" + player.Nickname;
		var token = State.EnsureRoot<OfflineProfileManager>().CurrentProfile.Token;
		request = request + "&token=" + token;
		request = request + "&track=" + modeGameRace.CurrentTrackName;
		request = request + "&weather=" + weather;
		// The first trace logs the request with the token value replaced by asterisks; request is
		// then reused to hold the response.
		Globals.trace(LogCat.DEFAULT, request.Replace("&token=" + token, "&token=***"));
		request = new MyHttpRequest().doRequest(request);
		Globals.trace(LogCat.DEFAULT, request);
		// A reply such as "credit=120_3" gives a result of 120 and a try number of 3 for the
		// toast. "error=x" shows the text translated for key "getCredit3TC.x", and anything else
		// shows the invalid text with a result of 0.
		var array = request.Split('=');
		if (array.Length == 2 && array[0].Equals("credit"))
		{
			array = array[1].Split('_');
			result = Globals.convertToLong(array[0], 0L);
			var tryNumber = Globals.ParseInt(array[1], 0, 10);
			showToast(StringTable.Translate("getCredit3TC.trynumber").Replace("%no%", tryNumber.ToString()));
		}
		else if (array.Length == 2 && array[0].Equals("error"))
		{
			showToast(StringTable.Translate("getCredit3TC." + array[1]));
		}
		else
		{
			showToast(StringTable.Translate("getCredit3TC.invalid"));
		}
		modeGameRace.credit3TC = result;
		return result;
	}

	private void showToast(string text)
	{
		var stateToast = State.EnsureRoot<StateToast>();
		// An active toast is removed first so the new one is added fresh, with a 2.5 visibility
		// value.
		if (stateToast.IsActive())
		{
			stateToast.RemoveSelf();
		}
		stateToast.Visiblity = 2.5f;
		ControlNode.GetRoot().AddChild(stateToast);
		stateToast.Text.SetText(text);
	}

	protected virtual List<string> OnLateUpdate()
	{
		return new List<string>();
	}

	protected void RefreshRoot()
	{
		// Does nothing while loading is active.
		if (!State.EnsureRoot<StateLoading>().IsActive())
		{
			State.EnsureRoot<ModePlay>().ExitToMenu();
		}
	}

	private void startRace()
	{
		OnPreUpdate<StateGameRaceRacing>();
		AssetBundleManager.OnLateUpdate();
	}

	private void OnBackPressed(Button button)
	{
		OnMenuBarUpdate();
	}

	private void OnSettingsPressed(Button button)
	{
		HideHintFor(ButtonSettings);
		SetRootState(State.EnsureRoot<StateGameOptions>());
	}

	private void OnSkiPressed(Button button)
	{
		HideHintFor(ButtonSki);
		SetRootState(State.EnsureRoot<StateGameSki>());
	}

	private void OnGhostPressed(Button button)
	{
		HideHintFor(ButtonGhost);
		SetRootState(State.EnsureRoot<StateGameRaceGhostTraining>());
	}

	public Button ButtonBack;

	public Button ButtonGhost;

	public Button ButtonSettings;

	public Button ButtonSki;

	public Button ButtonStart;

	public Button Button3TC;

	private GameObject _mesh;

	private bool _isDisabled;

	private bool _isJustHided;

	private MenuBarManager _menuBarManager;

	private bool _startRequested;

	private bool _resetMap;

	private List<string> _buttons;

	private Transform _meshParent;

	private GameObject _animationRoot;
}
