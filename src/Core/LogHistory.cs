namespace Core
{
    /// <summary>
    /// Whether the log history is kept (runtime flag aif)
    /// </summary>
    public class LogHistory
    {
        /// <summary>
        /// Static, so one switch covers the whole process; false until set.
        /// </summary>
        public static bool isEnabled;
    }
}
