/*
 * Drives a color wheel from the mouse and a brightness slider. While the left mouse button is held
 * inside the input area, Update turns the cursor's angle around the wheel center into hue and its
 * distance into saturation. On every call it takes brightness from the slider, mapped into
 * valueRange. The same Update then places the handle at the matching point and retints the handle,
 * slider and wheel. All color state lives in one HsbColor shared by SetColor, Update and
 * CurrentColor. CacheBounds must be rerun whenever the wheel or handle moves or resizes, because
 * hit testing and handle placement both use the cached rectangles.
 */
using System;
using System.Linq;

using Magic.Gui.Unity.Controls;

using UnityEngine;

namespace ColorPicking
{
	public class ColorWheelPicker
	{
		public float handleRadius;
		/// <summary>
		/// Brightness is stored within [x, y] and shown on the slider as 0..1. x must differ from
		/// y, or every InverseLerp divides by zero.
		/// </summary>
		public Vector2 valueRange = new Vector2(0f, 1f);
		public bool inputEnabled = true;
		private UnityEngine.Vector2 wheelCenter;
		private UnityEngine.Rect wheelBounds;
		private bool dragging;
		private Magic.Gui.Unity.Controls.Image wheelImage;
		private HsbColor hsb;
		private Magic.Gui.Unity.Controls.Control inputArea;
		private Magic.Gui.Unity.Controls.Image handleImage;
		private UnityEngine.Vector2 handleOffset;
		private Magic.Gui.Unity.Controls.Slider brightnessSlider;
		private System.Action valueChanged;
		public ColorWheelPicker(Magic.Gui.Unity.Controls.Image wheel, Magic.Gui.Unity.Controls.Image handle, Magic.Gui.Unity.Controls.Slider slider, Magic.Gui.Unity.Controls.Control control = null, System.Action onValueChanged = null)
		{
			this.wheelImage = wheel;
			this.handleImage = handle;
			this.brightnessSlider = slider;
			this.inputArea = control;
			this.valueChanged = onValueChanged;
			this.SetColor(UnityEngine.Color.white);
			this.brightnessSlider.Value = UnityEngine.Mathf.Clamp01(this.InverseLerp(this.valueRange.x, this.valueRange.y, this.hsb.brightness));
			if (this.valueChanged != null)
			{
				// The slider callback is hooked only when a callback was given, so OnSliderChanged
				// never invokes a null action.
				this.brightnessSlider.ValueChanged = new System.Action<Magic.Gui.Unity.Controls.Slider>(this.OnSliderChanged);
			}
			this.CacheBounds();
		}

		public UnityEngine.Color CurrentColor()
		{
			return this.hsb.ToUnityColor();
		}

		public void SetColor(UnityEngine.Color color)
		{
			this.hsb = HsbColor.FromColor(color);
			// A brightness outside valueRange saturates the slider, so the next Update clamps it.
			// With range (0.098, 0.745), white's brightness 1 sets the slider to 1, and Update
			// then makes brightness 0.745.
			this.brightnessSlider.Value = UnityEngine.Mathf.Clamp01(this.InverseLerp(this.valueRange.x, this.valueRange.y, this.hsb.brightness));
		}

		public UnityEngine.Color CurrentWheelColor()
		{
			return this.ColorToValue(this.CurrentColor());
		}

		private float Lerp(float min, float max, float t)
		{
			return min + t * (max - min);
		}

		private float InverseLerp(float min, float max, float value)
		{
			return (value - min) / (max - min);
		}

		private UnityEngine.Color InverseLerp(float min, float max, UnityEngine.Color color)
		{
			// Rescales every channel, alpha included, from [min, max] to [0, 1].
			return (color - UnityEngine.Color.white * min) / (max - min);
		}

		public bool IsDragging()
		{
			return this.dragging;
		}

		public void CacheBounds()
		{
			this.handleOffset = new UnityEngine.Vector2(-this.handleImage.GetBounds().width * 0.5f, -this.handleImage.GetBounds().height * 0.5f);
			this.wheelBounds = this.wheelImage.GetBounds();
			this.wheelCenter = new UnityEngine.Vector2(this.wheelBounds.x + this.wheelBounds.width * 0.5f, this.wheelBounds.y + this.wheelBounds.height * 0.5f);
		}

		public void Update()
		{
			// dragging is true only in frames where the button is held over the hit area.
			// Elsewhere the current hue and saturation are kept unchanged.
			this.dragging = false;
			if (UnityEngine.Input.GetMouseButton(0) && this.inputEnabled)
			{
				UnityEngine.Vector2 vector = UnityEngine.Vector2.zero;
				UnityEngine.Vector2 v = Magic.Gui.Unity.Controls.Control.GetMousePosition();
				if ((this.inputArea != null ? this.inputArea.GetBounds() : this.wheelBounds).Contains(v))
				{
					this.dragging = true;
					vector.x = this.wheelCenter.x - v.x;
					vector.y = this.wheelCenter.y - v.y;
					float num = UnityEngine.Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
					// Clamping to the radius lets a larger input area still work, since points
					// beyond the rim give saturation 1.
					num = UnityEngine.Mathf.Clamp(num, 0f, this.wheelBounds.width * 0.5f);
					// Angle is 0 when the cursor is right of center. The y test unfolds Angle's
					// 0..180 into 0..360: a cursor at greater y than the center gives vector (0,
					// -d), angle 90, then 270, hue 0.75.
					float num2 = UnityEngine.Vector3.Angle(new UnityEngine.Vector3(-1f, 0f, 0f), vector);
					if (vector.y < 0f)
					{
						num2 = 360f - num2;
					}
					this.hsb.hue = num2 / 360f;
					this.hsb.saturation = num / (this.wheelBounds.width * 0.5f);
				}
			}
			this.hsb.brightness = this.Lerp(this.valueRange.x, this.valueRange.y, this.brightnessSlider.Value);
			// 0.017453292 converts degrees to radians. Hue 0.75 gives cos 0 and -sin 1, so the
			// handle sits at greater y, where the cursor was. handleRadius is subtracted so the
			// handle stays inside the wheel at saturation 1.
			float num3 = UnityEngine.Mathf.Cos(this.hsb.hue * 360f * 0.017453292f);
			float num4 = -UnityEngine.Mathf.Sin(this.hsb.hue * 360f * 0.017453292f);
			UnityEngine.Vector2 vector2 = new UnityEngine.Vector2(num3, num4) * (this.wheelBounds.width - this.handleRadius) * this.hsb.saturation * 0.5f;
			this.handleImage.MoveToX(this.wheelCenter.x + this.handleOffset.x + vector2.x);
			this.handleImage.MoveToY(this.wheelCenter.y + this.handleOffset.y + vector2.y);
			UnityEngine.Color color = this.hsb.ToUnityColor();
			this.handleImage.Tint = this.InverseLerp(this.valueRange.x, this.valueRange.y, color);
			// The slider shows the current hue and saturation at full brightness. The wheel is
			// tinted grey by the normalized brightness.
			HsbColor fullBrightness = new HsbColor(this.hsb.hue, this.hsb.saturation, 1f);
			this.brightnessSlider.Tint = fullBrightness.ToUnityColor();
			this.brightnessSlider.Tint.a = 1f;
			this.wheelImage.Tint = UnityEngine.Color.white * UnityEngine.Mathf.Clamp01(this.InverseLerp(this.valueRange.x, this.valueRange.y, this.hsb.brightness));
			this.wheelImage.Tint.a = 1f;
		}

		public UnityEngine.Color ColorToValue(UnityEngine.Color color)
		{
			return this.InverseLerp(this.valueRange.x, this.valueRange.y, color);
		}

		private void OnSliderChanged(Magic.Gui.Unity.Controls.Slider slider)
		{
			this.valueChanged.Invoke();
		}
	}
}
