namespace Magic.Game.Common.User
{
	/// <summary>
	/// Game mode of a run, one after the other in the order of the mode selection's GameType (GameType + 1)
	/// </summary>
	public enum GameMode
	{
		/// <summary>
		/// Starts at 1 so GameType 0 gives DEFAULT; keep the order.
		/// </summary>
		DEFAULT = 1,
		MINIMODE_ROWDY,
		MINIMODE_EXTREME,
		MINIMODE_EXTREMEICE,
		MINIMODE_TIMEATTACK
	}
}
