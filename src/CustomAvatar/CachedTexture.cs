using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// A baked avatar texture in the <see cref="TextureCache"/>, with the customizers that show it.
	/// </summary>
	public class CachedTexture
	{
		/// <summary>
		/// Duplicates are refused on attach, so one remove always releases a customizer. The
		/// texture counts as used while this list is not empty.
		/// </summary>
		private readonly List<AvatarCustomizer> users = new List<AvatarCustomizer>();

		// the time the last user let go of it, negative while in use
		internal float UnusedSince = -1f;

		public CachedTexture( Texture2D texture )
		{
			Texture = texture;
		}

		public Texture2D Texture { get; private set; }

		internal bool IsUsed
		{
			get { return users.Count > 0; }
		}

		public void AttachAvatarCustomizer( AvatarCustomizer customizer )
		{
			if ( !users.Contains( customizer ) )
			{
				users.Add( customizer );
			}
		}

		public void RemoveAvatarCustomizer( AvatarCustomizer customizer )
		{
			users.Remove( customizer );
		}
	}
}
