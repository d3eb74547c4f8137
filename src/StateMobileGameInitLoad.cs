/*
 * Mobile init-load state adding nothing beyond the base class's behavior.
 */
using Core;

public class StateMobileGameInitLoad : StateGameInitLoadBase
{
    // Methods
    public StateMobileGameInitLoad() : base() { }

    public override void OnActivate()
    {
        base.OnActivate();
    }
}
