public partial class StateGameAvatar
{
    /// <summary>
    /// Closes the open feature: okay keeps what was chosen, cancel takes back what it had when it was opened
    /// (the feature's own OnClosed does both where it has one); then the main canvas shows again.
    /// </summary>
    protected void ButtonHighlight(AvatarFeatureDescriptor descriptor, bool cancel)
    {
        if (descriptor == null || IsDisabledByModalState)
            return;

        // A feature with its own OnClosed handles cancel itself. The others go back, on cancel
        // only, to the value committedSettings held when OpenDescriptor ran.
        if (descriptor.OnClosed != null)
            descriptor.OnClosed(descriptor, cancel);
        else if (cancel && descriptor.SwitchTo != null)
            descriptor.SwitchTo(descriptor, committedSettings[descriptor.FeatureId]);

        ClearItems();
        CanvasSwipeContent.Visible = false;
        descriptor.MainCanvas.Visible = false;
        if (descriptor.SecondaryCanvas != null)
            descriptor.SecondaryCanvas.Visible = false;
        CanvasMain.Visible = true;
        selectedDescriptor = null;
        SetMenuBarVisible(false, false);
    }
}
