/*
 * Represents a color as hue, saturation, brightness and alpha, each on a 0 to 1 scale, and
 * converts to and from Unity's RGB Color. FromColor takes the largest channel as brightness and
 * the channel spread as saturation; ToColor walks six 60-degree hue sectors back to RGB and clamps
 * the result; Lerp blends hue along the shorter way around the color wheel.
 */
using UnityEngine;

namespace ColorPicking
{
	public class HsbColor
	{
		public float alpha;

		public float brightness;

		public float hue;

		public float saturation;

		public HsbColor( float _h, float _s, float _b, float _a )
		{
			hue = _h;
			saturation = _s;
			brightness = _b;
			alpha = _a;
		}

		public HsbColor( float _h, float _s, float _b )
		{
			hue = _h;
			saturation = _s;
			brightness = _b;
			alpha = 1f;
		}

		public HsbColor( Color c )
		{
			HsbColor hSBColor = HsbColor.FromColor( c );
			hue = hSBColor.hue;
			saturation = hSBColor.saturation;
			brightness = hSBColor.brightness;
			alpha = hSBColor.alpha;
		}

		public override string ToString()
		{
			return "H:" + hue + " S:" + saturation + " B:" + brightness;
		}

		public static HsbColor FromColor( Color _c )
		{
			// Black, or any color whose largest channel is 0 or below, returns hue, saturation and
			// brightness 0 with the input alpha.
			HsbColor hSBColor = new HsbColor( 0f, 0f, 0f, _c.a );
			float num = _c.r;
			float num2 = _c.g;
			float num3 = _c.b;

			float num4 = Mathf.Max( num, Mathf.Max( num2, num3 ) );
			if ( num4 <= 0f )
			{
				return hSBColor;
			}
			float num5 = Mathf.Min( num, Mathf.Min( num2, num3 ) );
			float num6 = num4 - num5;
			// Example: pure green (0, 1, 0) takes the green branch, giving (0 − 0) / 1 × 60 + 120
			// = 120 degrees, stored as 1/3 after scaling.
			if ( num4 > num5 )
			{
				if ( num2 == num4 )
				{
					hSBColor.hue = ( num3 - num ) / num6 * 60f + 120f;
				}
				else
				{
					if ( num3 == num4 )
					{
						hSBColor.hue = ( num - num2 ) / num6 * 60f + 240f;
					}
					else
					{
						if ( num3 > num2 )
						{
							hSBColor.hue = ( num2 - num3 ) / num6 * 60f + 360f;
						}
						else
						{
							hSBColor.hue = ( num2 - num3 ) / num6 * 60f;
						}
					}
				}
				if ( hSBColor.hue < 0f )
				{
					hSBColor.hue += 360f;
				}
			}
			else
			{
				hSBColor.hue = 0f;
			}
			// Converts degrees to the 0 to 1 hue scale by multiplying by 1/360.
			hSBColor.hue *= 0.00277777785f;
			hSBColor.saturation = num6 / num4 * 1f;
			hSBColor.brightness = num4;

			return hSBColor;
		}
		public static HsbColor Lerp( HsbColor _from, HsbColor _to, float _t )
		{
			// Example: hues 0.9 and 0.1 (324 and 36 degrees) at t 0.5 meet at 360 going the short
			// way, giving hue 1, which ToColor renders as red.
			float num = Mathf.LerpAngle( _from.hue * 360f, _to.hue * 360f, _t );
			while ( num < 0f )
			{
				num += 360f;
			}
			while ( num > 360f )
			{
				num -= 360f;
			}

			return new HsbColor(
				num / 360f,
				Mathf.Lerp( _from.saturation, _to.saturation, _t ),
				Mathf.Lerp( _from.brightness, _to.brightness, _t ),
				Mathf.Lerp( _from.alpha, _to.alpha, _t )
				);
		}

		public static Color ToColor( HsbColor _c )
		{
			float r = _c.brightness;
			float g = _c.brightness;
			float b = _c.brightness;
			// Zero saturation leaves all three channels at the brightness, a gray.
			if ( _c.saturation != 0f )
			{
				float num = _c.brightness;
				float num2 = _c.brightness * _c.saturation;
				float num3 = _c.brightness - num2;
				// Example: hue 0.5 with saturation and brightness 1 gives 180 degrees, the 180 to
				// 240 sector, and RGB (0, 1, 1).
				float num4 = _c.hue * 360f;
				if ( num4 < 60f )
				{
					r = num;
					g = num4 * num2 / 60f + num3;
					b = num3;
				}
				else
				{
					if ( num4 < 120f )
					{
						r = -( num4 - 120f ) * num2 / 60f + num3;
						g = num;
						b = num3;
					}
					else
					{
						if ( num4 < 180f )
						{
							r = num3;
							g = num;
							b = ( num4 - 120f ) * num2 / 60f + num3;
						}
						else
						{
							if ( num4 < 240f )
							{
								r = num3;
								g = -( num4 - 240f ) * num2 / 60f + num3;
								b = num;
							}
							else
							{
								if ( num4 < 300f )
								{
									r = ( num4 - 240f ) * num2 / 60f + num3;
									g = num3;
									b = num;
								}
								else
								{
									if ( num4 <= 360f )
									{
										r = num;
										g = num3;
										b = -( num4 - 360f ) * num2 / 60f + num3;
									}
									else
									{
										// A hue above 1 lands past 360 degrees and yields black.
										r = 0f;
										g = 0f;
										b = 0f;
									}
								}
							}
						}
					}
				}
			}
			return new Color(
				Mathf.Clamp01( r ),
				Mathf.Clamp01( g ),
				Mathf.Clamp01( b ),
				_c.alpha );
		}

		public Color ToUnityColor()
		{
			return ToColor( this );
		}
	}
}
