namespace D
{
    /// <summary>
    /// The condition that an assertion method checks on the argument marked with AssertionCondition
    /// </summary>
    public enum DI
    {
        /// <summary>
        /// The values form two pairs of opposites: true/false and null/not null.
        /// </summary>
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }
}
