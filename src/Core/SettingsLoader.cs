namespace Core
{
    /// <summary>
    /// The project's local settings (such as <see cref="XmlLocalSettingsDialogApp"/>): a config of their own, read from
    /// the ProjectSettings document in Resources before any bundle is loaded.
    /// </summary>
    public class SettingsLoader
    {
        public const string SettingsPath = "Assets/ProjectSettings";

        public static T Get<T>() where T : XmlSection
        {
            // The config is loaded on the first request only; later calls read the one already in
            // the store.
            if (!ConfigStore.To.Has<SettingsLoader>())
            {
                ConfigStore.To.LoadConfig<SettingsLoader>(SettingsPath, null, null, true, false);
            }
            // Sections are looked up under the SettingsLoader type, not under T.
            return ConfigStore.To.Get<T>(typeof(SettingsLoader));
        }
    }
}
