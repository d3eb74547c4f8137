namespace Core
{
    /// <summary>
    /// Log categories; the settings switch each on or off in this order (XmlLocalSettingsApp.GsLogCategories)
    /// </summary>
    public enum LogCat
    {
        /// <summary>
        /// Adding or reordering members shifts which settings switch controls which category.
        /// </summary>
        DEFAULT,
        STATE,
        STREAMING,
        GUI,
        HUD,
        MENU,
        GAMEPLAY,
        PHYSICS,
        TRACK_ACTIVATION,
        ECONOMY,
        PLUGINS,
        BUILD,
        DIGA
    }
}
