/*
 * Modal error dialog whose OK button closes it; it registers with MenuBarManager on activation and
 * unregisters on deactivation, and subclasses can change the layout through GetLayoutName and the
 * closing through Close.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateError : State
{
	public Button ButtonOk;

	public Canvas CanvasMenuBar;

	public Text Text;

	public override void OnDeactivate()
	{
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		IsModal = true;
		SetRootControl((global::Core.GuiLayout)GuiReader.LoadGuiSource(this, GetLayoutName(), null));
		State.EnsureRoot<MenuBarManager>().ChangeToState(this);
		ButtonOk.OnClick = ButtonOkPressed;
		base.OnActivate();
	}

	public override void OnEscapeEvent(ref bool isLoading)
	{
		isLoading = true;
	}

	protected virtual void Close()
	{
		RemoveSelf();
	}

	protected virtual string GetLayoutName()
	{
		return "StateError";
	}

	private void ButtonOkPressed(Button button)
	{
		Close();
	}
}
