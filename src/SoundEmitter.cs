using UnityEngine;

/// <summary>
/// A sound of the track scene (wind, crowd...): it plays once the race lets it emit and pauses with the race.
/// </summary>
public class SoundEmitter : MonoBehaviour
{
	public bool StartEmitting;

	/// <summary>Pauses the sound, or plays it again when it may emit.</summary>
	public void A(bool paused)
	{
		// A GameObject without an AudioSource makes this call do nothing.
		AudioSource source = base.GetComponent<AudioSource>();
		if (source == null)
		{
			return;
		}
		// Unpausing plays the sound only when StartEmitting is set; otherwise it stays silent.
		if (paused)
		{
			source.Pause();
		}
		else if (this.StartEmitting)
		{
			source.Play();
		}
	}
}
