using Core;

namespace Bitwise
{
    /// <summary>
    /// This is a static facade over ConfigStore.To. Every section is stored and looked up under the
    /// AppConfig type as key.
    /// </summary>
    public class AppConfig
    {
        public const string AppConfigEditorPath = "Assets/AppConfig";

        /// <summary>
        /// Gets a value indicating whether this <see cref="AppConfig"/> is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public static bool Initialized {
            get {
                // This is true only once the store holds an AppConfig entry. Sections can exist
                // only after that.
                return ConfigStore.To.Has<AppConfig>();
            }
        }

        /// <summary>
        /// Copies & reloads the current config at <see cref="AppConfigEditorPath" />'Editor'
        /// </summary>
        public static void ReloadConfig() {
            // Reloading always passes true as the last argument, so it does not wait.
            ConfigStore.To.Reload<AppConfig>(AppConfigEditorPath, "AppConfig", null, true);
        }

        /// <summary>
        /// Copies & loads the current config at <see cref="AppConfigEditorPath" />'Editor'
        /// </summary>
        public static void LoadConfig(bool immediately = true) {
            // This passes the config name "AppConfig". LoadAppConfig differs only by an extra
            // trailing false.
            ConfigStore.To.LoadConfig<AppConfig>(AppConfigEditorPath, "AppConfig", null, immediately);
        }

        ///  <summary>
        /// /Gets section in currently loaded app config.
        ///  </summary>
        ///  <typeparam name="T"></typeparam>
        ///  <returns></returns>
        public static T GetSection<T>() where T: XmlSection {
            return ConfigStore.To.Get<T>(typeof (AppConfig));
        }

        public static bool HasSection<T>() where T : XmlSection {
            return ConfigStore.To.Has<T>(typeof(AppConfig));
        }

        /// <summary>
        /// Loads the current config at <see cref="AppConfigEditorPath" />'Editor'
        /// </summary>
        public static void LoadAppConfig(bool immediately = true) {
            // StateInitLoad calls this variant after all resources are loaded.
            ConfigStore.To.LoadConfig<AppConfig>(AppConfigEditorPath, "AppConfig", null, immediately, false);
        }

        /// <summary>
        /// Loads the config located at pRoot, optional immediately or after a version check
        /// </summary>
        /// <param name="immediately">if set to <c>true</c> [immediately].</param>
        public static void LoadConfig(string pRoot, bool immediately) {
            // pRoot replaces the editor path, and no config name is passed.
            ConfigStore.To.LoadConfig<AppConfig>(pRoot, null, null, immediately);
        }

        public static void InjectConfig<T>(T pSection) where T : XmlSection {
            // Injected sections are keyed like loaded ones, so GetSection<T> returns them the same
            // way.
            ConfigStore.To.Add<AppConfig>(pSection);
        }
    }
}
