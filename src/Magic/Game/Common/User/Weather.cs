namespace Magic.Game.Common.User
{
	/// <summary>
	/// Snow conditions of a run; the values are the ones the track buttons and loading hints store
	/// </summary>
	public enum Weather
	{
		/// <summary>
		/// Numbers are stored as they stand; changing them breaks stored buttons and hints.
		/// </summary>
		ICE = 2,
		SUN = 3,
		SNOW = 4
	}
}
