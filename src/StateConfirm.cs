/*
 * Modal OK/cancel dialog: activation loads its layout, registers with MenuBarManager and routes
 * both buttons to one handler, which records whether OK was pressed and removes the dialog.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateConfirm : State
{
	public Image ImageBackground;

	public Button ButtonCancel;

	public Button ButtonOk;

	public Text Text;

	private bool m_Confirmed;

	public bool Confirmed
	{
		get
		{
			return m_Confirmed;
		}
		private set
		{
			m_Confirmed = value;
		}
	}

	public override void OnDeactivate()
	{
		State.EnsureRoot<MenuBarManager>().TryChangeState(this);
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		// Set before registering, so ChangeToState does not hide this bar because of another modal
		// state.
		IsModal = true;
		SetRootControl((global::Core.GuiLayout)GuiReader.LoadGuiSource(this, "StateConfirm", null));
		State.EnsureRoot<MenuBarManager>().ChangeToState(this);
		ButtonOk.OnClick = OnButtonClicked;
		ButtonCancel.OnClick = OnButtonClicked;
	}

	private void OnButtonClicked(Button button)
	{
		Confirmed = (button == ButtonOk);
		RemoveSelf();
	}
}
