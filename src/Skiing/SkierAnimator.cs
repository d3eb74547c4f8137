/*
 * Drives the skier's Unity Animation component from the controller's status and from target values
 * set on its public fields. Update smooths crouch, steer, intensity, twist and spring toward those
 * targets and keeps the previous step's values. UpdateAnimations clears every clip weight, then
 * starts the start or finish clips when the status changes. It then lays a weighted blend of
 * posture clips and three jump clips on top, using values interpolated between the previous and
 * current step. Blend scales that procedural layer and is faded against the start and finish
 * clips. AnimSnapshot copies the animator's private state out and writes it back, re-seeking the
 * finish clip.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Skiing
{
    public class SkierAnimator
    {
        /// <summary>
        /// Phases of the one-shot clip named by animName, which Animate advances one step per call.
        /// </summary>
        private enum AnimPhase { none, FadeInStart, FadingIn, Holding, FadingOut };

        /// <summary>
        /// Targets read by ComputeAnimationInput: TargetCrouch pulls Crouch (0..1), IsPushing
        /// drives Spring, Lean and TargetSteer feed intensity, and TargetLean offsets twist.
        /// </summary>
        public float TargetCrouch;
        public bool IsPushing;
        public float TargetLean;
        public float Lean;
        public float TargetSteer;

        private string animFinishName;

        private string animName;

        /// <summary>
        /// Seconds left in the current fade of the one-shot clip; SetAnimationWeights also reads it
        /// while fading out.
        /// </summary>
        private float animStateTime;

        private AnimPhase animState;

        /// <summary>
        /// Smoothed larger of |Lean| and |steer|, clamped to 0.3..1 once it first moves; the Prev
        /// fields hold the previous step's values so UpdateAnimations can interpolate between
        /// steps.
        /// </summary>
        protected float Intensity;

        protected float PrevIntensity;

        /// <summary>
        /// Seconds elapsed in the 0.25 s fade-in of the finish clip.
        /// </summary>
        private float timeFinish;

        protected float Crouch;

        protected float PrevCrouch;

        /// <summary>
        /// 0..1 share given to the jump clips instead of the posture clips; it rises while
        /// IsPushing and falls twice as fast otherwise.
        /// </summary>
        protected float Spring;

        protected AnimationState animJump0;

        protected AnimationState animJump1;

        protected AnimationState animJump2;

        protected float PrevSpring;

        protected float Twist;

        protected float PrevTwist;

        private float animDuration;

        /// <summary>
        /// 0..1 master weight of the posture and jump clips; it is 0 while the start or finish clip
        /// owns the pose.
        /// </summary>
        protected float Blend;

        protected SkierBase.SkierStatus LastStatus;

        protected float PrevWidth;

        protected SkierBase Controller;

        /// <summary>
        /// Posture clips found under the names "10" to "156", in numeric order with missing names
        /// skipped; SetAnimationWeights indexes it from 18.
        /// </summary>
        protected AnimationState[] animArray;

        protected GameObject AnimRoot;

        /// <summary>
        /// Set once the start clip has handed over to the procedural layer; it keeps the start fade
        /// from running again.
        /// </summary>
        protected bool StartDone;

        private float steer;

        public bool IsWin = true;

        /// <summary>
        /// Per-second rates used as Lerp factors or step sizes in ComputeAnimationInput.
        /// </summary>
        private readonly float intensityRate = 1f;

        private readonly float crouchRate = 5f;

        private readonly float springRate = 0.75f;

        private readonly float steerRate = 4f;

        protected float TwistRate = 1.5f;

        private float width = 0.5f;

        /// <summary>
        /// Value copy of the animator's internal state. It omits the public target fields and the
        /// one-shot clip phase, so those keep their live values when a snapshot is restored.
        /// </summary>
        public struct AnimSnapshot
        {
            public bool SavedIsWin;
            private string finishName;
            private float intensity;
            private float prevIntensity;
            private float finishTime;
            private float crouch;
            private float prevCrouch;
            private float spring;
            private float prevSpring;
            private float twist;
            private float prevTwist;
            private float blend;
            private SkierBase.SkierStatus status;
            private float width;
            private float prevWidth;
            private bool startDone;
            private float steer;
            private float finishAnimTime;

            public void Restore(SkierAnimator c)
            {
                c.IsWin = SavedIsWin;
                // When the snapshot had no finish clip but one is playing now, that clip is
                // stopped and zeroed so it does not keep covering the pose.
                if (!string.IsNullOrEmpty(c.animFinishName) && string.IsNullOrEmpty(finishName))
                {
                    c.AnimRoot.GetComponent<Animation>()[c.animFinishName].enabled = false;
                    c.AnimRoot.GetComponent<Animation>()[c.animFinishName].weight = 0.0f;
                    c.AnimRoot.GetComponent<Animation>().Stop(c.animFinishName);
                }
                c.animFinishName = finishName;
                // The finish clip is moved back to its captured time and restarted at full weight.
                if (!string.IsNullOrEmpty(finishName))
                {
                    c.AnimRoot.GetComponent<Animation>()[finishName].time = finishAnimTime;
                    c.AnimRoot.GetComponent<Animation>()[finishName].enabled = true;
                    c.AnimRoot.GetComponent<Animation>()[finishName].weight = 1.0f;
                    c.AnimRoot.GetComponent<Animation>().Play(finishName);
                }
                c.Intensity = intensity;
                c.PrevIntensity = prevIntensity;
                c.timeFinish = finishTime;
                c.Crouch = crouch;
                c.PrevCrouch = prevCrouch;
                c.Spring = spring;
                c.PrevSpring = prevSpring;
                c.Twist = twist;
                c.PrevTwist = prevTwist;
                c.Blend = blend;
                c.LastStatus = status;
                c.width = width;
                c.PrevWidth = prevWidth;
                c.StartDone = startDone;
                c.steer = steer;
            }

            public void Capture(SkierAnimator c)
            {
                SavedIsWin = c.IsWin;
                finishName = c.animFinishName;
                // The finish clip's time is read only when such a clip is active; otherwise
                // finishAnimTime keeps its earlier value.
                if (!string.IsNullOrEmpty(finishName))
                    finishAnimTime = c.AnimRoot.GetComponent<Animation>()[finishName].time;

                intensity = c.Intensity;
                prevIntensity = c.PrevIntensity;
                finishTime = c.timeFinish;
                crouch = c.Crouch;
                prevCrouch = c.PrevCrouch;
                spring = c.Spring;
                prevSpring = c.PrevSpring;
                twist = c.Twist;
                prevTwist = c.PrevTwist;
                blend = c.Blend;
                status = c.LastStatus;
                width = c.width;
                prevWidth = c.PrevWidth;
                startDone = c.StartDone;
                steer = c.steer;
            }
        }

        /// <summary>
        /// Requires ModelSetup.SkierAnimationRoot to carry an Animation component that holds clips
        /// named jump0, jump1 and jump2.
        /// </summary>
        public SkierAnimator(SkierBase skier)
        {
            Controller = skier;
            AnimRoot = Controller.ModelSetup.SkierAnimationRoot.gameObject;
            var list = new List<AnimationState>();
            // Clip names are tried as the decimal strings 10 to 156, so a gap in the names shifts
            // every later array index down by one.
            for (Int32 i = 10; i <= 156; i++)
                if (AnimRoot.GetComponent<Animation>()[i.ToString()] != null)
                    list.Add(AnimRoot.GetComponent<Animation>()[i.ToString()]);

            animArray = list.ToArray();

            animJump0 = AnimRoot.GetComponent<Animation>()["jump0"];
            animJump1 = AnimRoot.GetComponent<Animation>()["jump1"];
            animJump2 = AnimRoot.GetComponent<Animation>()["jump2"];

            Reset();
        }

        /// <summary>
        /// Complement of Crouch; a crouch of 0.5 gives 0.5.
        /// </summary>
        public float GetUpright() => 1.0f - Crouch;

        /// <summary>
        /// Called at the top of each UpdateAnimations so only clips weighted in that frame
        /// contribute. The jump clips get speed 0 because their time is set by hand.
        /// </summary>
        public void ResetAnimations()
        {
            foreach (var anim in animArray)
            {
                anim.enabled = false;
                anim.weight = 0.0f;
            }

            animJump0.weight = 0.0f;
            animJump0.enabled = false;
            animJump0.speed = 0.0f;

            animJump1.weight = 0.0f;
            animJump1.enabled = false;
            animJump1.speed = 0.0f;

            animJump2.weight = 0.0f;
            animJump2.enabled = false;
            animJump2.speed = 0.0f;
        }

        /// <summary>
        /// t is the frame's time step, used for the finish fade; tInterpolated is the 0..1 position
        /// between the previous and current ComputeAnimationInput results.
        /// </summary>
        public void UpdateAnimations(float t, float tInterpolated)
        {
            ResetAnimations();
            var skierStatus = Controller.GetStatus();
            // While crashing, the start clips and the one-shot clip are stopped and LastStatus is
            // not updated. Leaving the crash therefore counts as a status change.
            if (skierStatus == SkierBase.SkierStatus.CRASHING ||
                skierStatus == SkierBase.SkierStatus.FINISHEDCRASH)
            {
                ResetAnimation();
                return;
            }

            if (skierStatus != LastStatus)
            {
                // Entering BEFORE_START plays the preparation clip alone at full weight, with the
                // procedural layer off.
                if (skierStatus == SkierBase.SkierStatus.BEFORE_START)
                {
                    Blend = 0.0f;
                    AnimRoot.GetComponent<Animation>()["start_prepare"].enabled = true;
                    AnimRoot.GetComponent<Animation>()["start_prepare"].weight = 1f;
                    AnimRoot.GetComponent<Animation>().Play("start_prepare");
                }
                else
                {
                    // Entering STARTANIMATION swaps the preparation clip for the start clip; the
                    // hand-over to Blend happens further down.
                    if (skierStatus == SkierBase.SkierStatus.STARTANIMATION)
                    {
                        Blend = 0.0f;
                        AnimRoot.GetComponent<Animation>().Stop("start_prepare");
                        AnimRoot.GetComponent<Animation>()["start_prepare"].enabled = false;
                        AnimRoot.GetComponent<Animation>()["start_prepare"].weight = 0f;
                        AnimRoot.GetComponent<Animation>()["start"].enabled = true;
                        AnimRoot.GetComponent<Animation>()["start"].weight = 1f;
                        AnimRoot.GetComponent<Animation>().Play("start");
                    }
                    else
                    {
                        if (skierStatus == SkierBase.SkierStatus.RACING)
                        {
                            // Racing straight from BEFORE_START skips the start clip, so the
                            // procedural layer takes over at once.
                            if (LastStatus == SkierBase.SkierStatus.BEFORE_START)
                            {
                                Blend = 1.0f;
                                StartDone = true;
                            }
                        }
                        else
                        {
                            // The finish clip depends on IsWin; its weight is faded in below while
                            // Blend fades out.
                            if (skierStatus == SkierBase.SkierStatus.FINISHANIMATION)
                            {
                                timeFinish = 0.0f;
                                Blend = 0.0f;
                                animFinishName = ((!IsWin) ? "finish_loose" : "finish_win");
                                AnimRoot.GetComponent<Animation>()[animFinishName].enabled = true;
                                AnimRoot.GetComponent<Animation>()[animFinishName].weight = 1f;
                                AnimRoot.GetComponent<Animation>().Play(animFinishName);
                            }
                        }
                    }
                }
            }
            LastStatus = skierStatus;

            // Relies on the enum's numeric order, so this covers every status declared from RACING
            // on.
            if (LastStatus >= SkierBase.SkierStatus.RACING && !StartDone)
            {
                if (AnimRoot.GetComponent<Animation>().IsPlaying("start"))
                {
                    float time = AnimRoot.GetComponent<Animation>()["start"].time;
                    // After 3.3 s of the start clip, weight moves to the procedural layer over 1
                    // s. At time 3.8, Blend is 0.5 and the start clip's weight is 0.5; from 4.3
                    // on, Blend stays 1.
                    if (time > 3.3f)
                    {
                        Blend = (time - 3.3f) / 1f;
                        Blend = Mathf.Min(Blend, 1f);
                        AnimRoot.GetComponent<Animation>()["start"].weight = 1f - Blend;
                    }
                }
                else
                {
                    AnimRoot.GetComponent<Animation>()["start"].enabled = false;
                    AnimRoot.GetComponent<Animation>()["start"].weight = 0f;
                    Blend = 1f;
                    StartDone = true;
                }
            }

            // The finish clip fades in over 0.25 s as 4 × timeFinish. After 0.1 s its weight is
            // 0.4 and Blend is 0.6.
            if (skierStatus == SkierBase.SkierStatus.FINISHANIMATION && timeFinish < 0.25f)
            {
                timeFinish += t;
                timeFinish = Mathf.Min(0.25f, timeFinish);
                var finishWeight = 4f * timeFinish;
                AnimRoot.GetComponent<Animation>()[animFinishName].weight = finishWeight;
                Blend = 1f - finishWeight;
            }
            // With Blend at 0 every procedural weight would be 0, so the clip walk is skipped.
            if (Blend > 0f)
            {
                SetAnimationWeights(t, tInterpolated);
            }
        }

        /// <summary>
        /// Spring, Blend, LastStatus and StartDone are not cleared here.
        /// </summary>
        public void Reset()
        {
            Intensity = 0.0f;
            PrevIntensity = Intensity;

            Twist = 0.0f;
            PrevTwist = Twist;

            Crouch = 0.5f;
            PrevCrouch = Crouch;

            steer = 0.0f;

            ResetAnimation();
        }

        public void Update(float detlaTime)
        {
            ComputeAnimationInput(detlaTime);
        }

        /// <summary>
        /// Piecewise curve. Below 0.5 it is 0.7·(1−(1−2p)²): p=0 gives 0, p=0.25 gives 0.525, p=0.5
        /// gives 0.7. Above 0.5 it runs linearly from 0.7 to 0.85 at p=1.
        /// </summary>
        float StanceWeight(float param)
        {
            if (param < 0.5f)
            {
                var z = 1.0f - param * 2.0f;
                z = 1.0f - z * z;
                return z * 0.7f;
            }
            var x = (param - 0.5f) * 2.0f;
            return 0.85f * x + 0.7f * (1.0f - x);
        }

        /// <summary>
        /// Stops the start clips and any one-shot clip and returns the one-shot phase to none.
        /// </summary>
        void ResetAnimation()
        {
            AnimRoot.GetComponent<Animation>().Stop("start_prepare");
            AnimRoot.GetComponent<Animation>().Stop("start");
            AnimRoot.GetComponent<Animation>().Stop("bind_pose");
            if (!string.IsNullOrEmpty(animName))
            {
                AnimRoot.GetComponent<Animation>().Stop(animName);
                AnimRoot.GetComponent<Animation>()[animName].weight = 0.0f;
                AnimRoot.GetComponent<Animation>()[animName].enabled = false;
            }
            animState = AnimPhase.none;
        }

        /// <summary>
        /// The one-shot clip starts two frames in and fades in over 0.25 s. It holds until it stops
        /// or reaches one second before its end, then fades out over 1 s. The fade-out is skipped
        /// when the clip has already stopped.
        /// </summary>
        void Animate(float dt)
        {
            if (animState == AnimPhase.none)
                return;

            switch (animState)
            {
                case AnimPhase.FadeInStart:
                {
                    animState = AnimPhase.FadingIn;
                    animStateTime = 0.25f;
                    AnimRoot.GetComponent<Animation>()[animName].weight = 0.0f;
                    // 2 / frameRate seconds, that is two frames into the clip.
                    AnimRoot.GetComponent<Animation>()[animName].time = 1.0f / AnimRoot.GetComponent<Animation>()[animName].clip.frameRate * 2.0f;
                    AnimRoot.GetComponent<Animation>()[animName].enabled = true;
                    animDuration = AnimRoot.GetComponent<Animation>()[animName].length - 1.0f;
                    AnimRoot.GetComponent<Animation>().Play(animName);
                    break;
                }

                case AnimPhase.FadingIn:
                {
                    animStateTime = animStateTime - dt;
                    if (animStateTime <= 0.0f)
                    {
                        animStateTime = 0.0f;
                        animState = AnimPhase.Holding;
                    }

                    var fadeInWeight = 1.0f - animStateTime / 0.25f;
                    AnimRoot.GetComponent<Animation>()[animName].weight = fadeInWeight;
                    break;
                }

                case AnimPhase.Holding:
                {
                    var isPlaying = AnimRoot.GetComponent<Animation>().IsPlaying(animName);
                    if (!isPlaying || AnimRoot.GetComponent<Animation>()[animName].time >= animDuration)
                    {
                        animState = AnimPhase.FadingOut;
                        // A clip that has already stopped gets a zero fade time, so the next call
                        // disables it.
                        animStateTime = isPlaying ? 1.0f : 0.0f;
                    }
                    break;
                }

                case AnimPhase.FadingOut:
                {
                    animStateTime = animStateTime - dt;
                    if (animStateTime <= 0.0f)
                    {
                        animStateTime = 0.0f;
                        animState = AnimPhase.none;
                        AnimRoot.GetComponent<Animation>()[animName].weight = 0.0f;
                        AnimRoot.GetComponent<Animation>()[animName].enabled = false;
                    }
                    else
                    {
                        var fadeOutWeight = animStateTime / 1.0f;
                        AnimRoot.GetComponent<Animation>()[animName].weight = fadeOutWeight;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// param is the step length in seconds. Each value is stored in its Prev field before it
        /// changes, so SetAnimationWeights can interpolate between the two.
        /// </summary>
        void ComputeAnimationInput(float param)
        {
            PrevCrouch = Crouch;
            PrevTwist = Twist;
            PrevIntensity = Intensity;
            PrevSpring = Spring;
            PrevWidth = width;

            float targetCrouch = TargetCrouch;
            if (targetCrouch != Crouch)
            {
                // Exponential approach. With crouchRate 5 and a step of 0.02 the factor is 0.1, so
                // Crouch covers 10% of the remaining gap.
                float t = Mathf.Min(crouchRate * param, 1.0f);
                Crouch = Mathf.Lerp(Crouch, targetCrouch, t);
                Crouch = Mathf.Min(Crouch, 1.0f);
                Crouch = Mathf.Max(Crouch, 0.0f);
            }

            // Steer moves linearly at 4 units per second, so a step of 0.02 moves it 0.08. It
            // lands exactly on the target when closer than one step.
            if (steer != TargetSteer)
            {
                float step = steerRate * param;
                step *= (steer < TargetSteer) ? 1.0f : -1.0f;
                float remaining = TargetSteer - steer;
                if (Mathf.Abs(remaining) < Mathf.Abs(step))
                    step = remaining;
                steer += step;
                steer = Mathf.Clamp(steer, -1.0f, 1.0f);
            }

            float lean = Lean;
            float intensity = Mathf.Abs(Lean);
            float steerIntensity = Mathf.Abs(steer);
            // The larger of |Lean| and |steer| wins, and its signed value becomes the lean used
            // for twist.
            if (intensity < steerIntensity)
            {
                intensity = steerIntensity;
                lean = steer;
            }
            if (intensity != Intensity)
            {
                // Intensity falls twice as fast as it rises. The floor of 0.3 means it never
                // returns to 0 after its first change.
                float rate = (intensity < Intensity) ? intensityRate * 2.0f : intensityRate;
                float t = Mathf.Min(rate * param, 1.0f);
                Intensity = Mathf.Lerp(Intensity, intensity, t);
                Intensity = Mathf.Min(Intensity, 1.0f);
                Intensity = Mathf.Max(Intensity, 0.3f);
            }
            // Equivalent to lean − TargetLean; it is clamped to −1..1 after smoothing.
            float twist = (TargetLean - lean) * -1.0f;
            if (twist != Twist)
            {
                float t2 = Mathf.Min(TwistRate * param, 1.0f);
                Twist = Mathf.Lerp(Twist, twist, t2);
                Twist = Mathf.Min(Twist, 1.0f);
                Twist = Mathf.Max(Twist, -1.0f);
            }

            // With springRate 0.75 and a step of 0.02, Spring rises 0.03 while pushing and falls
            // 0.06 otherwise.
            Spring += ((IsPushing) ? (springRate * param * 2.0f) : (-(springRate * param * 4.0f)));

            Spring = Mathf.Min(Spring, 1.0f);
            Spring = Mathf.Max(Spring, 0.0f);
        }

        /// <summary>
        /// Blends eight posture clips at index 18 + c + 3j + 9i, where i is intensity, j is twist
        /// and c is crouch, each picked as a pair with complementary weights. Every weight is
        /// scaled by (1 − spring) × Blend. The jump clips get spring × Blend.
        /// </summary>
        void SetAnimationWeights(float dt, float ipolParam)
        {
            float crouch = Mathf.Lerp(PrevCrouch, Crouch, ipolParam);

            float twist = Mathf.Lerp(PrevTwist, Twist, ipolParam);

            float intensity = Mathf.Lerp(PrevIntensity, Intensity, ipolParam);

            float spring = Mathf.Lerp(PrevSpring, Spring, ipolParam);

            // Negative twist blends j=0 and j=1, with j=0 getting −twist. Twist −0.4 gives 0.4 and
            // 0.6. Twist 0 or above blends j=1 and j=2, with j=1 getting 1 − twist. Twist 0.3
            // gives 0.7 and 0.3.
            float twistWeight = (twist < 0.0f) ? (-twist) : (1.0f - twist);
            int twistIndex = (twist < 0.0f) ? 0 : 1;

            const Int32 numStanceVariations = 3;
            const Int32 numPostureVariations = 3;

            // Crouch is scaled to 0..3. Up to 1 it blends c=0 and c=1 over a range of 1; above 1
            // it blends c=1 and c=2 over a range of 2. Crouch 0.5 gives 1.5, so c=1 gets 1 − 0.5/2
            // = 0.75 and c=2 gets 0.25.
            float crouchScaled = numPostureVariations * crouch;
            int crouchIndex = (crouchScaled <= 1.0f) ? 0 : 1;
            float crouchRange = (crouchScaled <= 1.0f) ? 1.0f : 2.0f;
            float crouchWeight = 1.0f - (crouchScaled - crouchIndex) / crouchRange;

            // While a one-shot clip fades out, intensity is raised by up to 2 and capped at 1,
            // moving weight onto the i=1 clips.
            if (animState == AnimPhase.FadingOut)
            {
                intensity += 2.0f * (animStateTime / 1.0f);
                intensity = Mathf.Min(1.0f, intensity);
            }
            float intensityWeight = 1.0f - intensity;
            const Int32 intensityStride = 3 * numStanceVariations;
            const Int32 indexOffset = 18;

            // Each pass's weight is replaced by its complement after use, so the second member of
            // each pair gets 1 − w. Twist flips twice per crouch pass and so starts each pass at
            // its original value.
            for (Int32 i = 0; i <= 1; i++)
            {
                for (Int32 c = crouchIndex; c <= crouchIndex + 1; c++)
                {
                    for (Int32 j = twistIndex; j <= twistIndex + 1; j++)
                    {
                        for (Int32 k = 0; k <= 0; k++)
                        {
                            Int32 animIndex = c + j * numStanceVariations + i * intensityStride;
                            float weight = twistWeight * crouchWeight * intensityWeight * (1.0f - spring) * Blend;

                            animIndex += indexOffset;

                            if (animIndex < animArray.Length)
                            {
                                AnimationState animationState = animArray[animIndex];
                                if (weight > 0.0f)
                                {
                                    animationState.enabled = true;
                                    // Posture clips are sampled at a fixed 1 s, so each acts as a
                                    // still pose.
                                    animationState.time = 1f;
                                    animationState.weight = weight;
                                }
                            }
                            else
                            {
                                Globals.ReportError("Animation not found: " + animIndex, null);
                            }
                        }

                        twistWeight = 1.0f - twistWeight;
                    }
                    crouchWeight = 1.0f - crouchWeight;
                }
                intensityWeight = 1.0f - intensityWeight;
            }

            // Jump clip time follows crouch (0..0.1 s). Half the twist moves weight from jump1 to
            // jump0 (negative) or jump2 (positive). Twist 0.6 gives 0.7 to jump1 and 0.3 to jump2.
            if (spring > 0.0f)
            {
                float jumpTime = crouch * 0.1f;
                float halfTwist = twist / 2.0f;
                float centerWeight = 1.0f - Mathf.Abs(halfTwist);
                float leftWeight = Mathf.Max(-halfTwist, 0.0f);
                float rightWeight = Mathf.Max(halfTwist, 0.0f);

                if (centerWeight > 0.0f)
                {
                    animJump1.time = jumpTime;
                    animJump1.weight = centerWeight * spring * Blend;
                    animJump1.enabled = true;
                }

                if (leftWeight > 0.0f)
                {
                    animJump0.time = jumpTime;
                    animJump0.weight = leftWeight * spring * Blend;
                    animJump0.enabled = true;
                }

                if (rightWeight > 0.0f)
                {
                    animJump2.time = jumpTime;
                    animJump2.weight = rightWeight * spring * Blend;
                    animJump2.enabled = true;
                }
            }
        }
    }
}
