/*
 * Base class for the race touch controls. It finds the overlay objects in the scene by name,
 * records each texture's starting alpha for the fade logic, and tracks brake and throttle presses.
 * Subclasses call base.Update first and stop when it returns false, which happens while the race
 * is paused. Each press of brake or throttle cancels that button's fade and moves it to the touch
 * point, and each release starts the fade.
 */
using UnityEngine;

namespace RaceControls
{
    public class RaceInputControls : FadeControl
    {
        protected bool brakePressed;
        /// <summary>
        /// Holds the result of HasAutoThrottle; when it is true, throttle presses are not tracked
        /// here.
        /// </summary>
        protected bool usesPadSteering;
        protected GameObject InputBrake;
        protected GameObject InputLeft;
        protected GameObject InputPad;
        protected GameObject InputRight;
        protected GameObject InputRoot;
        protected GameObject InputThrottle;
        protected SteeringControl Source;
        protected GUITexture BrakeButton;
        protected GUITexture LeftButton;
        protected GUITexture InputPadBackground;
        protected GUITexture InputPadThumb;
        protected GUITexture RightButton;
        protected GUITexture ThrottleButton;
        protected bool throttlePressed;
        protected Transform BrakeTransform;
        protected Transform ThrottleTransform;

        public RaceInputControls(SteeringControl source)
        {
            fadeOutStep = 0.5f;
            Source = source;
            usesPadSteering = source.HasAutoThrottle();
            // GameObject.Find only finds active objects and returns null when nothing matches, so
            // each name looked up below must find its object for the constructor to complete.
            InputRoot = GameObject.Find("Input");
            Core.Globals.SetActiveRecursive(InputRoot, true);
            InputPad = GameObject.Find("InputPad");
            InputBrake = GameObject.Find("InputBrake");
            InputThrottle = GameObject.Find("InputThrottle");
            InputLeft = GameObject.Find("InputLeft");
            InputRight = GameObject.Find("InputRight");
            LeftButton = GameObject.Find("Left").GetComponent<GUITexture>();
            RightButton = GameObject.Find("Right").GetComponent<GUITexture>();
            BrakeButton = GameObject.Find("Brake").GetComponent<GUITexture>();
            ThrottleButton = GameObject.Find("Throttle").GetComponent<GUITexture>();
            InputPadBackground = GameObject.Find("InputPadBackground").GetComponent<GUITexture>();
            InputPadThumb = GameObject.Find("InputPadThumb").GetComponent<GUITexture>();
            // These stored alphas are what fades scale down from and what CancelFadeOut and Reset
            // restore; each of the six textures is registered once.
            OriginalAlphas.Add(LeftButton, LeftButton.color.a);
            OriginalAlphas.Add(RightButton, RightButton.color.a);
            OriginalAlphas.Add(BrakeButton, BrakeButton.color.a);
            OriginalAlphas.Add(ThrottleButton, ThrottleButton.color.a);
            OriginalAlphas.Add(InputPadBackground, InputPadBackground.color.a);
            OriginalAlphas.Add(InputPadThumb, InputPadThumb.color.a);
            BrakeTransform = InputBrake.transform;
            ThrottleTransform = InputThrottle.transform;
        }

        /// <summary>
        /// Deactivates the Input hierarchy with SetActiveRecursive, then reactivates only the root
        /// object; subclasses switch their own controls back on during their first unpaused Update.
        /// </summary>
        public override void OnShow()
        {
            Core.Globals.SetActiveRecursive(InputRoot, false);
            InputRoot.SetActive(true);
        }

        /// <summary>
        /// All six textures are resized with ScaleTexture, so any scale above 1 grows them by only
        /// half the excess.
        /// </summary>
        public override void ApplyScale(float scaleX, float scaleY)
        {
            base.ApplyScale(scaleX, scaleY);
            ScaleTexture(LeftButton, scaleX, scaleY);
            ScaleTexture(RightButton, scaleX, scaleY);
            ScaleTexture(BrakeButton, scaleX, scaleY);
            ScaleTexture(ThrottleButton, scaleX, scaleY);
            ScaleTexture(InputPadBackground, scaleX, scaleY);
            ScaleTexture(InputPadThumb, scaleX, scaleY);
        }

        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }
            // Compared with the last state seen, so the brake moves only when a press begins and
            // then stays where it was put while held.
            if (Source.GetBrakePedal().IsPressed() != brakePressed)
            {
                brakePressed = Source.GetBrakePedal().IsPressed();
                if (brakePressed)
                {
                    CancelFadeOut(BrakeButton);
                    Core.Globals.SetActiveRecursive(InputBrake, true);
                    Vector2 position = Source.GetBrakePedal().Position;
                    ClampToScreen(BrakeButton, ref position);
                    BrakeTransform.position = position;
                }
                else
                {
                    BeginFadeOut(BrakeButton);
                }
            }
            // Throttle tracking is skipped entirely when the source throttles automatically, so
            // the throttle button stays as the subclass set it up.
            if (!usesPadSteering && Source.GetThrottlePedal().IsPressed() != throttlePressed)
            {
                throttlePressed = Source.GetThrottlePedal().IsPressed();
                if (throttlePressed)
                {
                    CancelFadeOut(ThrottleButton);
                    Core.Globals.SetActiveRecursive(InputThrottle, true);
                    Vector2 position2 = Source.GetThrottlePedal().Position;
                    ClampToScreen(ThrottleButton, ref position2);
                    ThrottleTransform.position = position2;
                }
                else
                {
                    BeginFadeOut(ThrottleButton);
                }
            }
            return true;
        }
    }
}
