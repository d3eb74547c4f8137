/// <summary>
/// Attribute with four flags: Fields and Properties default to true, and Derivates and Methods
/// default to false.
/// </summary>
public class ObfuscatorSkipTypeAttribute : ObfuscatorAttribute
{
	public bool Fields = true;

	public bool Properties = true;

	public bool Derivates;

	public bool Methods;
}
