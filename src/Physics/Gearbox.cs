/*
 * Sits between the engine and its outputs and scales speed and force by the ratio Engine.GetTorque
 * returns for CurrentGear, with gear 0 as neutral. When AutoShift is on, each Update first runs
 * the shift logic. That logic runs the clutch delay after ShiftTo and waits out a cooldown. It
 * then leaves neutral into first under throttle, or else shifts up one gear or down as far as the
 * torque comparison allows.
 */
namespace Physics
{
	public class Gearbox : PoweredConnection
	{
		/// <summary>
		/// Seconds to wait after ShiftTo or an upshift; downshifts set 0.75 instead.
		/// </summary>
		private const float ShiftCooldown = 1.5f;

		private const float ClutchDelay = 0.1f;

		public int CurrentGear;

		private Mechanisms.Engine engineSpec;

		private float clutchTimer;

		private float shiftCooldownTimer;

		public bool AutoShift;

		public Gearbox()
		{
			AutoShift = true;
		}

		/// <summary>
		/// In neutral it returns the parent's Force unchanged. Otherwise it averages up to two
		/// outputs, stores that as Force and divides by the gear ratio, so outputs 300 and 500 with
		/// ratio 2 give 200.
		/// </summary>
		public override float Average(float timeStep)
		{
			if (CurrentGear == 0)
			{
				return Parent.Force;
			}
			float sum = 0f;
			int count = 0;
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
			Force = sum;
			float ratio = engineSpec.GetTorque(CurrentGear);
			return sum / ratio;
		}

		/// <summary>
		/// Succeeds only if the base binding works and the vehicle data has a PowerUnit to supply
		/// gear ratios.
		/// </summary>
		public override bool Bind(Mechanisms.VehicleController vehicle)
		{
			if (base.Bind(vehicle))
			{
				engineSpec = vehicle.Data.PowerUnit;
				return ((engineSpec == null) ? true : false) == false;
			}
			return false;
		}

		/// <summary>
		/// Returns to neutral and clears both timers.
		/// </summary>
		public override void Reset()
		{
			CurrentGear = 0;
			clutchTimer = 0f;
			shiftCooldownTimer = 0f;
		}

		/// <summary>
		/// Shifting runs before the ratio is read, so a gear change applies in the same step. Ratio
		/// 3 turns parent speed 30 into 10 and force 100 into 300. Ratio 0 zeroes Speed and leaves
		/// Force as it was.
		/// </summary>
		public override void Update(float timeStep)
		{
			if (Parent == null)
			{
				return;
			}
			if (AutoShift)
			{
				UpdateAutoShift(timeStep);
			}
			float ratio = engineSpec.GetTorque(CurrentGear);
			if (ratio != 0f)
			{
				Speed = Parent.Speed / ratio;
				Force = Parent.Force * ratio;
			}
			else
			{
				Speed = 0f;
			}
			base.Update(timeStep);
		}

		/// <summary>
		/// Starts the clutch delay, so the following UpdateAutoShift calls hold ClutchEngagement at
		/// 0 for 0.1 seconds.
		/// </summary>
		private void ShiftTo(int gear)
		{
			CurrentGear = gear;
			clutchTimer = ClutchDelay;
			shiftCooldownTimer = ShiftCooldown;
		}

		/// <summary>
		/// Estimates engine torque for a gear by converting Force divided by its ratio to RPM and
		/// reading the engine curve there. It returns 0 for a zero ratio or when the parent is not
		/// an EngineController.
		/// </summary>
		private float TorqueAtGear(int gear)
		{
			float ratio = engineSpec.GetTorque(gear);
			if (ratio == 0f)
			{
				return 0f;
			}
			if (Parent == null || !(Parent is EngineController))
			{
				return 0f;
			}
			EngineController engine = Parent as EngineController;
			float shaftSpeed = Force / ratio;
			return engine.GetTorque(engine.ToRpm(shaftSpeed));
		}

		private float SpeedAtGear(int gear)
		{
			float factor = 0f;
			float ratio = engineSpec.GetTorque(gear);
			if (ratio == 0f)
			{
				return 0f;
			}
			return Speed * factor / ratio;
		}

		private void UpdateAutoShift(float deltaTime)
		{
			if (Parent == null || !(Parent is EngineController))
			{
				return;
			}
			EngineController engine = Parent as EngineController;
			EngineCurve curve = engine.EngineData;
			if (curve == null)
			{
				return;
			}
			// A negative gear puts the engine into neutral mode and skips all shifting.
			if (CurrentGear < 0)
			{
				engine.IsNeutral = true;
				return;
			}
			engine.IsNeutral = false;
			// While the clutch timer runs, engagement is held at 0, and it is set to 1 on the step
			// the timer expires.
			if (0f < clutchTimer)
			{
				engine.ClutchEngagement = 0f;
				clutchTimer -= deltaTime;
				if (clutchTimer <= 0f)
				{
					engine.ClutchEngagement = 1f;
				}
			}
			if (engine.IsReady)
			{
				return;
			}
			if (shiftCooldownTimer > 0f)
			{
				shiftCooldownTimer -= deltaTime;
				return;
			}
			// From neutral, any throttle selects first gear through ShiftTo, which starts the
			// clutch delay and the cooldown.
			if (engine.Throttle > 0f && CurrentGear == 0)
			{
				ShiftTo(1);
				return;
			}
			bool shiftedUp = false;
			// The upshift compares torque divided by ratio for the current and next gear and
			// requires the next gear's RPM to be at least BlendRpm. Ratios 3 and 2 with torques
			// 300 and 240 give 100 against 120, so it shifts. Unlike ShiftTo, it starts no clutch
			// delay.
			if (CurrentGear < engineSpec.TorqueSampleCount() && engine.Throttle > 0f && Speed > 0f)
			{
				int gear = CurrentGear;
				int nextGear = gear + 1;
				float nextTorque = TorqueAtGear(nextGear);
				float currentTorque = TorqueAtGear(gear);
				float nextShaftSpeed = Force / engineSpec.GetTorque(nextGear);
				float nextRpm = engine.ToRpm(nextShaftSpeed);
				nextTorque /= engineSpec.GetTorque(nextGear);
				currentTorque /= engineSpec.GetTorque(gear);
				if (nextTorque > currentTorque && nextRpm >= curve.BlendRpm)
				{
					CurrentGear = nextGear;
					shiftedUp = true;
					shiftCooldownTimer = ShiftCooldown;
				}
			}
			if (!shiftedUp)
			{
				bool shiftedDown;
				// Downshifts repeat one gear at a time while the lower gear gives more torque per
				// ratio and its RPM stays at or below ShiftRpm. They stop at first gear.
				do
				{
					shiftedDown = false;
					if (CurrentGear > 1)
					{
						int gear = CurrentGear;
						int lowerGear = gear - 1;
						float lowerTorque = TorqueAtGear(lowerGear);
						float currentTorque = TorqueAtGear(gear);
						float lowerShaftSpeed = Force / engineSpec.GetTorque(lowerGear);
						float lowerRpm = engine.ToRpm(lowerShaftSpeed);
						lowerTorque /= engineSpec.GetTorque(lowerGear);
						currentTorque /= engineSpec.GetTorque(gear);
						if (lowerTorque > currentTorque && lowerRpm <= curve.ShiftRpm)
						{
							CurrentGear = lowerGear;
							shiftedDown = true;
							shiftCooldownTimer = 0.75f;
						}
					}
				}
				while (shiftedDown);
			}
		}
	}
}
