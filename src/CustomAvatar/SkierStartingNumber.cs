/*
 * Draws a skier's starting number, from 1 to 99, into the Target texture by laying digit textures
 * over the Base texture through a DigitCompositor. Setting Number clamps it and raises the dirty
 * flag only on a real change. Redraw does nothing until that flag is set, then draws and clears
 * it. Digits is indexed by digit value, so it needs entries 0 to 9.
 */
using System.Collections.Generic;
using Appearances;
using Skiing;
using UnityEngine;

namespace CustomAvatar
{
	[ObfuscatorSkipMonoBehaviour]
	public class SkierStartingNumber : MonoBehaviour
	{
		public const int MIN = 1;
		public const int MAX = 99;

		public Texture2D Base;
		public Texture2D Target;
		public Vector2i  OneDigitSpot;
		public Vector2i  TwoDigitSpot0;
		public Vector2i  TwoDigitSpot1;
		public List<Texture2D> Digits;
		public DigitCompositor.DigitBlendMode BlendMode;

		private DigitCompositor compositor;

		[SerializeField]
		[HideInInspector]
		private int  number  = MIN;
		private bool isDirty = true;

		public int                       Number {
			get { return number; }
			set {
				// Out-of-range values are pulled into range before the comparison, so 150 stores
				// 99 and 0 stores 1.
				value = Mathf.Clamp(value, MIN, MAX);
				if (number != value) {
					number  = value;
					isDirty = true;
				}
			}
		}

		public bool                      IsDirty {
			get { return isDirty; }
			// The flag can only be raised here; assigning false leaves a pending redraw in place,
			// and only Redraw clears it.
			set { isDirty = isDirty || value; }
		}

		public void                      Redraw() {
			if (!isDirty) return;
			if (compositor == null) compositor = new DigitCompositor(Target);
			compositor.Start(Base);
			if (Number < 10)
				DrawDigit(Number, OneDigitSpot.x, OneDigitSpot.y);
			else {
				// For 47, digit 4 goes to TwoDigitSpot0 and digit 7 goes to TwoDigitSpot1.
				DrawDigit(Number / 10, TwoDigitSpot0.x, TwoDigitSpot0.y);
				DrawDigit(Number % 10, TwoDigitSpot1.x, TwoDigitSpot1.y);
			}
			compositor.Finish(false);
			isDirty = false;
		}

		public void                      EnsureDigitSlots() {
			// Pads with nulls up to ten entries so that every index DrawDigit can use exists;
			// entries already present are kept.
			if (Digits == null) Digits = new List<Texture2D>(10);
			while (Digits.Count < 10) Digits.Add(null);
		}

		private void                     DrawDigit(int digit, int x, int y) {
			compositor.ApplyTexture(Digits[digit], x, y, BlendMode);
		}

		public void                      OnNumberChanged(AvatarAppearance appearance) {
			Number = appearance.StartingNumber;
		}
	}
}
