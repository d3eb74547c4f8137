using UnityEngine;

public class ScriptSoundGroup : MagicBehaviour
{
    #region Fields

    public bool PlayOnAwake;

    public float DelayPlaybackSecs;

    public int Priority = 1;

    /// <summary>
    /// Negative means no delayed playback is pending.
    /// </summary>
    private float delayRemainingSecs = -1f;

    private float mFadeFrom;

    private float mFadeSecsRemaining;

    private float mFadeTime;

    private bool mFadingIn;

    private bool mIsPlayingLoop;

    private SoundGroupManager mManager;

    private float mPlayRemainingSecs;

    private float mVolumeGroup = 1f;

    private float mVolumeMax = 1f;

    private bool startedUp;

    private bool isFading;

    public SoundGroupManager.SoundGroup SoundGroup;

    #endregion

    #region Properties

    public AudioSource AudioSource => GetComponent<AudioSource>();

    /// <summary>
    /// Not stored in AudioSource.
    /// </summary>
    public float GroupVolume
    {
        get => this.mVolumeGroup;
        set
        {
            this.mVolumeGroup = value;
            // Reapplies the stored volume so the new group factor reaches the AudioSource.
            this.Volume = this.mVolumeMax;
        }
    }

    /// <summary>
    /// Whether this AudioSource is playing.
    /// </summary>
    /// <remarks>
    /// Combines this AudioSource.isPlaying and whether it was supposed to loop.
    /// </remarks>
    public bool IsPlaying => this.mIsPlayingLoop || AudioSource.isPlaying;

    /// <summary>
    /// Scaled by GroupVolume.
    /// </summary>
    public float Volume
    {
        get => this.mVolumeMax;
        set
        {
            mVolumeMax = value;
            // The AudioSource gets the product: Volume 0.5 with GroupVolume 0.4 gives 0.2.
            float groupVolume = this.mVolumeMax * this.mVolumeGroup;

            // Before Awake, only the value is stored and playback is never started or stopped.
            if (this.startedUp && this.mManager != null)
            {
                if (groupVolume == 0f)
                {
                    this.AudioSource.Stop();
                }
                else if (Priority <= this.mManager.GlobalPriority && this.AudioSource.volume == 0f && this.mIsPlayingLoop)
                {
                    this.AudioSource.Play();	// this looping audio source was stopped while its volume was 0. Now we have to let it play again
                }
            }

            this.AudioSource.volume = groupVolume;
        }
    }

    /// <summary>
    /// Returns true during the fade-in or fade-out animation, until completed.
    /// </summary>
    public bool mFadeIsRunning
    {
        get => this.isFading;
        protected set => this.isFading = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// PlayInternal returns early without a manager, so PlayOnAwake plays only when SetManager has
    /// already run.
    /// </summary>
    public override
void Awake()
    {
        base.Awake();

        this.startedUp = true;

        if (PlayOnAwake)
        {
            if (DelayPlaybackSecs > 0f)
            {
                this.delayRemainingSecs = DelayPlaybackSecs;
            }
            else
            {
                this.PlayInternal();
            }
        }
    }

    public void PlayFadeIn(float dur)
    {
        PlayInternal();
        FadeIn(dur);
    }

    /// <summary>
    /// Plays this AudioSource if its Priority is allowed by the SoundGroup Manager global priority.
    /// </summary>
    public void PlayInternal()
    {
        int playPri = 1;
        if (this.mManager == null)
        {
            return;
        }
        playPri = this.mManager.GlobalPriority;

        this.mPlayRemainingSecs = 0f;
        // A running fade is cancelled, and its starting volume restored, before playing.
        if (mFadeIsRunning)
        {
            mFadeIsRunning = false;
            Volume = mFadeFrom;
        }

        if (Priority <= playPri)
        {
            // After startup a silent source is not started, but a looping one is still marked as
            // playing, so the Volume setter can start it once the volume rises above zero.
            if (!this.startedUp || this.AudioSource.volume > 0f)
            {
                this.AudioSource.Play();
            }
        }

        if (this.AudioSource.loop)
        {
            this.mIsPlayingLoop = true;
        }
    }

    /// <summary>
    /// One-shot playback at a position: loop state, fades and play-until limits are left untouched.
    /// </summary>
    public void PlayAt(Vector3 position)
    {
        int playPri = 1;
        if (this.mManager == null)
        {
            return;
        }
        playPri = this.mManager.GlobalPriority;

        if (Priority <= playPri)
        {
            if (!this.startedUp || this.AudioSource.volume > 0f)
            {
                PlayClipAt(this.AudioSource.clip, position);
            }
        }
    }

    /// <summary>
    /// Plays the current clip from a random point in time.
    /// </summary>
    /// <param name="fadeSecs">Length of the fade-in (in seconds). Pass 0 to disable.</param>
    public void PlayDelayed(float fadeSecs = 0f)
    {
        // let the clip start at any random point (e.g. for wind rustling)
        if (AudioSource.clip != null && !this.mIsPlayingLoop && !AudioSource.isPlaying)
        {
            // A 8-second clip with a random factor of 0.25 starts at 2 seconds. Skipped while
            // already playing, so playback never jumps.
            float timeMax = AudioSource.clip.length;
            float timeRand = UnityEngine.Random.Range(0f, 1f);
            float newTime = timeRand * timeMax;
            AudioSource.time = newTime;
        }

        this.PlayInternal();

        this.FadeIn(fadeSecs);
    }

    public void PlayUntil(float playSecs)
    {
        this.PlayInternal();
        // Set after PlayInternal, which resets it to zero. Compared against the clip position, not
        // against elapsed time.
        this.mPlayRemainingSecs = playSecs;
    }

    public void SetManager(SoundGroupManager manager)
    {
        this.mManager = manager;
    }

    public void StopPlayback()
    {
        AudioSource.Stop();
        this.mIsPlayingLoop = false;
    }

    /// <summary>
    /// Fades out over the given number of seconds (if 0, immediately stop). Keeps Volume.
    /// </summary>
    /// <param name="fadeSecs">Fade secs.</param>
    public void FadeOut(float fadeSecs)
    {
        if (fadeSecs > 0f && GetComponent<AudioSource>().isPlaying)
        {
            // to fade out, fade 'in' in reverse
            // see FadeIn(), but fade the other direction
            this.mFadeSecsRemaining = fadeSecs;
            this.mFadeTime = fadeSecs;
            // The volume from before the fade is kept, so it can be restored after the stop.
            this.mFadeFrom = this.Volume;
            this.mFadeIsRunning = true;
            this.mFadingIn = false;
        }
        else
        {
            this.StopPlayback();
        }
    }

    /// <summary>
    /// Handles delayed playback, scheduled stops and fading.
    /// </summary>
    public void Update()
    {
        // is there a delayed playback?
        if (this.delayRemainingSecs > 0f)
        {
            this.delayRemainingSecs -= Time.deltaTime;
            if (this.delayRemainingSecs < 0f)
            {
                // start it!
                this.PlayInternal();
            }
        }

        // Stops once the clip position reaches the limit set by PlayUntil.
        if (this.mPlayRemainingSecs > 0f && GetComponent<AudioSource>().time >= this.mPlayRemainingSecs)
        {
            this.StopPlayback();
            this.mPlayRemainingSecs = 0f;
        }

        if (mFadeIsRunning)
        {
            this.mFadeSecsRemaining -= Time.deltaTime;
            // Fade-out runs from 1 down to 0, fade-in is inverted to run from 0 up to 1. With a
            // fade time of 2 and 0.5 remaining: 0.25 when fading out, 0.75 when fading in.
            float ratio = this.mFadeSecsRemaining / mFadeTime;
            if (mFadingIn)
            {
                ratio = 1f - ratio;
            }
            Volume = Mathf.Max(0f, ratio) * this.mFadeFrom;
            if (ratio <= 0f || ratio >= 1f)
            {
                mFadeIsRunning = false;
                if (!mFadingIn)
                {
                    this.StopPlayback();
                    // Restored after stopping, so the next play is not silent.
                    Volume = this.mFadeFrom;
                }
            }
        }
    }

    private
    void PlayClipAt(AudioClip clip, Vector3 position)
    {
        AudioSource sourceAudio = AudioSource;

        // A temporary object plays the clip at the position and is destroyed after the clip's
        // length.
        var tempAudio = new GameObject("TempAudio");
        tempAudio.transform.position = position;

        var aSource = tempAudio.AddComponent<AudioSource>();
        aSource.clip = sourceAudio.clip;
        aSource.volume = sourceAudio.volume;
        aSource.rolloffMode = sourceAudio.rolloffMode;
        aSource.minDistance = sourceAudio.minDistance;
        aSource.maxDistance = sourceAudio.maxDistance;
        aSource.Play();

        Destroy(tempAudio, clip.length);
    }

    /// <summary>
    /// Begin fading in with the given fading duration. Afterwards volume stays like it was set (AudioSource.volume).
    /// </summary>
    /// <param name="fadeSecs">The length (in seconds) of the fading process.</param>
    private
    void FadeIn(float fadeSecs)
    {
        if (fadeSecs > 0f)
        {
            this.mFadeSecsRemaining = fadeSecs;
            this.mFadeTime = fadeSecs;
            this.mFadeFrom = this.Volume;
            // Written directly rather than through Volume, because the Volume setter stops
            // playback when given zero.
            this.mVolumeMax = 0f;
            this.AudioSource.volume = 0f;
            this.mFadeIsRunning = true;
            this.mFadingIn = true;
        }
    }

    #endregion
}
