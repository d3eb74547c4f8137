/*
 * Keeps the throttle, brake and steer amounts for one touch-driven race control scheme. Update
 * zeroes all three each frame, sets throttle to 1 when auto-throttle is on, and then calls the
 * base update. The overrides read the arrow keys into steer and throttle, let the pedals override
 * throttle, and pass each touch start and end to both pedals.
 */
using UnityEngine;

namespace RaceControls
{
	public class SteeringControl : TouchControl
	{
		protected bool AutoThrottle;

		protected Pedal BrakePedal;

		protected Pedal ThrottlePedal;

		protected float BrakeAmount;

		protected float SteerAmount;

		protected float ThrottleAmount;

		public SteeringControl(string name, string descShort, bool autoThrottle) : base(name, descShort)
		{
			AutoThrottle = autoThrottle;
			// Both pedals start with a zero-sized rectangle.
			BrakePedal = new Pedal("Brake", new Rect(0f, 0f, 0f, 0f));
			ThrottlePedal = new Pedal("Throttle", new Rect(0f, 0f, 0f, 0f));
		}

		public bool HasAutoThrottle()
		{
			return AutoThrottle;
		}

		public Pedal GetBrakePedal()
		{
			return BrakePedal;
		}

		public Pedal GetThrottlePedal()
		{
			return ThrottlePedal;
		}

		public float GetBrakeAmount()
		{
			return BrakeAmount;
		}

		public float GetSteerAmount()
		{
			return SteerAmount;
		}

		public float GetThrottleAmount()
		{
			return ThrottleAmount;
		}

		/// <summary>
		/// The base class handles the touch end first, then each pedal receives the lifted finger
		/// id.
		/// </summary>
		protected override void OnTouchEnded(int fingerId)
		{
			base.OnTouchEnded(fingerId);
			BrakePedal.OnTouchEnded(fingerId);
			ThrottlePedal.OnTouchEnded(fingerId);
		}

		public override void Update()
		{
			// These are reset before base.Update on every call, so amounts from the previous frame
			// never carry over.
			ThrottleAmount = 0f;
			BrakeAmount = 0f;
			SteerAmount = 0f;
			if (AutoThrottle)
			{
				ThrottleAmount = 1f;
			}
			base.Update();
		}

		protected override void OnReset()
		{
			SteerAmount = 0f;
			// Left takes precedence over right. Up gives throttle 1, down gives -1 and neither
			// gives 0. Throttle is assigned on every path, so this replaces any value set earlier
			// in the frame.
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				SteerAmount = -1f;
			}
			else if (Input.GetKey(KeyCode.RightArrow))
			{
				SteerAmount = 1f;
			}
			ThrottleAmount = Input.GetKey(KeyCode.UpArrow) ? 1f : (Input.GetKey(KeyCode.DownArrow) ? -1f : 0f);
		}

		protected override void ProcessTouches()
		{
			base.ProcessTouches();
			// The brake takes precedence: with both pedals pressed, throttle is -1. With neither
			// pressed, throttle keeps whatever value it already had.
			if (BrakePedal.IsPressed())
			{
				ThrottleAmount = -1f;
			}
			else if (ThrottlePedal.IsPressed())
			{
				ThrottleAmount = 1f;
			}
		}

		protected override void OnTouchActive(Touch touch)
		{
			base.OnTouchActive(touch);
			BrakePedal.OnTouchActive(touch);
			ThrottlePedal.OnTouchActive(touch);
		}

		public virtual void Reset()
		{
		}

		/// <summary>
		/// This scheme reports that it cannot steer; subclasses may override it.
		/// </summary>
		public virtual bool CanSteer()
		{
			return false;
		}

		public virtual void HandleInput(RaceInputControls inputControls)
		{
		}
	}
}
