/*
 * State that adds the application node under Root once a GUI skin exists and removes itself when
 * loading has finished. When a LoadFailureReport arrives, it adds a retry child, takes the
 * application out of Root and sets a flag that keeps this state alive; removing that retry child
 * later calls ChangeToState on this state.
 */
using Core;
using UnityEngine;

public class StateInitApplication : State {
    public bool CanAddApplicationWhileChildrenActive;
    private bool _alreadyAdded;

    public override void OnPostUpdate() {
        base.UpdateOrdered();
        if (MagicApplication.RefreshRoot().GuiSkin == null) return;

        bool hasChildren = !(ChildList.Count == 0);

        // Re-adding is blocked while a child such as the retry screen is present, unless
        // CanAddApplicationWhileChildrenActive is set.
        if (!MagicApplication.RefreshRoot().IsActive())
            if (!hasChildren || CanAddApplicationWhileChildrenActive)
                Root.AddChild(MagicApplication.RefreshRoot());

        if (hasChildren) return;

        // After a failure, _alreadyAdded keeps this state from removing itself even when loading
        // is finished.
        if (Root.GetLoadingPhase() == LoadingPhase.FINISHED && !_alreadyAdded)
            RemoveSelf();
    }

    public override void OnChildRemoved(ControlNode pChild) {
        base.OnChildRemoved(pChild);
        if (pChild is StateInitRetry) ChangeToState(this);
    }

    public override void OnActivate() {
        base.OnActivate();

        CanAddApplicationWhileChildrenActive = false;
        _alreadyAdded = false;
    }

    public override void OnEvent(object pEvent, ref bool pHandled)  {
        base.OnEvent(pEvent, ref pHandled);
        if (!(pEvent is LoadFailureReport)) return;

        // after an error occurs wait for retry

        AddChild(EnsureRoot<StateInitRetry>());
        MagicApplication application = EnsureRoot<MagicApplication>();

        if (application.IsActive()) Root.RemoveChild(EnsureRoot<MagicApplication>());
        _alreadyAdded = true;
    }
}
