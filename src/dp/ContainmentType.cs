namespace dp
{
    /// <summary>
    /// How one box lies towards another.
    /// </summary>
    public enum ContainmentType
    {
        Disjoint,
        /// <summary>
        /// Contains means the other box lies wholly inside this one.
        /// </summary>
        Contains,
        Intersects
    }
}
