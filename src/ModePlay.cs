public class ModePlay : State {

	public System.Action GotoModeMenuAction;

	/// <summary>
	/// This function can be called to finish the gameplay mode and tell
	/// the state machine to go to the menu mode.
	/// </summary>
	public virtual void ExitToMenu() {
		// The check stops a call made while loading is already active from adding another loading
		// node and switching to the menu again.
		if (State.EnsureRoot<StateLoading>().IsActive() == false) {
			AddSingletonNode<StateLoading>();
			AssetBundleManager.OnLateUpdate();
			// force garbage collection, since resources aren't necessarily garbage-collected after a loading process
			System.GC.Collect();
			GotoModeMenuAction();
		}
	}
}
