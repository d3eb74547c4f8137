/*
 * Spins an image one full turn every 0.75 seconds while it is visible, with visibility itself
 * serving as the running flag. Start shows the image and resets the phase. Update, called each
 * frame, adds elapsed time divided by SecondsPerTurn to the phase and wraps it to 0 on reaching 1.
 * lastTime of -1 marks an untimed start, so the first Update after Start adds no rotation.
 */
using Core;
using UnityEngine;

namespace ColorPicking
{
	public class ImageSpinner
	{
		public Magic.Gui.Unity.Controls.Image Image;
		private float lastTime;
		private float phase;
		private const float SecondsPerTurn = 0.75f;
		private const float DegreesPerTurn = 360f;

		public ImageSpinner(Magic.Gui.Unity.Controls.Image image)
		{
			this.Image = image;
			if (this.Image != null)
			{
				this.Image.Visible = false;
			}
		}

		public bool IsSpinning()
		{
			return this.Image != null && this.Image.Visible;
		}

		public void Start()
		{
			this.lastTime = -1f;
			this.phase = 0f;
			if (this.Image != null)
			{
				this.Image.Visible = true;
			}
		}

		public void StopSpinning()
		{
			if (this.Image != null)
			{
				this.Image.Visible = false;
			}
		}

		public void Update()
		{
			if (this.Image != null && this.Image.Visible)
			{
				if (this.lastTime < 0f)
				{
					this.lastTime = Globals.AppTime();
				}
				float value = Globals.AppTime() - this.lastTime;
				this.lastTime = Globals.AppTime();
				float num = this.phase + value / SecondsPerTurn;
				this.phase = Mathf.Clamp(num, -1f, 1f);
				if (this.phase == -1f || this.phase == 1f)
				{
					this.phase = 0f;
				}
				this.Image.RotateTo(this.phase * DegreesPerTurn, true);
			}
		}
	}
}
