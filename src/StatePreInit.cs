/*
 * First startup state: on activation it attaches ApplicationArguments to the root and initialises
 * serializer contract types. Each RefreshRoot draws a splash texture over the whole screen, and
 * once the state has no children left it hands over to StateInit and removes itself.
 */
using UnityEngine;

public class StatePreInit : State
{
    public override void OnActivate()
    {
        base.OnActivate();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ApplicationArguments>());
        App.Serialization.MagicSerializer.InitializeContractTypes();
    }

    public override void RefreshRoot()
    {
        base.RefreshRoot();
        GUI.DrawTexture(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), GetSplashTexture(), ScaleMode.ScaleAndCrop);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Keeps waiting, frame after frame, while any child is still attached.
        if (this.ChildList.Count > 0)
        {
            return;
        }

        ControlNode.Root.AddChild(State.EnsureRoot<StateInit>());
        this.RemoveSelf();
    }
    protected virtual Texture2D GetSplashTexture()
    {
        if (splashTexture == null)
        {
            // Resources.Load expects a path without a file extension.
            string bundleName = StateInitBackground.StripExtension("SplashLoading.png");
            splashTexture = Resources.Load(bundleName) as Texture2D;
            // A missing resource is replaced by a 1x1 black texture with point filtering; either
            // texture is cached in splashTexture, so the load is tried only once.
            if (splashTexture == null)
            {
                // No splash texture, use black
                splashTexture = new Texture2D(1, 1);
                splashTexture.SetPixels(new Color[] { Color.black });
                splashTexture.filterMode = FilterMode.Point;
                splashTexture.Apply(false, true);
            }
        }
        return this.splashTexture;
    }
    protected Texture2D splashTexture;
}
