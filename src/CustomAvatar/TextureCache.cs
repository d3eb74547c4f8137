using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// Shares the baked textures of avatars that look alike, by key (appearance, object path and texture name).
	/// A texture no customizer shows any more is destroyed after a while, and at once when the last customizer goes.
	/// </summary>
	public class TextureCache
	{
		private readonly Dictionary<string, CachedTexture> textures = new Dictionary<string, CachedTexture>();
		private readonly List<AvatarCustomizer> customizers = new List<AvatarCustomizer>();

		public void Attach( AvatarCustomizer customizer )
		{
			if ( !customizers.Contains( customizer ) )
			{
				customizers.Add( customizer );
			}
		}

		public void Detach( AvatarCustomizer customizer )
		{
			customizers.Remove( customizer );
			if ( customizers.Count == 0 )
			{
				// A keep time of negative infinity makes every unused texture expire at once;
				// textures still in use are kept.
				Update( 0f, float.NegativeInfinity );
			}
		}

		public CachedTexture Get( string key )
		{
			CachedTexture cachedTexture;
			return textures.TryGetValue( key, out cachedTexture ) ? cachedTexture : null;
		}

		public CachedTexture Add( string key, Texture2D texture )
		{
			CachedTexture cachedTexture = new CachedTexture( texture );
			textures[ key ] = cachedTexture;
			return cachedTexture;
		}

		// destroys the textures that nobody has used for keepSeconds
		public void Update( float now, float keepSeconds )
		{
			// Keys are removed after the loop because changing a dictionary while enumerating it
			// throws.
			List<string> released = new List<string>();
			foreach ( KeyValuePair<string, CachedTexture> entry in textures )
			{
				CachedTexture cachedTexture = entry.Value;
				if ( cachedTexture.IsUsed )
				{
					// A texture in use again has its unused clock reset.
					cachedTexture.UnusedSince = -1f;
					continue;
				}

				// The first update that finds a texture unused starts its clock. With keepSeconds
				// 30 and a start at 100, it is destroyed on the first update at 130 or later.
				if ( cachedTexture.UnusedSince < 0f )
				{
					cachedTexture.UnusedSince = now;
				}

				if ( now - cachedTexture.UnusedSince >= keepSeconds )
				{
					Object.Destroy( cachedTexture.Texture );
					released.Add( entry.Key );
				}
			}

			foreach ( string key in released )
			{
				textures.Remove( key );
			}
		}
	}
}
