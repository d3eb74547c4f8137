/*
 * Drives a skier's sound groups from its status and airborne state. The constructor picks a
 * looping ski clip by weather, loads it from the asset bundle and swaps it into the ski sound's
 * AudioSource; Release unloads it again. While the skier is between STARTING and CRASHING, each
 * Update scales the loop's volume by speed and stops or restarts it on takeoff and landing; on
 * entering a crash, stopped or finished status, it stops the loop once. Flag hits play regardless
 * of status.
 */
using Core;
using Magic.Game.Common.User;
using UnityEngine;

namespace Skiing
{
    public class SkierSounds : SkierControllerBase
    {
        private ScriptSoundGroup crashSound;

        private ScriptSoundGroup flagHitSound;

        private bool lastActiveState;

        private ScriptSoundGroup landingSound;

        private ScriptSoundGroup skiSound;

        private SkierBase.SkierStatus lastStatus = SkierBase.SkierStatus.BEFORE_START;

        private const string IceSkiSound = "res/sounds/track/effects/ski_kurve_schnell3a_loop.mp3";

        private const string DefaultSkiSound = "res/Sounds/track/effects/ski_carve2a_loop.mp3";

        private const string SnowSkiSound = "res/sounds/track/effects/ski_weich_langsamb_loop.mp3";

        public SkierSounds(SkierPhysics skier, Weather weather) : base(skier, weather)
        {
            skiSound = Body.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
            landingSound = Body.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
            crashSound = Body.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
            flagHitSound = Body.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();
            string key = DefaultSkiSound;

            if (weather == Weather.SNOW)
            {
                key = SnowSkiSound;
            }
            else if (weather == Weather.ICE)
            {
                key = IceSkiSound;
            }

            AudioClip audioClip = AssetBundleManager.LoadBundledAsset(null, key, true) as AudioClip;

            // A missing clip is reported but still assigned, leaving the source with a null clip.
            if (null == audioClip)
            {
                Globals.ReportError("SkierSounds: Ski Sound not found: " + key, null);
            }

            // The clip being replaced is unloaded rather than left loaded.
            if (skiSound.GetComponent<AudioSource>().clip != null)
            {
                Resources.UnloadAsset(skiSound.GetComponent<AudioSource>().clip);
            }

            skiSound.GetComponent<AudioSource>().clip = audioClip;
            // The loop stays silent until Update starts it once the skier is on the ground.
            skiSound.GetComponent<AudioSource>().Stop();
        }

        public override void Release()
        {
            base.Release();
            Resources.UnloadAsset(skiSound.GetComponent<AudioSource>().clip);
            skiSound.GetComponent<AudioSource>().clip = null;
        }

        public override void OnExit()
        {
            base.OnExit();
            skiSound.StopPlayback();
        }

        public override void Update(bool triggerFlagSound)
        {
            base.Update(triggerFlagSound);
            SkierBase.SkierStatus skierStatus = Body.GetStatus();

            // The range check relies on enum order: statuses from STARTING up to, but not
            // including, CRASHING count as skiing.
            if (skierStatus >= SkierBase.SkierStatus.STARTING && skierStatus < SkierBase.SkierStatus.CRASHING)
            {
                // Volume rises linearly with speed and caps at 1 from 30 upward: a speed of 15
                // gives 0.5.
                float volume = (float)Body.Speed() / 30f;
                volume = Mathf.Min(volume, 1f);
                skiSound.Volume = volume;
                bool isActive = Body.IsAirborne();

                // On a change of airborne state, takeoff stops the loop, and touchdown restarts it
                // and plays the landing sound once.
                if (lastActiveState != isActive)
                {
                    if (isActive)
                    {
                        skiSound.StopPlayback();
                    }
                    else
                    {
                        skiSound.PlayDelayed(0f);
                        landingSound.PlayInternal();
                    }
                }
                else
                {
                    bool isInactive = !isActive;

                    // With no state change, a grounded skier whose loop is not playing gets it
                    // restarted, which also starts it on the first grounded frame.
                    if (isInactive && !skiSound.GetComponent<AudioSource>().isPlaying)
                    {
                        skiSound.PlayDelayed(0f);
                    }
                }

                lastActiveState = isActive;
            }
            else if (lastStatus != skierStatus)
            {
                // Non-skiing statuses act only on the frame the status changes, so exit and crash
                // sounds play once; the crash sound also needs a positive CrashSpeed.
                switch (skierStatus)
                {
                    case SkierBase.SkierStatus.CRASHING:
                    case SkierBase.SkierStatus.FINISHEDCRASH:
                        OnExit();

                        if (Body.CrashSpeed > 0.0)
                        {
                            crashSound.PlayInternal();
                        }

                        break;
                    case SkierBase.SkierStatus.STOPPED:
                    case SkierBase.SkierStatus.FINISHED:
                        OnExit();
                        break;
                }
            }

            if (triggerFlagSound)
            {
                flagHitSound.PlayInternal();
            }

            // lastStatus is updated on every path, including frames within the skiing range.
            lastStatus = skierStatus;
        }
    }
}
