using UnityEngine;

namespace Skiing
{
	/// <summary>
	/// Bakes images (digits of the starting number, patches of a feature) onto a target texture:
	/// Start takes the base image, ApplyTexture blends an image onto it at a spot, Finish writes the result into the target.
	/// </summary>
	public class DigitCompositor
	{
		public enum DigitBlendMode
		{
			AlphaBlend,
			Multiply
		}

		private Texture2D target;
		private Color[] pixels;

		public DigitCompositor( Texture2D target )
		{
			this.target = target;
		}

		// starts from the base image, or from the target as it is when there is none
		public void Start( Texture2D baseTexture )
		{
			pixels = baseTexture != null ? baseTexture.GetPixels() : target.GetPixels();
		}

		// left and top are the pixel distances of the image's top left corner from the target's top left corner
		public void ApplyTexture( Texture2D texture, int left, int top, DigitBlendMode blendMode )
		{
			if ( texture == null || pixels == null )
			{
				return;
			}

			Color[] source = texture.GetPixels();
			for ( int y = 0; y < texture.height; y++ )
			{
				// GetPixels runs from the bottom row up, so top counts from the top edge, e.g.
				// target height 64, top 0, image height 16 writes rows 48 to 63.
				int targetY = target.height - top - texture.height + y;
				if ( targetY < 0 || targetY >= target.height )
				{
					continue;
				}

				for ( int x = 0; x < texture.width; x++ )
				{
					int targetX = left + x;
					if ( targetX < 0 || targetX >= target.width )
					{
						continue;
					}

					Color src = source[ y * texture.width + x ];
					Color dst = pixels[ targetY * target.width + targetX ];
					// Multiply darkens by the image's colour weighted by its alpha; AlphaBlend
					// mixes toward the image by its alpha.
					Color blended = blendMode == DigitBlendMode.Multiply ? dst * Color.Lerp( Color.white, src, src.a ) : Color.Lerp( dst, src, src.a );
					// The target keeps its own alpha.
					blended.a = dst.a;
					pixels[ targetY * target.width + targetX ] = blended;
				}
			}
		}

		// writes what was baked since Start into the target; does nothing when nothing was started
		public void Finish( bool updateMipmaps )
		{
			if ( pixels == null )
			{
				return;
			}

			target.SetPixels( pixels );
			target.Apply( updateMipmaps, false );
			// Cleared so a later ApplyTexture or Finish without Start does nothing.
			pixels = null;
		}
	}
}
