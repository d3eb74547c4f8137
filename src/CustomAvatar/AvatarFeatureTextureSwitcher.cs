using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// Shows one texture per variation of an avatar feature on a renderer (helmet, boots, gloves...).
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class AvatarFeatureTextureSwitcher : MonoBehaviour
	{
		public FeatureId Id;
		public Renderer Target;
		public string TextureName = "_MainTex";
		public List<Texture2D> Textures = new List<Texture2D>();

		/// <summary>
		/// A missing target or an out-of-range variation leaves the material as it is.
		/// Renderer.material gives this renderer its own material copy.
		/// </summary>
		public void A( int variation )
		{
			if ( Target != null && Target.material != null && variation >= 0 && variation < Textures.Count )
			{
				Target.material.SetTexture( TextureName, Textures[ variation ] );
			}
		}
	}
}
