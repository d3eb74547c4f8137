/*
 * Fades the Tint alpha of a control and all its descendants to a target, holds it, then reports
 * completion. Start begins the StartDelay wait on delayTimer. Update, called each frame, advances
 * that timer, steps the alpha until it reaches TargetAlpha, then runs holdTimer for HoldDuration.
 * After that, OnFinished runs and IsRunning turns false.
 */
using Magic.Gui.Unity.Controls;
using System;
using UnityEngine;
using ColorPicking;

namespace Records {
	public class AlphaFader {
		public float TargetAlpha;
		public Action OnFinished;
		public Control Control;
		public float Duration;

		public float HoldDuration;
		public float StartDelay;

		private float alphaSpeed;
		private bool fading;
		private bool running;
		private DelayTimer holdTimer;
		private DelayTimer delayTimer;

		public AlphaFader(Control A_1, float A_2, float A_3, Action A_4, float A_5 = 0f, float A_6 = 0f) {
			this.StartDelay = A_5;
			this.HoldDuration = A_6;

			this.Control = A_1;
			this.Duration = A_2;
			this.TargetAlpha = A_3;
			this.OnFinished = A_4;

			this.delayTimer = new DelayTimer(this.StartDelay, OnDelayFinished);

			// The rate is fixed from the alpha at construction. For example, fading from 0 to 1
			// over 0.3 gives about 3.33 per second.
			float num = Control.Tint.a;
			float num2 = this.TargetAlpha - num;
			this.alphaSpeed = num2 / this.Duration;
		}

		public bool IsRunning() {
			return this.running;
		}

		public void Start() {
			this.running = true;
			this.delayTimer.Start();
		}

		public void Update() {
			if (!this.running) {
				return;
			}
			if (this.delayTimer != null) {
				this.delayTimer.Update(Time.deltaTime);
			}
			if (this.fading) {
				float num = this.alphaSpeed * Time.deltaTime;
				this.SetAlphaRecursive(Control, Control.Tint.a + num);
				// Reaching or passing the target in the direction of travel ends the fade, and a
				// zero rate ends it at once.
				bool flag = this.alphaSpeed <= 0f && Control.Tint.a <= this.TargetAlpha;
				bool flag2 = this.alphaSpeed > 0f && Control.Tint.a >= this.TargetAlpha;
				if (flag || flag2) {
					Control.Tint.a = this.TargetAlpha;
					this.fading = false;
					this.holdTimer = new DelayTimer(this.HoldDuration, OnHoldFinished);
					this.holdTimer.Start();
					// The hold timer first advances on the next Update.
					return;
				}
			}
			if (this.holdTimer != null) {
				this.holdTimer.Update(Time.deltaTime);
			}
		}

		private void OnHoldFinished() {
			this.holdTimer = null;
			this.running = false;
			if (this.OnFinished != null) {
				this.OnFinished();
			}
		}

		private void OnDelayFinished() {
			this.fading = true;
			this.delayTimer = null;
		}

		/// <summary>
		/// Every descendant gets the same alpha, which replaces any alpha of its own.
		/// </summary>
		private void SetAlphaRecursive(Control A_1, float A_2) {
			A_1.Tint.a = A_2;
			for (int k = 0; k < A_1.GetChildren().Count; k++) {
				this.SetAlphaRecursive(A_1.GetChildren()[k], A_2);
			}
		}
	}
}
