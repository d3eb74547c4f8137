/*
 * Initialisation state that, on activation, applies query parameters, settings and log categories,
 * optionally sets up an editor proxy and a batch-mode GUI skin, attaches an ObjectTracker to the
 * root, and then queues the background and load states as its own children.
 */
using App.Serialization;
using Core;

public class StateInit : State
{
    public StateInit() {}
    
    public bool LoadingFinished;
    
    public override void OnChildRemoved(ControlNode child)
    {
        base.OnChildRemoved(child);
        // Removing any child makes this state remove itself too.
        this.RemoveSelf();
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        // LoadingFinished is set only when the state is deactivated with no children left.
        if (this.ChildList.Count == 0)
        {
            this.LoadingFinished = true;
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        UnityEngine.Application.runInBackground = true;
        this.SetControlFlag(true);
        Globals.ParseQueryParams();
        Globals.InitCachedSettings();
        // Comes after the settings setup because it reads GsLogCategories from
        // Globals.GetSettings().
        LogCategorySetup.ApplyLogCategories();
        if (Globals.IsRuntimeFlagEnabled(FeatureFlags.aii))
        {
            ControlNode.Root.CreateEditorProxy();
        }
		if (Globals.IsBatchMode()) MagicApplication.RefreshRoot().GuiSkin = UnityEngine.ScriptableObject.CreateInstance<UnityEngine.GUISkin>();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ObjectTracker>());
        this.QueueLoadStates();
    }

    protected virtual void QueueLoadStates()
    {
        this.AddChild(State.EnsureRoot<StateInitBackground>());
        this.AddChild(State.EnsureRoot<StateInitLoad>());
    }
}
