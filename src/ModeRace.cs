/*
 * Base race mode holding the current track, weather and game mode plus pause and replay flags.
 * Pausing sets Unity's time scale to 0, and unpausing restores the last value passed to
 * SetTimeScale, which is reset to 1 on activation.
 */
using Profiles;
using Magic.Game.Common.User;
using UnityEngine;

public abstract class ModeRace : ModePlay {
	public GameMode CurrentGameMode;

	public int CurrentTrackId;

	public string CurrentTrackName;

	public Weather CurrentWeather;

	private float timeScale;

	private bool isPaused;

	private bool isReplay;

	protected ModeRace() { }

	public bool IsPaused {
		get {
			return isPaused;
		}
		protected set {
			isPaused = value;
		}
	}

	public bool IsReplay {
		get {
			return isReplay;
		}
		protected set {
			isReplay = value;
		}
	}

	public override void OnActivate() {
		base.OnActivate();
		CurrentGameMode = GameMode.DEFAULT;
		timeScale = 1f;
		Lod.Enabled = false;
	}

	protected override void OnLateEnable() {
		base.OnLateEnable();
		Lod.CameraTransform = null;
		Lod.Enabled = true;
	}

	public virtual void SetReplayMode(bool replay) {
		IsReplay = replay;
	}

	public virtual void SetPaused(bool paused) {
		IsPaused = paused;
		// The stored timeScale lets unpausing return to a value such as 0.5 rather than always to
		// 1.
		Time.timeScale = (!(IsPaused) ? timeScale : 0f);
	}

	public void SetTimeScale(float scale) {
		timeScale = scale;
		Time.timeScale = scale;
	}
}
