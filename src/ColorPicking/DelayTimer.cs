/*
 * One-shot countdown that runs its callback once Update has used up the duration. A remaining
 * value of -1 marks it idle.
 */
using UnityEngine;
using System;

namespace ColorPicking {
	public class DelayTimer {
		private Action callback;
		private float remaining;
		private float duration;
		public DelayTimer(float delay, Action onElapsed)
		{
			callback = onElapsed;
			remaining = -1f;
			duration = delay;
		}

		public bool IsRunning
		{
			get { return remaining >= 0f; }
		}

		public void Stop(bool invokeCallback = true)
		{
			remaining = -1f;
			if (invokeCallback)
			{
				Fire();
			}
		}

		public void Start()
		{
			remaining = duration;
		}

		/// <summary>
		/// With a duration of 0.5 and steps of 0.2, the third call fires and returns true. Later
		/// calls return false until Start runs again.
		/// </summary>
		public bool Update(float elapsed)
		{
			if (this.remaining >= 0f)
			{
				this.remaining -= elapsed;
				if (this.remaining <= 0f)
				{
					this.remaining = -1f;
					this.Fire();
					return true;
				}
			}
			return false;
		}


		private void Fire()
		{
			if (callback != null)
			{
				callback();
			}
		}
	}
}
