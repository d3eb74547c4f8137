/*
 * Shows the start-of-race brake and throttle buttons, then fades out whichever is not being held
 * three seconds later. The throttle button is only placed and shown when the steering control has
 * no auto throttle; the brake button always is.
 */
namespace RaceControls
{
    using Core;
    using UnityEngine;

    public class StartButtons : RaceInputControls
    {
        private bool hasAutoThrottle;
        private bool fadeStarted;
        private float shownTime;
        private bool buttonsShown;

        public StartButtons(SteeringControl steering) : base(steering)
        {
            this.hasAutoThrottle = steering.HasAutoThrottle();
            if (this.hasAutoThrottle)
            {
                base.InputBrake.transform.position = new Vector3(0.08f, 0.1f, 0f);
            }
            else
            {
                base.InputBrake.transform.position = new Vector3(0.08f, 0.1f, 0f);
                base.InputThrottle.transform.position = new Vector3(0.92f, 0.1f, 0f);
            }
        }

        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }
            // Runs once, on the first Update that the base lets through.
            if (!this.buttonsShown)
            {
                Globals.SetActiveRecursive(base.InputBrake, true);
                Globals.SetActiveRecursive(base.InputThrottle, !this.hasAutoThrottle);
                this.buttonsShown = true;
            }
            this.shownTime += base.FrameDelta;
            // shownTime accumulates FrameDelta, so the fade fires after three seconds of updates.
            // fadeStarted limits it to one pass, and a button held at that moment stays visible.
            if (!this.fadeStarted && (this.shownTime >= 3f))
            {
                if (!base.Source.GetBrakePedal().IsPressed())
                {
                    this.BeginFadeOut(base.BrakeButton);
                }
                if (!base.Source.GetThrottlePedal().IsPressed())
                {
                    this.BeginFadeOut(base.ThrottleButton);
                }
                this.fadeStarted = true;
            }
            return true;
        }
    }
}
