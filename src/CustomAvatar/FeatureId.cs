namespace CustomAvatar
{
	/// <summary>
	/// The features of the avatar the player can customise, in the order the appearance stores them.
	/// </summary>
	public enum FeatureId
	{
		Dress,
		DressColor1,
		DressColor2,
		PlayerModel,
		Helmet,
		Gloves,
		StartingNumber,
		Boots,
		Bindings,
		SkinTone,
		Jersey,
		Flag,
		Ski,
		SkiDesign,
		SkiSticksBindings,
		Goggles,
		/// <summary>
		/// Max comes after the last feature and equals their count, 16.
		/// </summary>
		Max
	}
}
