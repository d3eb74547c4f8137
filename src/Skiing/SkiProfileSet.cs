/*
 * Holds five surface profiles that ApplySettings rebuilds from speed, carve and grip settings
 * divided by 100, each slot with its own fixed bounds. Callers then read one slot per weather
 * through ForWeather or blend neighbouring slots through BlendProfile. Both read the array
 * directly, so ApplySettings must run first or they meet null entries.
 */
using Magic.Game.Common.User;
using Core;

namespace Skiing
{
	public class SkiProfileSet
	{
		/// <summary>
		/// Slots 0 to 4 stay null until ApplySettings fills them, and BlendProfile treats them as
		/// an ordered sequence.
		/// </summary>
		private SurfaceProfile[] profiles = new SurfaceProfile[5];
		public SkiProfileSet()
		{
		}
		/// <summary>
		/// Returns the stored instance rather than a copy, so changing it alters the set. ICE maps
		/// to slot 1, SNOW to slot 3, and SUN and every other weather to slot 2.
		/// </summary>
		public SurfaceProfile ForWeather(Weather weather)
		{
			switch (weather)
			{
			case Weather.SUN:
				return profiles[2];
			case Weather.SNOW:
				return profiles[3];
			case Weather.ICE:
				return profiles[1];
			default:
				return profiles[2];
			}
		}
		/// <summary>
		/// Scales blend to a level near 0 to 255 by truncation and splits it into four bands of 64,
		/// each blending two neighbouring slots. Lerp weights its first argument by t, so level 0
		/// gives slot 0 and level 64 gives exactly slot 1. A blend of 0.5 gives level 127 and t =
		/// 63/64, which is 63/64 of slot 2 plus 1/64 of slot 1.
		/// </summary>
		public SurfaceProfile BlendProfile(double blend)
		{
			int level = (int)(blend * 255.0);
			SurfaceProfile profile = new SurfaceProfile();
			if (level < 64)
			{
				profile.Lerp(profiles[1], profiles[0], (double)level / 64.0);
			}
			else if (level < 128)
			{
				profile.Lerp(profiles[2], profiles[1], (double)(level - 64) / 64.0);
			}
			else if (level < 192)
			{
				profile.Lerp(profiles[3], profiles[2], (double)(level - 128) / 64.0);
			}
			else
			{
				// The last band divides by 63, so level 255 (blend 1.0) reaches t = 1, exactly
				// slot 4. A blend below 0 or above 1 gives t outside 0 to 1 and extrapolates.
				profile.Lerp(profiles[4], profiles[3], (double)(level - 192) / 63.0);
			}
			return profile;
		}
		/// <summary>
		/// Rebuilds all five slots. scale divides the damping and stiffness bounds of slots 0 to 2
		/// only, while slots 3 and 4 use fixed numbers. Carve is doubled after the division by 100,
		/// so a carve of 50 becomes 1.0.
		/// </summary>
		public void ApplySettings(RaceControls.SkiSettings settings, double scale = 1.0)
		{
			if (Core.Globals.isTrace())
			{
				Core.Globals.trace(LogCat.PHYSICS, "SetSkiSettings, speed = " + settings.speed + ", carve = " + settings.carve + ", grip = " + settings.grip, null);
			}
			double divisor = scale;
			double speed = (double)settings.speed / 100.0;
			double carve = (double)settings.carve / 100.0 * 2.0;
			double grip = (double)settings.grip / 100.0;
			profiles[0] = BuildProfile(speed, carve, grip, 0.65, 0.013, 0.0, 1.1, 28.0, 160.0, 37.0, 220.0, 150.0, 230.0, 0.7, 0.15 / divisor, 1.5 / divisor, 0.25 / divisor, 2.1 / divisor, 0.05 / divisor, 2.1 / divisor, 0.05 / divisor, 0.3 / divisor, 0.0 / divisor, 0.6 / divisor, 0.0 / divisor, 0.75 / divisor);
			profiles[1] = BuildProfile(speed, carve, grip, 0.65, 0.013, 0.0, 1.1, 28.0, 160.0, 37.0, 220.0, 150.0, 230.0, 0.7, 0.3 / divisor, 3.0 / divisor, 0.5 / divisor, 4.2 / divisor, 0.1 / divisor, 4.2 / divisor, 0.1 / divisor, 0.6 / divisor, 0.0 / divisor, 1.8 / divisor, 0.0 / divisor, 1.5 / divisor);
			profiles[2] = BuildProfile(speed, carve, grip, 0.5, 0.015, 0.0, 1.1, 28.0, 160.0, 37.0, 220.0, 150.0, 230.0, 0.5, 1.0 / divisor, 4.0 / divisor, 3.1 / divisor, 6.2 / divisor, 1.5 / divisor, 5.0 / divisor, 0.2 / divisor, 0.6 / divisor, 0.2 / divisor, 1.8 / divisor, 0.2 / divisor, 1.5 / divisor);
			profiles[3] = BuildProfile(speed, carve, grip, 1.0, 0.03, 0.002, 0.8, 28.0, 180.0, 37.0, 240.0, 150.0, 280.0, 0.4, 0.6, 4.0, 2.1, 6.2, 1.5, 5.0, 0.3, 0.6, 0.0, 1.8, 0.0, 1.5);
			profiles[4] = BuildProfile(speed, carve, grip, 1.0, 0.03, 0.015, 0.8, 28.0, 180.0, 37.0, 240.0, 150.0, 280.0, 0.4, 0.6, 4.0, 2.1, 6.2, 1.5, 5.0, 0.3, 0.6, 0.0, 1.8, 0.0, 1.5);
		}
		/// <summary>
		/// Raises each setting to its curve exponent, then uses it as a weight between a min bound
		/// (weight 0) and a max bound (weight 1). Speed sets drag, which falls as speed rises;
		/// carve sets the three thresholds; grip sets both damping and stiffness. Speed 50 in slot
		/// 2 gives 0.5^0.5 ≈ 0.707 and drag (1 − 0.707)·0.015 ≈ 0.0044.
		/// </summary>
		private SurfaceProfile BuildProfile(double speed, double carve, double grip, double speedCurve, double dragScale, double dragOffset, double carveCurve, double threshold0Min, double threshold0Max, double threshold1Min, double threshold1Max, double threshold2Min, double threshold2Max, double gripCurve, double damping0Min, double damping0Max, double damping1Min, double damping1Max, double damping2Min, double damping2Max, double stiffness0Min, double stiffness0Max, double stiffness1Min, double stiffness1Max, double stiffness2Min, double stiffness2Max)
		{
			SurfaceProfile profile = new SurfaceProfile();
			speed = Scheduling.MathUtil.Pow(speed, speedCurve);
			profile.Drag = (1.0 - speed) * dragScale + dragOffset;
			carve = Scheduling.MathUtil.Pow(carve, carveCurve);
			profile.Thresholds[0] = (1.0 - carve) * threshold0Min + carve * threshold0Max;
			profile.Thresholds[1] = (1.0 - carve) * threshold1Min + carve * threshold1Max;
			profile.Thresholds[2] = (1.0 - carve) * threshold2Min + carve * threshold2Max;
			grip = Scheduling.MathUtil.Pow(grip, gripCurve);
			profile.Damping[0] = (1.0 - grip) * damping0Min + grip * damping0Max;
			profile.Damping[1] = (1.0 - grip) * damping1Min + grip * damping1Max;
			profile.Damping[2] = (1.0 - grip) * damping2Min + grip * damping2Max;
			profile.Stiffness[0] = (1.0 - grip) * stiffness0Min + grip * stiffness0Max;
			profile.Stiffness[1] = (1.0 - grip) * stiffness1Min + grip * stiffness1Max;
			profile.Stiffness[2] = (1.0 - grip) * stiffness2Min + grip * stiffness2Max;
			return profile;
		}
	}
}
