namespace App.Serialization
{
	/// <summary>
	/// Runtime feature flags; the settings hold one switch per flag in this order (XmlLocalSettingsApp.GsRuntimeFlags)
	/// </summary>
	public enum FeatureFlags
	{
		/// <summary>
		/// Order matters: each member's position selects its switch in the settings.
		/// </summary>
		EditorHierarchy,
		NativeMemoryInfo,
		SimulateInvalidBundles,
		AllowMissingFeatureMaps,
		aif,
		aiF,
		aiM,
		aii
	}
}
