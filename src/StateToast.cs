/*
 * Shows a toast by fading CanvasDialog in over 0.3, keeping it up for Visiblity seconds, fading it
 * out over 0.3 and then removing the state. Each enable starts the show fader, whose completion
 * starts the hide fader, and UpdateOrdered drives both.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Records;

public class StateToast : State {
	private const float FadeInDuration = 0.3f;
	private const float FadeOutDuration = 0.3f;

	public const float VISIBILITY_DEFAULT = 2f;
	public const float VISBILITY_LONG = 4f;

	public Canvas CanvasDialog;

	public Text Text;

	private AlphaFader showFader;

	private AlphaFader hideFader;

	/// <summary>
	/// Set this before the state is enabled to change how long the toast stays, for example to
	/// VISBILITY_LONG. A value of 0 means VISIBILITY_DEFAULT, and deactivation resets it to 0.
	/// </summary>
	public float Visiblity;

	public override void OnActivate() {
		base.OnActivate();
		SetRootControl((Core.GuiLayout)GuiReader.LoadGuiSource(this, "StateToast", null));

		// Starts fully transparent, and the show fader takes its rate from this alpha.
		CanvasDialog.Tint.a = 0f;
	}

	public override void OnDeactivate() {
		this.Visiblity = 0f;
		base.OnDeactivate();
	}

	protected override void OnLateEnable() {
		base.OnLateEnable();
		
		if (this.Visiblity == 0f) this.Visiblity = VISIBILITY_DEFAULT;

		this.showFader = new AlphaFader(this.CanvasDialog, FadeInDuration, 1f, StartHiding, 0f, this.Visiblity);
		this.showFader.Start();
	}

	/// <summary>
	/// The hide rate comes from the alpha at this moment, normally 1, which gives -1/0.3 per
	/// second.
	/// </summary>
	private void StartHiding() {
		this.hideFader = new AlphaFader(this.CanvasDialog, FadeOutDuration, 0f, OnHidden);
		this.hideFader.Start();
	}

	public override void UpdateOrdered() {
		base.UpdateOrdered();
		
		if (this.showFader != null && this.showFader.IsRunning()) this.showFader.Update();
		if (this.hideFader != null && this.hideFader.IsRunning()) this.hideFader.Update();
	}
	
	private void OnHidden() {
		RemoveSelf();
	}
}
