using UnityEngine;

namespace RaceControls
{
	/// <summary>
	/// Steering by two touch buttons: a finger on the left third of the screen steers left, on the right third
	/// right, in the middle it brakes; the skier pushes on by himself.
	/// </summary>
	public class DigitalSteeringControl : SteeringControl
	{
		private Pedal LeftButton;

		private Pedal RightButton;

		public DigitalSteeringControl(string name) : base(name, "D", true)
		{
			// Thirds are taken in pixels when the control is built. On a 1080-wide screen: left
			// 0..360, brake 360..720, right 720..1080.
			float third = Screen.width / 3f;
			LeftButton = new Pedal("Left", new Rect(0f, 0f, third, PanelHeight));
			RightButton = new Pedal("Right", new Rect(third * 2f, 0f, third, PanelHeight));
			BrakePedal.BoundingClientRect = new Rect(third, 0f, third, PanelHeight);
		}

		public Pedal GetLeftButton()
		{
			return LeftButton;
		}

		public Pedal GetRightButton()
		{
			return RightButton;
		}

		protected override void OnTouchActive(Touch touch)
		{
			base.OnTouchActive(touch);
			LeftButton.OnTouchActive(touch);
			RightButton.OnTouchActive(touch);
		}

		protected override void OnTouchEnded(int fingerId)
		{
			base.OnTouchEnded(fingerId);
			LeftButton.OnTouchEnded(fingerId);
			RightButton.OnTouchEnded(fingerId);
		}

		protected override void ProcessTouches()
		{
			base.ProcessTouches();
			// Steers only when exactly one side is held. With both or neither, SteerAmount keeps
			// what base.ProcessTouches left.
			if (LeftButton.IsPressed() != RightButton.IsPressed())
			{
				SteerAmount = LeftButton.IsPressed() ? -1f : 1f;
			}
		}
	}
}
