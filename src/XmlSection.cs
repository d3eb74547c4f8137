/// <summary>
/// Base of every section of a config (see <see cref="Bitwise.AppConfig"/>): a section is one child element of the
/// config's XML, named after the section's XmlType.
/// </summary>
public abstract class XmlSection
{
}
