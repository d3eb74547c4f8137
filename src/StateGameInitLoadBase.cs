using System;
using UnityEngine;

using Core;

public class StateGameInitLoadBase : StateInitLoad
{
    public StateGameInitLoadBase()
        : base()
    {
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // Setup manager for the static stuff.
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ProfileManager>());
        ControlNode.GetRoot().AddChild(State.EnsureRoot<OfflineProfileManager>());
        ControlNode.GetRoot().AddChild(State.EnsureRoot<UserConfigManager>());
        // Now all progress based managers should be in the correct parent/child relationship.
    }

    protected override void OnBundleLoadFailed(string bundleName)
    {
        // A failed ad bundle ("Ads_" prefix) only warns and stops that bundle, so loading goes on;
        // any other failure is left to the base handling.
        if (bundleName.StartsWith("Ads_"))
        {
            Globals.WarnMessage("could not load adbundle " + bundleName, null);

            this.StopLoadingBundle2(bundleName);
        }
        else
        {
            base.OnBundleLoadFailed(bundleName);
        }
    }
}
