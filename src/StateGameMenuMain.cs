using Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Records;
using UnityEngine;

/// <summary>
/// Menu main room
/// </summary>
public class StateGameMenuMain : StateGameMenuBar
{
	/// <summary>
	/// PRIMARY_MAXDELAY
	/// </summary>
	private const float PRIMARY_MAXDELAY = 0.5f;

	/// <summary>
	/// OVERLAY_DELAYTIME
	/// </summary>
	private const float OVERLAY_DELAYTIME = 0.1f;

	/// <summary>
	/// OVERLAY_FADETIME
	/// </summary>
	private const float OVERLAY_FADETIME = 0.5f;

	/// <summary>
	/// OVERLAY_TIME
	/// </summary>
	private const float OVERLAY_TIME = 5.0f;

	/// <summary>
	/// ButtonBack: ButtonBack
	/// </summary>
	public Button ButtonBack;

	/// <summary>
	/// ButtonCredits: ButtonCredits
	/// </summary>
	public Button ButtonCredits;

	/// <summary>
	/// ButtonExit: ButtonExit
	/// </summary>
	public Button ButtonExit;

	/// <summary>
	/// ButtonSettings: ButtonSettings
	/// </summary>
	public Button ButtonSettings;

	/// <summary>
	/// COUNT
	/// </summary>
	private float Count;

	/// <summary>
	/// ImageOverlay: ImageOverlay
	/// </summary>
	public Image ImageOverlay;

	/// <summary>
	/// ButtonPlay: ButtonPlay
	/// </summary>
	public Button ButtonPlay;

	/// <summary>
	/// appeared
	/// </summary>
	private bool appeared;

	/// <summary>
	/// FADEIN
	/// </summary>
	private AlphaFader FADEIN;

	/// <summary>
	/// FADEOUT
	/// </summary>
	private AlphaFader FADEOUT;

	/// <summary>
	/// first
	/// </summary>
	private bool first = true;

	/// <inheritdoc />
	protected override void SetRootState(State z)
	{
		this.resetOverlay();

		this.CanvasContent.Visible = false;

		//Back when not base screen
		this.ButtonBack.Visible = true;
		//Exit confirm only in base screen
		this.ButtonExit.Visible = false;

		if (z is StateGameOptions)
		{
			State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = false;
		}
		else if (z is StateGameAvatar)
		{
			State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = false;
		}
		base.SetRootState(z);
	}

	/// <summary>
	/// Fake input when 'back' is triggered
	/// </summary>
	protected override void OnMenuBarUpdate()
	{
		if (this.TryGoBack())
		{
			this.ShowExitButton();
		}
	}

	/// <inheritdoc />
	public override void OnChildRemoved(ControlNode group)
	{
		base.OnChildRemoved(group);
	}

	/// <inheritdoc />
	public override void OnDeactivate()
	{
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);

		State.EnsureRoot<StateIga>().TryChangeState(this);

		base.OnDeactivate();
		State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = false;
	}

	/// <inheritdoc />
	public override void OnEscapeEvent(ref bool consumed)
	{
		if (false == this.ButtonBack.Visible)
		{
			consumed = true;
			this.CloseThen(this.StartExitConfirm, true);
		}
	}


	/// <inheritdoc />
	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		this.first = false;
		this.Initialize2();
	}

	/// <summary>
	/// Stops the menu music
	/// </summary>
	public void StopMenuMusic()
	{
		GameObject menuMusic = GameObject.FindWithTag("MenuMusic");
		if (menuMusic != null)
		{
			ScriptSoundGroup music = menuMusic.GetComponent<ScriptSoundGroup>();
			if (music != null)
			{
				music.StopPlayback();
			}
		}
	}

	/// <summary>
	/// Resets the overlay fading
	/// </summary>
	private void resetOverlay()
	{
		this.Count = 0;
		this.FADEIN = null;
		this.FADEOUT = null;
		if (this.ImageOverlay != null)
		{
			Color c = this.ImageOverlay.Tint;
			c.a = 0;
			this.ImageOverlay.Tint = c;
		}
	}

	/// <inheritdoc />
	public override void OnActivate()
	{
		base.OnActivate();
		this.resetOverlay();
		this.appeared = false;
		if (!this.first)
		{
			this.Initialize2();
		}
	}

	/// <summary>
	/// onOverlayOff
	/// </summary>
	private void onOverlayOff()
	{
		this.FADEOUT = new AlphaFader(this.ImageOverlay, OVERLAY_FADETIME, 0.0f, this.onOverlay, 0.0f, 0.0f);
		this.FADEOUT.Start();
	}

	/// <summary>
	/// anoOverlayOn
	/// </summary>
	private void anoOverlayOn()
	{
		if (null == this.FADEIN)
		{
			this.FADEIN = new AlphaFader(this.ImageOverlay, OVERLAY_FADETIME, 1.0f, this.onOverlayOff, 0.0f, OVERLAY_DELAYTIME);
			this.FADEIN.Start();
		}
	}

	/// <inheritdoc />
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		if (this.FADEIN != null && this.FADEIN.IsRunning())
		{
			this.FADEIN.Update();
		}

		if (this.FADEOUT != null && this.FADEOUT.IsRunning())
		{
			this.FADEOUT.Update();
		}


		if (this.IsDisabledByModalState || this.CanvasContent != null && !this.CanvasContent.Visible)
		{
			return;
		}

		this.Count += UnityEngine.Time.deltaTime;

		if (this.Count >= OVERLAY_TIME)
		{
			this.anoOverlayOn();
		}
	}

	/// <summary>
	/// Reload data
	/// </summary>
	protected virtual bool Initialize2()
	{
		if (this.appeared)
		{
			return false;
		}

		this.appeared = true;

		this.SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateMenuMain", null));

		State.EnsureRoot<MenuBarManager>().ChangeToState(this);

		this.Initialize();

		this.ImageOverlay.Tint.a = 0f;

		State.EnsureRoot<StateIga>().ChangeToState(this);

		State.EnsureRoot<StateIga>().BindAdsToRoot((Control)this.RootControl, null, true);
		State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = true;

		this.RootControl.InvokeLayout();
		this.ButtonPlay.OnClick = this.onButtonPlay;
		this.ButtonBack.Visible = false;
		this.ButtonSettings.OnClick = this.onButtonSettings;
		this.ButtonCredits.OnClick = this.onButtonCredits;
		this.ButtonBack.OnClick = this.onButtonBack;
		this.ButtonExit.OnClick = this.onButtonExit;

		this.Localize(false);

		this.AddSingletonNode<StateTopBar>();

		this.FlushQueue();

		return true;
	}

	/// <summary>
	/// Starts the queued work
	/// </summary>
	protected virtual void FlushQueue()
	{
		State.EnsureRoot<StateQueueManager>().StartWork();
	}

	/// <summary>
	/// Shows the main menu content with its exit button again
	/// </summary>
	protected virtual void ShowExitButton()
	{
		this.CanvasContent.Visible = true;
		State.EnsureRoot<ModeGameMenu>().EnabledCameraAds = true;
		this.ButtonBack.Visible = false;
		this.ButtonExit.Visible = true;
	}

	/// <summary>
	/// Localize
	/// </summary>
	private bool Localize(bool noLocalize = false)
	{
		return false;
	}

	/// <summary>
	/// Opens the exit confirmation
	/// </summary>
	private void StartExitConfirm()
	{
		this.AddSingletonNode<StateMenuExit>();
	}

	/// <summary>
	/// onFADEOUT_complete
	/// </summary>
	private void onOverlay()
	{

		this.FADEIN = null;
		this.anoOverlayOn();
	}

	/// <summary>
	/// onButtonPlay
	/// </summary>
	private void onButtonPlay(Button ign)
	{
		this.CloseThen(this.gotoModeSelection, true);
	}

	/// <summary>
	/// onButtonSettings
	/// </summary>
	private void onButtonSettings(Button ign)
	{
		this.SetRootState(State.EnsureRoot<StateGameOptions>());
	}

	/// <summary>
	/// onButtonCredits
	/// </summary>
	private void onButtonCredits(Button ign)
	{
		this.TryGoBack();
		((State)this).ChangeToState(State.EnsureRoot<StateMenuCredits>());

	}

	/// <summary>
	/// onButtonBack
	/// </summary>
	private void onButtonBack(Button ign)
	{
		this.OnMenuBarUpdate();
	}

	/// <summary>
	/// onButtonExit
	/// </summary>
	private void onButtonExit(Button ign)
	{
		this.CloseThen(this.gotoExit, false);
	}

	/// <summary>
	/// gotoModeSelection
	/// </summary>
	private void gotoModeSelection()
	{
		this.OnPreUpdate<StateGameMenuModeSelection>();
	}


	/// <summary>
	/// gotoExit
	/// </summary>
	private void gotoExit()
	{
		this.AddSingletonNode<StateMenuExit>();
	}
}
