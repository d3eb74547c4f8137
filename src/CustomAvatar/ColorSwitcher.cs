using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// Gives a renderer one colour per variation of an avatar feature (skin tone...).
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class ColorSwitcher : MonoBehaviour
	{
		public FeatureId Id;
		public Renderer Target;
		public string ColorName = "_Color";
		public List<Color> Colors = new List<Color>();

		/// <summary>
		/// A missing target or an out-of-range variation leaves the colour as it is;
		/// Renderer.material gives this renderer its own copy.
		/// </summary>
		public void A( int variation )
		{
			if ( Target != null && Target.material != null && variation >= 0 && variation < Colors.Count )
			{
				Target.material.SetColor( ColorName, Colors[ variation ] );
			}
		}
	}
}
