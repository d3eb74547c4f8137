using Magic.Gui.Unity;

/// <summary>
/// Lists the resource folders the project is using.
/// </summary>
public class ResourceMapper : State {
    public ResourceMapper() {}

    /// <summary>
    /// The base lists only "Gui". Subclasses override this to add folders.
    /// </summary>
    public virtual string[] GetResourcePaths() {
        return new[] {"Gui"};
    }
}
