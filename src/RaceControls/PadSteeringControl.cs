using UnityEngine;

namespace RaceControls
{
	/// <summary>
	/// Steering by a touch pad on the left half of the screen: the pad is centred where the finger comes down
	/// (PadOrigin) and steers by how far it moves sideways from there. Brake and, without auto throttle, throttle
	/// are on the right half.
	/// </summary>
	public class PadSteeringControl : SteeringControl
	{
		/// <summary>How far (screen width 0..1) from its origin the finger steers fully.</summary>
		private const float PadRange = 0.1f;

		public Vector2 PadOrigin;

		private Pedal PadTouch;

		public PadSteeringControl(string name, bool autoThrottle) : base(name, autoThrottle ? "PA" : "PM", autoThrottle)
		{
			float half = Screen.width * 0.5f;
			PadTouch = new Pedal("Pad", new Rect(0f, 0f, half, PanelHeight));
			if (AutoThrottle)
			{
				BrakePedal.BoundingClientRect = new Rect(half, 0f, half, PanelHeight);
			}
			else
			{
				// Pedal rects have their origin at the bottom left, so brake takes the upper half
				// of the right side and throttle the lower half.
				BrakePedal.BoundingClientRect = new Rect(half, PanelHeight * 0.5f, half, PanelHeight * 0.5f);
				ThrottlePedal.BoundingClientRect = new Rect(half, 0f, half, PanelHeight * 0.5f);
			}
		}

		public Pedal GetPadTouch()
		{
			return PadTouch;
		}

		protected override void OnTouchActive(Touch touch)
		{
			// Read before the touch is applied, so PadOrigin is set only by the touch that takes
			// the pad. Later moves steer relative to it.
			bool wasPressed = PadTouch.IsPressed();
			base.OnTouchActive(touch);
			PadTouch.OnTouchActive(touch);
			if (!wasPressed && PadTouch.IsPressed())
			{
				PadOrigin = PadTouch.Position;
			}
		}

		protected override void OnTouchEnded(int fingerId)
		{
			base.OnTouchEnded(fingerId);
			PadTouch.OnTouchEnded(fingerId);
		}

		protected override void ProcessTouches()
		{
			base.ProcessTouches();
			if (PadTouch.IsPressed())
			{
				// The sideways offset is in screen width. A finger 0.05 right of the origin gives
				// 0.5; 0.1 or more gives full 1.
				SteerAmount = Mathf.Clamp((PadTouch.Position.x - PadOrigin.x) / PadRange, -1f, 1f);
			}
		}
	}
}
