/*
 * Shows a virtual steering pad and a brake button, plus a throttle button when the source has no
 * automatic throttle, and moves the pad's thumb with the player's touch. The base class handles
 * pause, timing, brake and throttle, and this class adds the pad. It activates its objects on the
 * first unpaused Update and fades untouched controls after three seconds. The pad is shown while a
 * touch is held and fades on release. While a touch is held, the background sits at the pad origin
 * and the thumb follows the touch horizontally, kept within the background.
 */
using UnityEngine;

namespace RaceControls
{
    public class PadSteeringControls : RaceInputControls
    {
        private bool initialFadeDone;
        protected PadSteeringControl SteeringSource;
        private Vector2 thumbSize;
        protected Transform PadBackgroundTransform;
        protected Transform PadThumbTransform;
        private bool padActive;
        private float elapsed;
        private bool initialized;

        public PadSteeringControls(SteeringControl source) : base(source)
        {
            PadBackgroundTransform = InputPadBackground.transform;
            PadThumbTransform = InputPadThumb.transform;
            // Thumb size as a fraction of the screen, used in Update to keep the background
            // vertically on screen.
            thumbSize = new Vector2(InputPadThumb.pixelInset.width / (float)Screen.width, InputPadThumb.pixelInset.height / (float)Screen.height);
            SteeringSource = (source as PadSteeringControl);
            // Starting positions are in viewport fractions. Background and thumb take the pad's x
            // and y but keep their own z, which sets their draw order.
            Vector3 padPosition = new Vector3(0.25f, 0.2f, 0f);
            InputPad.transform.position = padPosition;
            Vector3 position = new Vector3(padPosition.x, padPosition.y, PadBackgroundTransform.position.z);
            Vector3 position2 = new Vector3(padPosition.x, padPosition.y, PadThumbTransform.position.z);
            PadBackgroundTransform.position = position;
            PadThumbTransform.position = position2;
            // With automatic throttle only the brake is shown, in the bottom-right corner;
            // otherwise the brake sits above the throttle on the right edge.
            if (source.HasAutoThrottle())
            {
                InputBrake.transform.position = new Vector3(0.92f, 0.1f, 0f);
            }
            else
            {
                InputBrake.transform.position = new Vector3(0.92f, 0.3f, 0f);
                InputThrottle.transform.position = new Vector3(0.92f, 0.1f, 0f);
            }
        }

        public GUITexture PadBackground
        {
            get
            {
                return InputPadBackground;
            }
        }

        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }
            if (!initialized)
            {
                Core.Globals.SetActiveRecursive(InputBrake, true);
                // The throttle is activated only when the source does not throttle automatically.
                Core.Globals.SetActiveRecursive(InputThrottle, !SteeringSource.HasAutoThrottle());
                Core.Globals.SetActiveRecursive(InputPad, true);
                initialized = true;
            }
            elapsed += FrameDelta;
            if (!initialFadeDone && elapsed >= 3f)
            {
                if (!SteeringSource.GetBrakePedal().IsPressed())
                {
                    BeginFadeOut(BrakeButton);
                }
                if (!SteeringSource.GetThrottlePedal().IsPressed())
                {
                    BeginFadeOut(ThrottleButton);
                }
                // Thumb and background start fading together, so the pad disappears as a whole.
                if (!SteeringSource.GetPadTouch().IsPressed())
                {
                    BeginFadeOut(InputPadThumb);
                    BeginFadeOut(InputPadBackground);
                }
                initialFadeDone = true;
            }
            if (SteeringSource.GetPadTouch().IsPressed() != padActive)
            {
                padActive = SteeringSource.GetPadTouch().IsPressed();
                if (padActive)
                {
                    CancelFadeOut(InputPadBackground);
                    CancelFadeOut(InputPadThumb);
                    Core.Globals.SetActiveRecursive(InputPad, true);
                }
                else
                {
                    BeginFadeOut(InputPadBackground);
                    BeginFadeOut(InputPadThumb);
                }
            }
            if (padActive)
            {
                Vector2 padOrigin = SteeringSource.PadOrigin;
                Vector2 thumbPosition = SteeringSource.GetPadTouch().Position;
                float num = InputPadBackground.pixelInset.width * 0.5f / (float)Screen.width;
                float num2 = InputPadThumb.pixelInset.width * 0.5f / (float)Screen.width;
                // The background centre's y is kept between half the thumb height and one minus
                // half the thumb height.
                float num3 = thumbSize.y * 0.5f;
                float num4 = 1f - thumbSize.y * 0.5f;
                if (padOrigin.y < num3)
                {
                    padOrigin.y = num3;
                }
                else
                {
                    if (padOrigin.y > num4)
                    {
                        padOrigin.y = num4;
                    }
                }
                PadBackgroundTransform.position = new Vector3(padOrigin.x, padOrigin.y, PadBackgroundTransform.position.z);
                // Horizontal travel is limited to the background half-width minus the thumb
                // half-width. Example with a 1000-pixel screen, a 200-pixel background and an
                // 80-pixel thumb: the limit is 0.06. An origin x of 0.3 and a touch x of 0.5 give
                // an offset of -0.2, so the thumb is placed at 0.36.
                Vector2 offset = padOrigin - thumbPosition;
                if (Scheduling.MathUtil.Abs((double)offset.x) > num - num2)
                {
                    thumbPosition.x = (padOrigin.x += ((!(offset.x > 0f)) ? (num - num2) : (-(num - num2))));
                }
                // Vertical touch movement is ignored, so the thumb always stays level with the
                // background.
                thumbPosition.y = padOrigin.y;
                PadThumbTransform.position = new Vector3(thumbPosition.x, thumbPosition.y, PadThumbTransform.position.z);
            }
            return true;
        }
    }
}
