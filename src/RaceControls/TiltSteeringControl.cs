using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace RaceControls
{
	/// <summary>
	/// Control group accelerometer
	/// </summary>
	public class TiltSteeringControl : SteeringControl
	{
		/// <summary>
		/// ANGULAR_GAIN
		/// </summary>
		private const float ANGULAR_GAIN = 4.0f;
		/// <summary>
		/// GAIN_SCALAR
		/// </summary>
		private const float GAIN_SCALAR = 0.5f;
		/// <summary>
		/// Gain applied to the tilt readout, derived from the sensitivity
		/// </summary>
		private static float NORMALIZE_TARGET = 1.0f;

		/// <summary>
		/// gainCurveCenter
		/// </summary>
		private static float gainCurveCenter = 0.5f;

		/// <summary>
		/// Set up rect
		/// </summary>
		public TiltSteeringControl(string name, bool split)
			: base(name, split ? "TA" : "TM", split)
		{
			UnityEngine.Rect r;

			// With auto-throttle the brake pedal spans the full panel width. Otherwise the panel
			// is split: brake on the left half, throttle on the right.
			if (this.AutoThrottle)
			{
				r = new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, this.PanelHeight);
				this.BrakePedal.BoundingClientRect = r;
			}
			else
			{
				r = new UnityEngine.Rect(0, 0, UnityEngine.Screen.width * 0.5f, this.PanelHeight);
				this.BrakePedal.BoundingClientRect = r;

				r = new UnityEngine.Rect(UnityEngine.Screen.width * 0.5f, 0, UnityEngine.Screen.width * 0.5f, this.PanelHeight);
				this.ThrottlePedal.BoundingClientRect = r;
			}
		}

		/// <summary>
		/// Sets the sensitivity (0.5 is default) and derives the gain from it:
		/// below 0.5 it runs from 0.5 to 1, above 0.5 from 1 to 4.
		/// </summary>
		/// <param name="value">Sensitivity</param>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetSensitivity(float value)
		{
			// Mathf.Lerp clamps its factor, so gain stays within 0.5..4. Example: 0.25 gives 0.75,
			// 0.5 gives 1, 0.75 gives 2.5, and 1 gives 4.
			gainCurveCenter = value;

			if (value < 0.5f)
			{
				float normalized = value * 2f;
				NORMALIZE_TARGET = Mathf.Lerp(0.5f, 1f, normalized);
			}
			else
			{
				float normalized = (value - 0.5f) * 2f;
				NORMALIZE_TARGET = Mathf.Lerp(1f, 4f, normalized);
			}
		}

		/// <summary>
		/// Gets the sensitivity
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public float GetSensitivity()
		{
			return gainCurveCenter;
		}

		public override void Reset()
		{
			base.Reset();

			var userConfig = State.EnsureRoot<ProfileManager>().CurrentProfile.Controls;

			string sensitivity;

			if (userConfig.TryGetValue(this.ControlName + "Sensitivity", out sensitivity))
			{
				// float.Parse throws on text it cannot parse.
				this.SetSensitivity(float.Parse(sensitivity));
			}
			else
			{
				this.SetSensitivity(0.5f);
			}
		}

		public override bool CanSteer()
		{
			base.CanSteer();

			var userConfig = State.EnsureRoot<ProfileManager>().CurrentProfile.Controls;

			bool changes;
			string val;
			if (userConfig.TryGetValue(this.ControlName + "Sensitivity", out val))
			{
				changes = !val.Equals(this.GetSensitivity().ToString());
			}
			else
			{
				changes = true;
			}
			// Always stores the current sensitivity. The return value reports only whether it
			// differed from what was stored before.
			userConfig[this.ControlName + "Sensitivity"] = (this.GetSensitivity()).ToString();

			return changes;
		}

		/// <inheritdoc />
		public override void Update()
		{
			base.Update();
			
			// Tilt is doubled and scaled by the gain, then clamped to -1..1. Example: x = 0.3 at
			// gain 2.5 gives 1.5, clamped to 1.
			this.BrakeAmount = Input.acceleration.x * 2f * NORMALIZE_TARGET;


			float steerDeadZone = 0f;
			
			if (Math.Abs(this.BrakeAmount) < steerDeadZone)
			{
				this.BrakeAmount = 0f;
			}
			
			this.BrakeAmount = Math.Min(this.BrakeAmount - steerDeadZone, 1f);
			this.BrakeAmount = Math.Max(this.BrakeAmount + steerDeadZone, -1f);
		}
	}
}
