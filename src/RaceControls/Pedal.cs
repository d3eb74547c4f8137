using UnityEngine;

namespace RaceControls
{
	/// <summary>
	/// A touch area (screen pixels, origin bottom left as the touches) held down by one finger at a time
	/// </summary>
	public class Pedal
	{
		public string Name;

		public Rect BoundingClientRect;

		/// <summary>
		/// Last position of the holding finger, relative to the screen (0..1)
		/// </summary>
		public Vector2 Position;

		/// <summary>
		/// -1 means free; any id of 0 or more is the holding finger.
		/// </summary>
		private int fingerId = -1;

		public Pedal(string name, Rect area)
		{
			Name = name;
			BoundingClientRect = area;
		}

		public bool IsPressed()
		{
			return fingerId >= 0;
		}

		/// <summary>
		/// A free pedal is taken by a touch that begins inside its area; the holding finger moves it
		/// </summary>
		public void OnTouchActive(Touch touch)
		{
			// Only a touch that begins inside the area takes a free pedal; a finger sliding in
			// does not. The holder keeps it, and Position keeps tracking, even outside the area.
			if (fingerId < 0 && touch.phase == TouchPhase.Began && BoundingClientRect.Contains(touch.position))
			{
				fingerId = touch.fingerId;
			}
			if (touch.fingerId == fingerId)
			{
				// Divided by the current screen size on every touch.
				Position = new Vector2(touch.position.x / Screen.width, touch.position.y / Screen.height);
			}
		}

		public void OnTouchEnded(int finger)
		{
			if (finger == fingerId)
			{
				fingerId = -1;
			}
		}
	}
}
