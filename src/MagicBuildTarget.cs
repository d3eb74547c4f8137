/// <summary>
/// Platforms that bundles, packages and file mappings are built for.
/// </summary>
public enum MagicBuildTarget
{
	/// <summary>
	/// Members take their values in order, so StandaloneWindows is 0 and Android is 1.
	/// </summary>
	StandaloneWindows,
	Android
}
