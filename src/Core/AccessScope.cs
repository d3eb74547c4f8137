namespace Core
{
	/// <summary>
	/// Member visibility that an obfuscator skip attribute applies to
	/// </summary>
	public enum AccessScope
	{
		/// <summary>
		/// Values take 0 to 3 in declaration order, so reordering them changes their numeric
		/// values.
		/// </summary>
		Private,
		Protected,
		Public,
		Any
	}
}
