/*
 * Menu-bar state whose close stores the pending action, optionally goes back, then starts the
 * queue manager and an online save.
 */
using System;

public class StateGameMenuBar : StateMenuBar
{
    public StateGameMenuBar()
        : base()
    {
    }

    protected override void CloseThen(Action onClosed, bool goBack = true)
    {
        this.pendingSaveAction = onClosed;
        if (goBack)
            this.TryGoBack();
        StateGameMenuBar.ChangeToState(this);
    }

    public static void ChangeToState(State state)
    {
        // A null state makes this a no-op.
        if (state == null)
            return;

        State.EnsureRoot<StateQueueManager>().StartWork();
        state.AddSingletonNode<StateGameSaveGame>().SaveOnline();
    }

}
