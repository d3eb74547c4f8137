namespace Magic.Game.Common.User
{
	/// <summary>
	/// Kind of a race; the user config keeps it as its number and sets it back to 0 (training) on a mode or track change
	/// </summary>
	public enum RaceType
	{
		/// <summary>
		/// The value a mode or track change resets the race type to.
		/// </summary>
		TRAINING = 0
	}
}
