/*
 * Shows on-screen left, right and brake buttons for digital steering and moves them to follow the
 * player's touches. The base class handles pause, frame timing, and brake and throttle tracking,
 * and this class adds the left and right buttons. On the first unpaused Update the three button
 * objects are activated. After three seconds any button not being held starts fading. From then
 * on, each press or release of left or right is caught by comparing it with the last state seen.
 */
using UnityEngine;

namespace RaceControls
{
    public class ButtonSteeringControls : RaceInputControls
    {
        private bool initialFadeDone;
        private bool leftPressed;
        private bool rightPressed;
        private DigitalSteeringControl buttonSource;
        private float elapsed;
        private Transform leftTransform;
        private Transform rightTransform;
        private bool initialized;

        /// <summary>
        /// Positions are viewport fractions from 0 to 1 of the screen width and height: left and
        /// right sit near the bottom corners and brake sits at bottom centre until a press moves
        /// them.
        /// </summary>
        public ButtonSteeringControls(SteeringControl source) : base(source)
        {
            buttonSource = (source as DigitalSteeringControl);
            leftTransform = InputLeft.transform;
            rightTransform = InputRight.transform;
            Vector3 position = new Vector3(0.08f, 0.1f, 0f);
            Vector3 position2 = new Vector3(0.92f, 0.1f, 0f);
            Vector3 position3 = new Vector3(0.5f, 0.1f, 0f);
            leftTransform.position = position;
            rightTransform.position = position2;
            BrakeTransform.position = position3;
        }

        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }
            // Runs once, on the first Update that is not paused, because base.Update returns false
            // while the race is paused.
            if (!initialized)
            {
                Core.Globals.SetActiveRecursive(InputLeft, true);
                Core.Globals.SetActiveRecursive(InputRight, true);
                Core.Globals.SetActiveRecursive(InputBrake, true);
                initialized = true;
            }
            // elapsed only grows on unpaused frames, so time spent paused does not count toward
            // the three-second delay.
            elapsed += FrameDelta;
            // A button still held when the delay ends stays visible, and it starts fading only
            // when its release is seen below.
            if (!initialFadeDone && elapsed >= 3f)
            {
                if (!buttonSource.GetLeftButton().IsPressed())
                {
                    BeginFadeOut(LeftButton);
                }
                if (!buttonSource.GetRightButton().IsPressed())
                {
                    BeginFadeOut(RightButton);
                }
                if (!buttonSource.GetBrakePedal().IsPressed())
                {
                    BeginFadeOut(BrakeButton);
                }
                initialFadeDone = true;
            }
            // Acts only when the press state changes, so a held button is not re-positioned or
            // re-faded every frame.
            if (buttonSource.GetRightButton().IsPressed() != rightPressed)
            {
                rightPressed = buttonSource.GetRightButton().IsPressed();
                if (rightPressed)
                {
                    CancelFadeOut(RightButton);
                    Core.Globals.SetActiveRecursive(InputRight, true);
                    // The button jumps to the touch point, pulled in so the whole texture stays on
                    // screen; assigning the Vector2 to the transform sets z to 0.
                    Vector2 position = buttonSource.GetRightButton().Position;
                    ClampToScreen(RightButton, ref position);
                    rightTransform.position = position;
                }
                else
                {
                    BeginFadeOut(RightButton);
                }
            }
            if (buttonSource.GetLeftButton().IsPressed() != leftPressed)
            {
                leftPressed = buttonSource.GetLeftButton().IsPressed();
                if (leftPressed)
                {
                    CancelFadeOut(LeftButton);
                    Core.Globals.SetActiveRecursive(InputLeft, true);
                    Vector2 position2 = buttonSource.GetLeftButton().Position;
                    ClampToScreen(LeftButton, ref position2);
                    leftTransform.position = position2;
                }
                else
                {
                    BeginFadeOut(LeftButton);
                }
            }
            return true;
        }
    }
}
