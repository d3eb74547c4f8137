namespace Markup {
    /// <summary>
    /// A post-loading action of a state; returns false when it failed.
    /// </summary>
    public delegate bool LoadCallback();
}
