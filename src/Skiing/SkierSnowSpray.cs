/*
 * Emits snow-spray particles from the skier's model emitters while the skier's status is below
 * FINISHANIMATION. Particle size and velocity depend on the board's speed difference, how vertical
 * speed compares with height above ground, overall speed and snow condition. Large particles are
 * added on every fifteenth frame.
 */
using Magic.Game.Common.User;
using RaceControls;
using UnityEngine;

namespace Skiing {
	public class SkierSnowSpray {
		private bool         initialized;
		private float        baseParticleSize;
		private BoardPhysics board;
		private SkierPhysics skier;
		private Weather      snowCondition;

		public SkierSnowSpray(SkierPhysics skier, BoardPhysics board, Weather snowCondition) {
			this.skier         = skier;
			this.board         = board;
			this.snowCondition = snowCondition;
		}

		public void                      EmitSnowSpray(int frame) {
			if ((int) skier.GetStatus() >= (int) SkierBase.SkierStatus.FINISHANIMATION) return;
			if (!initialized) {
				initialized = true;
				// The base size is cached once, because later calls overwrite minSize on these
				// emitters and re-reading it would compound the scaling.
				if (skier.ModelSetup.SkierSnowParticles.Length > 0)
					baseParticleSize = skier.ModelSetup.SkierSnowParticles[0].minSize;
				else
					baseParticleSize = 0.5f;
			}
			var intensityC = Mathf.Abs((float) board.previousSpeed - (float) board.previousVerticalSpeed);
			var       intensityX = 0f;
			// Intensity is nonzero only when |vertical speed| exceeds |height|; vertical speed 3
			// and height 0.5 give 0.5, capped at 1.
			if (Mathf.Abs((float)skier.GetVerticalSpeed())>Mathf.Abs((float)skier.GetHeightAboveGround()))
				intensityX = Mathf.Min(1f, Mathf.Abs((float)skier.GetVerticalSpeed() - (float)skier.GetHeightAboveGround())/5f);
			if (!(skier.IsAirborne() || skier.IsInactive() || intensityX <= 0.0)) {
				// Speed 15 gives 0.5 and speed 30 gives 1.25; the clamp keeps every other speed
				// inside that range.
				var kp = ((float)skier.Speed() - 5)/20f;
				kp = Mathf.Clamp(kp, 0.5f, 1.25f);
				var velU = board.GetBoardRight().ToVector3() * intensityC*kp * 0.5f + board.GetBoardForward().ToVector3();
				var wK0 = 1.0f;
				var wKL = 1.0f;
				// ICE shrinks both particle kinds, while SNOW enlarges the regular spray and
				// shrinks the large particles.
				if (snowCondition == Weather.ICE) {
					wKL = 0.8f;
					wK0 = 0.7f;
				} else if (snowCondition == Weather.SNOW) {
					wKL = 1.2f;
					wK0 = 0.4f;
				}
				if (board.previousSpeed - board.previousVerticalSpeed < 0.0) {
					velU *= -1;
				}

				foreach (ParticleEmitter particleEmitter in skier.ModelSetup.SkierSnowParticles) {
					float num5 = baseParticleSize * kp * intensityX * wKL;
					particleEmitter.minSize       = num5;
					particleEmitter.maxSize       = num5 * 1.2f;
					particleEmitter.worldVelocity = velU;
					particleEmitter.Emit(1);
				}
				// Large particles come only on frames divisible by 15 and only when intensity
				// exceeds 0.2.
				if (frame % 15 == 0 && intensityX > 0.2f) {
					var num6 = 2.5f * intensityX*wK0;
					foreach (ParticleEmitter particleEmitter2 in skier.ModelSetup.SkierLargeSnowParticles) {
						particleEmitter2.minSize       = num6;
						particleEmitter2.maxSize       = num6 * 1.2f;
						particleEmitter2.worldVelocity = board.GetLastVelocityDelta().ToVector3() * 0.5f;
						particleEmitter2.Emit(1);
					}
				}
			}
		}
	}
}
