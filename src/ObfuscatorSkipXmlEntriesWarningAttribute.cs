/// <summary>
/// Adds a Derivates flag, false by default, to the base pattern fields.
/// </summary>
public class ObfuscatorSkipXmlEntriesWarningAttribute : ObfuscatorAttribute
{
	public bool Derivates = false;
}
