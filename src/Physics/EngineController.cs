/*
 * Simulates engine speed as a powered connection. Update turns throttle and the torque curve into
 * a new RPM and drive values. When the clutch is engaged or blending, Average instead sets RPM
 * from the mean of up to two outputs. StartBlend begins a clutch blend that Average advances each
 * step until engagement reaches 1, and Average holds RPM at or above the curve's BlendRpm.
 */
using Scheduling;

namespace Physics
{
	public class EngineController : PoweredConnection
	{
		public float ClutchEngagement;

		public EngineCurve EngineData;

		public bool IsNeutral;

		public bool IsOverdrive;

		public float CurrentRpm;

		public float Throttle;

		private float blendTargetRpm;

		private float blendDuration;

		private bool isBlending;

		/// <summary>
		/// True while a clutch blend is running; Gearbox makes no shift decisions then.
		/// </summary>
		public bool IsReady
		{
			get
			{
				return isBlending;
			}
		}

		/// <summary>
		/// With the clutch fully open and no blend, the outputs are ignored and RPM is only raised
		/// to BlendRpm. Otherwise the mean of the outputs, converted to RPM, becomes the new RPM.
		/// </summary>
		public override float Average(float timeStep)
		{
			float sum = 0f;
			int count = 0;
			if (ClutchEngagement == 0f && !isBlending)
			{
				CurrentRpm = (float)MathUtil.Max((double)CurrentRpm, (double)EngineData.BlendRpm);
				return FromRpm(CurrentRpm);
			}
			for (int i = 0; i < 2; i++)
			{
				PoweredConnection output = Outputs[i];
				if (output != null)
				{
					sum += output.Average(timeStep);
					count++;
				}
			}
			sum /= count;
			float rpm = ToRpm(sum);
			if (isBlending)
			{
				float engagement = ClutchEngagement;
				// During a blend the new RPM is mixed with the old one by engagement: 0.25, output
				// 2000 and current 3000 give 2750.
				rpm = rpm * engagement + CurrentRpm * (1f - engagement);
				if (rpm > blendTargetRpm || Throttle == 0f)
				{
					// Engagement rises by timeStep/(blendDuration/40) once RPM passes the target
					// or throttle is released. With duration 2 and step 0.01 it adds 0.2, so five
					// steps end the blend.
					float divisor = 40f;
					float period = blendDuration / divisor;
					engagement += 1f / period * timeStep;
					ClutchEngagement = engagement;
					if (engagement >= 1f)
					{
						isBlending = false;
					}
				}
			}
			Force = sum;
			CurrentRpm = (float)MathUtil.Max((double)rpm, (double)EngineData.BlendRpm);
			Force = FromRpm(CurrentRpm);
			return sum;
		}

		public override bool Bind(Mechanisms.VehicleController vehicle)
		{
			if (base.Bind(vehicle))
			{
				EngineData = vehicle.Data.EngineTorque;
				if (EngineData == null)
				{
					Core.Globals.AssertFail("Wheeled vehicle data has no engine part");
					return false;
				}
				return true;
			}
			return false;
		}

		public override void Reset()
		{
			Throttle = 0f;
			ClutchEngagement = 0f;
			CurrentRpm = 0f;
			isBlending = false;
			blendTargetRpm = 0f;
			blendDuration = 0f;
			IsNeutral = false;
			IsOverdrive = false;
			base.Reset();
		}

		/// <summary>
		/// Torque is cut at redline, which overdrive reaches 10% later. RPM changes per call by
		/// (torque − DampingRate)/(FinalDrive·TransmissionRatio), independent of timeStep; with the
		/// defaults, torque 200 gives (200−160)/4 = 10.
		/// </summary>
		public override void Update(float timeStep)
		{
			float torque = 0f;
			float rpmScale = 1f;
			if (IsOverdrive)
			{
				rpmScale = 0.9f;
			}
			if (CurrentRpm * rpmScale < EngineData.RedlineRpm)
			{
				torque = GetTorque(CurrentRpm) * Throttle;
			}
			float finalDriveInverse = 1f / EngineData.FinalDrive;
			float ratioInverse = 1f / EngineData.TransmissionRatio;
			float damping = EngineData.DampingRate;
			float delta = (torque - damping) * finalDriveInverse * ratioInverse;
			float newRpm = CurrentRpm + delta;
			// While blending or in neutral with throttle applied, RPM above ShiftRpm (4500 by
			// default) is pinned to ShiftRpm.
			if (isBlending || IsNeutral)
			{
				float scaledRpm = CurrentRpm * rpmScale;
				if (scaledRpm > EngineData.ShiftRpm)
				{
					if (Throttle > 0f)
					{
						CurrentRpm = EngineData.ShiftRpm;
						newRpm = EngineData.ShiftRpm;
					}
				}
			}
			// Falling RPM sets Speed to a drag proportional to RPM, but only when the vehicle
			// moves faster than 5 in either direction. Rising or steady RPM sets Speed to the
			// torque.
			if (newRpm < CurrentRpm)
			{
				if (MathUtil.Abs((double)GetBoundState().CurrentSpeed()) > 5.0)
				{
					Speed = (0f - CurrentRpm) * EngineData.RollingDrag;
				}
			}
			else
			{
				Speed = ((!(damping > torque)) ? torque : 1f);
			}
			// Only with the clutch fully open does Update commit the new RPM; otherwise Average
			// sets it from the outputs.
			if (ClutchEngagement == 0.0)
			{
				CurrentRpm = newRpm;
				Force = FromRpm(CurrentRpm);
			}
			base.Update(timeStep);
		}

		/// <summary>
		/// Cancels any blend but leaves ClutchEngagement as it is.
		/// </summary>
		public void GetInverseGain()
		{
			isBlending = false;
			blendTargetRpm = 0f;
			blendDuration = 0f;
		}

		/// <summary>
		/// Converts radians per second to RPM, so 2π is 60; FromRpm is the inverse.
		/// </summary>
		public float ToRpm(float angularSpeed)
		{
			return (float)(angularSpeed * 60f / 6.283185307);
		}

		/// <summary>
		/// Overdrive reads the curve at 90% of rpm and doubles the result. Without EngineData it
		/// returns 0.
		/// </summary>
		public float GetTorque(float rpm)
		{
			if (EngineData != null)
			{
				float torque = 1f;
				if (IsOverdrive)
				{
					rpm *= 0.9f;
					torque = 2f;
				}
				torque *= EngineData.TorqueAt(rpm);
				return torque;
			}
			return 0f;
		}

		public void StartBlend(float targetRpm, float duration)
		{
			isBlending = true;
			blendTargetRpm = targetRpm;
			blendDuration = duration;
		}

		private float FromRpm(float rpm)
		{
			return (float)(rpm * 6.283185307 / 60f);
		}
	}
}
