using System;

namespace CustomAvatar
{
	/// <summary>
	/// A pixel position on a texture.
	/// </summary>
	[Serializable]
	public struct Vector2i
	{
		/// <summary>
		/// Serializable so Unity saves it in component fields such as the digit spots.
		/// </summary>
		public int x;
		public int y;
	}
}
