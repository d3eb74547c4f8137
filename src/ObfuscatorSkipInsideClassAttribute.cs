/*
 * Adds an AccessScope Scope, Public by default, to the base fields.
 */
using Core;

public class ObfuscatorSkipInsideClassAttribute : ObfuscatorAttribute
{
	public AccessScope Scope = AccessScope.Public;
}
