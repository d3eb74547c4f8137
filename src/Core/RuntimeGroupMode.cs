namespace Core
{
    /// <summary>
    /// How a group of runtime flags is set: aFb switches all its flags on, aFC all off, aFa leaves each flag as it is
    /// </summary>
    public enum RuntimeGroupMode
    {
        /// <summary>
        /// aFa is the zero value, so an unset mode leaves each flag alone.
        /// </summary>
        aFa,
        aFb,
        aFC
    }
}
