/*
 * Binds the generic config manager to XmlUserConfig settings.
 */
using Magic.Game.Common.User;

public class UserConfigManager : GameConfigManager<XmlUserConfig>
{
}
