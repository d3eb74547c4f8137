using System;
using Magic.Gui.Unity.Controls;

namespace RaceControls
{
	/// <summary>
	/// Control group element
	/// </summary>
	public class TouchControl : ICloneable
	{
		/// <summary>
		/// Control name
		/// </summary>
		public string ControlName;
		public string descShort;
		/// <summary>
		/// Panel height
		/// </summary>
		protected float PanelHeight;

		/// <summary>
		/// CTOR
		/// </summary>
		public TouchControl(string name, string descShort)
		{
			// Read once at construction: 80% of the screen height, e.g. 1080 px gives 864. Later
			// screen size changes are not picked up.
			this.PanelHeight = UnityEngine.Screen.height * 0.8f;
			this.ControlName = name;
			this.descShort = descShort;
		}

		public object Clone()
		{
			// Shallow copy: reference fields added by subclasses stay shared with the original.
			return MemberwiseClone();
		}

		/// <summary>
		/// Touch ended or cancelled
		/// </summary>
		protected virtual void OnTouchEnded(int fingerId)
		{
		}

		/// <summary>
		/// Processes the current touches
		/// </summary>
		public virtual void Update()
		{
			this.ProcessTouches();
		}

		/// <summary>
		/// Resets the control
		/// </summary>
		protected virtual void OnReset()
		{
		}

		/// <summary>
		/// Primary touch processing loop
		/// </summary>
		protected virtual void ProcessTouches()
		{
			for (int i = 0; i != RootNode.TouchInputs.Length; i++)
			{
				UnityEngine.Touch t = RootNode.TouchInputs[i];
				int fingerId = t.fingerId;

				// Ended and Canceled both end the touch; every other phase counts as active.
				if (t.phase != UnityEngine.TouchPhase.Ended && t.phase != UnityEngine.TouchPhase.Canceled)
				{
					this.OnTouchActive(t);
				}
				else
				{
					this.OnTouchEnded(fingerId);
				}
			}
		}

		/// <summary>
		/// Touch active
		/// </summary>
		protected virtual void OnTouchActive(UnityEngine.Touch touch)
		{
		}
	}
}
