/*
 * Two race GUI states. The overlay loads its layout and sends its resume button to the
 * StateGameRacePaused root. The resume state shows a three-second countdown and then unpauses the
 * race and removes itself, or does so at once for replays. Escape and the back button both hand
 * over to StateGameRacePaused through OnPreUpdate.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceOverlay : State
{
	public Button ButtonResume;

	public Canvas CanvasContent;

	public StateGameRaceOverlay()
	{
	}

	public override void OnActivate()
	{
		base.SetRootControl(GuiReader.LoadGuiSource(this, "StateGameRaceOverlay", null));
		this.ButtonResume.OnClick = new Action<Button>(this.OnResumeClicked);
	}

	public void SetCanvasVisible(bool A_1 = true)
	{
		this.CanvasContent.Visible = A_1;
	}

	private void OpenPauseMenu()
	{
		State.EnsureRoot<StateGameRacePaused>().GetLoadingPhase();
	}

	#region Events
	private void OnResumeClicked(Button A_1)
	{
		this.OpenPauseMenu();
	}
	#endregion
}


public class StateGameRaceResume : StateGameMenuBar
{
	private const int CountdownSeconds = 3;

	public Button ButtonBack;

	public Canvas CanvasResume;

	public Label LabelResumeCountdown;

	protected int remainingSeconds;

	protected float countdownEnd;

	public StateGameRaceResume()
	{
	}

	public override void OnDeactivate()
	{
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);
		this.CancelTimers();
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		if (State.EnsureRoot<ModeGameRace>().IsReplay)
		{
			this.ResumeRace();
			return;
		}
		// Registered with MenuBarManager here and released again in OnDeactivate.
		State.EnsureRoot<MenuBarManager>().ChangeToState(this);
		base.SetRootControl(GuiReader.LoadGuiSource(this, "StateGameRaceResume", null));
		this.ButtonBack.OnClick = new Action<Button>(this.OnBackClicked);
		this.StartCountdown();
	}

	public override void OnEscapeEvent(ref bool A_1)
	{
		A_1 = true;
		this.OnPreUpdate<StateGameRacePaused>();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if ((this.countdownEnd - Core.Globals.AppTime()) > 0f)
		{
			// Rounds the whole seconds left up, so 2.4 s shows 3; the label changes only when the
			// number drops.
			int num = (int)(this.countdownEnd - Core.Globals.AppTime()) + 1;
			if (num < this.remainingSeconds)
			{
				this.remainingSeconds = num;
				this.LabelResumeCountdown.SetText(this.remainingSeconds.ToString());
			}
			return;
		}
		this.ResumeRace();
	}

	public void StartCountdown()
	{
		this.countdownEnd = Core.Globals.AppTime() + CountdownSeconds;
		this.remainingSeconds = CountdownSeconds;
		// The label is null until the layout is loaded, and the replay path never loads it.
		if (this.LabelResumeCountdown != null)
		{
			this.LabelResumeCountdown.SetText(this.remainingSeconds.ToString());
		}
	}

	private void ResumeRace()
	{
		State.EnsureRoot<ModeGameRace>().SetPaused(false);
		this.RemoveSelf();
	}

	#region Events
	private void OnBackClicked(Button A_1)
	{
		this.OnPreUpdate<StateGameRacePaused>();
	}
	#endregion
}
