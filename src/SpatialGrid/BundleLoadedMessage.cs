namespace SpatialGrid
{
    /// <summary>
    /// Event raised from the root once every requested bundle and post-loading action is done.
    /// </summary>
    public class BundleLoadedMessage
    {
    }
}
