/// <summary>
/// The build stage in which a file mapping is applied.
/// </summary>
public enum FileStage
{
    /// <summary>
    /// The mapping is applied before the build starts.
    /// </summary>
    PRE_BUILD,
    /// <summary>
    /// The mapping is applied after the build has finished.
    /// </summary>
    POST_BUILD
}
