using Core;

/// <summary>
/// Makes the game settings of the build (Resources/GameSettings.xml): the package and the editions it runs.
/// </summary>
public class GameSettingsFactory
{
    public const string GameSettingsPath = "Assets/Resources/GameSettings.xml";

    public static XmlGameSettingsBase Create() {
        // Yields null when the loaded object is not an XmlGameSettingsBase, because of the as
        // cast.
        return XmlTools.LoadXml(GameSettingsPath, null, true) as XmlGameSettingsBase;
    }
}
