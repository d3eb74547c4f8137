/*
 * Drives the replay HUD. SpeedInputHandler turns touches, mouse clicks and the plus/minus keys
 * into slower/faster requests through two corner pedals. ReplayOverlay shows and fades the
 * matching GUI elements. Its Update first reveals the speed buttons and fades those not held after
 * half a second. After that it reacts only to changes in pedal state, showing an element when its
 * input starts and fading or hiding it when it stops. Brake and throttle indicators follow the
 * RaceController passed to setCamSkierControl.
 */
namespace RaceControls
{
    using Core;
    using UnityEngine;

    /// <summary>
    /// fasterPressed and slowerPressed are one-shot flags, cleared at the start of OnReset and
    /// OnTouchActive. The Pedal objects keep their own held state.
    /// </summary>
    public class SpeedInputHandler : TouchControl
    {
        public Pedal fasterButton;
        public Pedal slowerButton;
        public bool fasterPressed;
        public bool slowerPressed;

        public SpeedInputHandler(string name) : base(name, "")
        {
            // Each pedal is 15% of the screen width and height: one at the left edge, one starting
            // at 85% of the width. Example: at 1920×1080 each is 288×162, with the faster pedal at
            // x = 1632. Screen size is read only here, so a later resolution change does not
            // resize them.
            this.slowerButton = new Pedal("Slower", new Rect(0f, 0f, ((float) Screen.width) * 0.15f, ((float) Screen.height) * 0.15f));
            this.fasterButton = new Pedal("Faster", new Rect(((float) Screen.width) * 0.85f, 0f, ((float) Screen.width) * 0.15f, ((float) Screen.height) * 0.15f));
        }

        /// <summary>
        /// Forwarded to both pedals, so each sees every lifted finger.
        /// </summary>
        protected override void OnTouchEnded(int fingerId)
        {
            base.OnTouchEnded(fingerId);
            this.slowerButton.OnTouchEnded(fingerId);
            this.fasterButton.OnTouchEnded(fingerId);
        }

        protected override void OnReset()
        {
            base.OnReset();
            this.fasterPressed = false;
            this.slowerPressed = false;
            // GetKeyDown is true only on the frame the key goes down, so holding a key gives one
            // request. Plus wins if both keys go down on the same frame.
            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                this.fasterPressed = true;
            }
            else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                this.slowerPressed = true;
            }
        }

        protected override void OnTouchActive(Touch touch)
        {
            base.OnTouchActive(touch);
            this.slowerButton.OnTouchActive(touch);
            this.fasterButton.OnTouchActive(touch);
            this.slowerPressed = this.fasterPressed = false;
            // A mouse click inside a pedal's rectangle sets that request. The slower pedal is
            // tested first.
            if (Input.GetMouseButtonDown(0))
            {
                if (this.slowerButton.BoundingClientRect.Contains(RootNode.MousePosition))
                {
                    this.slowerPressed = true;
                }
                else if (this.fasterButton.BoundingClientRect.Contains(RootNode.MousePosition))
                {
                    this.fasterPressed = true;
                }
            }
        }
    }

    public class ReplayOverlay : FadeControl
    {
        protected SpeedInputHandler speedButtons;
        private bool lastStateSlower;
        private bool lastStateFaster;
        private bool lastStateBrake;
        private bool lastStateThrottle;
        protected GameObject imageReplay;
        protected GameObject buttonFaster;
        protected GameObject buttonSlower;
        protected GameObject replaySpeed;
        protected GUITexture imageFaster;
        protected GUITexture imageSlower;
        protected GUITexture imageSpeed;
        public GUIText textSpeed;
        protected GameObject inputBrake;
        protected GameObject inputThrottle;
        protected GUITexture imageBrake;
        protected GUITexture imageThrottle;
        private bool onAtBeginning;
        private bool offAfterBeginning;
        private float beginningShowTime;
        private RaceController camSkierControl;

        /// <summary>
        /// GameObject.Find only returns active objects, so the whole Input hierarchy is activated
        /// during the lookups. It is deactivated afterwards, leaving only its root and the Replay
        /// image active.
        /// </summary>
        public ReplayOverlay(SpeedInputHandler handler)
        {
            this.fadeOutStep = 0.025f;
            this.speedButtons = handler;
            GameObject go = GameObject.Find("Input");
            Globals.SetActiveRecursive(go, true);
            this.imageReplay = GameObject.Find("Replay");
            this.buttonSlower = GameObject.Find("ButtonSlower");
            this.buttonFaster = GameObject.Find("ButtonFaster");
            this.replaySpeed = GameObject.Find("ReplaySpeed");
            this.imageSlower = GameObject.Find("Slower").GetComponent<GUITexture>();
            this.imageFaster = GameObject.Find("Faster").GetComponent<GUITexture>();
            this.imageSpeed = GameObject.Find("Speed").GetComponent<GUITexture>();
            this.textSpeed = GameObject.Find("SpeedText").GetComponent<GUIText>();
            this.inputBrake = GameObject.Find("InputBrake");
            this.inputThrottle = GameObject.Find("InputThrottle");
            this.imageBrake = GameObject.Find("Brake").GetComponent<GUITexture>();
            this.imageThrottle = GameObject.Find("Throttle").GetComponent<GUITexture>();
            // Each element's starting alpha is stored under the element itself before any fading.
            // The speed text takes its alpha from its material color.
            this.OriginalAlphas.Add(this.imageSlower, this.imageSlower.color.a);
            this.OriginalAlphas.Add(this.imageFaster, this.imageFaster.color.a);
            this.OriginalAlphas.Add(this.imageSpeed, this.imageSpeed.color.a);
            this.OriginalAlphas.Add(this.textSpeed, this.textSpeed.material.color.a);
            this.OriginalAlphas.Add(this.imageBrake, this.imageBrake.color.a);
            this.OriginalAlphas.Add(this.imageThrottle, this.imageThrottle.color.a);
            // Positions are in the 0 to 1 screen space used by GUITexture and GUIText. Slower and
            // brake share the lower left; faster and throttle share the lower right.
            this.buttonSlower.transform.position = new Vector3(0.08f, 0.1f, 0f);
            this.buttonFaster.transform.position = new Vector3(0.92f, 0.1f, 0f);
            this.inputBrake.transform.position = new Vector3(0.08f, 0.1f, 0f);
            this.inputThrottle.transform.position = new Vector3(0.92f, 0.1f, 0f);
            Globals.SetActiveRecursive(go, false);
            go.SetActive(true);
            this.imageReplay.SetActive(true);
        }

        /// <summary>
        /// Hides everything under the Replay object, then re-enables just that object, so child
        /// indicators stay hidden until Update shows them.
        /// </summary>
        public override void OnShow()
        {
            Globals.SetActiveRecursive(this.imageReplay, false);
            this.imageReplay.SetActive(true);
        }

        public override void ApplyScale(float scaleX, float scaleY)
        {
            base.ApplyScale(scaleX, scaleY);
            this.ScaleTexture(this.imageFaster, scaleX, scaleY);
            this.ScaleTexture(this.imageSlower, scaleX, scaleY);
            this.ScaleTexture(this.imageSpeed, scaleX, scaleY);
            this.ScaleTexture(this.imageBrake, scaleX, scaleY);
            this.ScaleTexture(this.imageThrottle, scaleX, scaleY);
        }

        public override bool Update()
        {
            // Returns false without changing anything when the base update declines the frame.
            if (!base.Update())
            {
                return false;
            }
            // Runs on the first accepted frame only, turning on the speed buttons and the speed
            // indicator.
            if (!this.onAtBeginning)
            {
                Globals.SetActiveRecursive(this.buttonSlower, true);
                Globals.SetActiveRecursive(this.buttonFaster, true);
                Globals.SetActiveRecursive(this.replaySpeed, true);
                this.onAtBeginning = true;
            }
            this.beginningShowTime += base.FrameDelta;
            // After 0.5 seconds of accumulated FrameDelta, every element not backed by a held
            // pedal starts fading; this happens once. The speed indicator stays if either pedal is
            // held.
            if (!this.offAfterBeginning && (this.beginningShowTime >= 0.5f))
            {
                if (!this.speedButtons.slowerButton.IsPressed() && !this.speedButtons.fasterButton.IsPressed())
                {
                    this.BeginFadeOut(this.imageSpeed);
                    this.BeginFadeOut(this.textSpeed);
                }
                if (!this.speedButtons.slowerButton.IsPressed())
                {
                    this.BeginFadeOut(this.imageSlower);
                }
                if (!this.speedButtons.fasterButton.IsPressed())
                {
                    this.BeginFadeOut(this.imageFaster);
                }
                this.offAfterBeginning = true;
            }
            if (this.camSkierControl != null)
            {
                bool brakeActive = false;
                bool throttleActive = false;
                int hockeBremse = this.camSkierControl.hockeBremse;
                // Positive values show the throttle indicator, negative ones the brake, and zero
                // shows neither.
                if (hockeBremse == 0)
                {
                    brakeActive = false;
                    throttleActive = false;
                }
                else if (hockeBremse > 0)
                {
                    throttleActive = true;
                }
                else
                {
                    brakeActive = true;
                }
                // Only a change from the last state acts. A newly active input cancels its fade
                // and shows its object; a released one is hidden at once rather than faded.
                if (brakeActive != this.lastStateBrake)
                {
                    this.lastStateBrake = brakeActive;
                    if (this.lastStateBrake)
                    {
                        this.CancelFadeOut(this.imageBrake);
                        Globals.SetActiveRecursive(this.inputBrake, true);
                    }
                    else
                    {
                        Globals.SetActiveRecursive(this.inputBrake, false);
                    }
                }
                if (throttleActive != this.lastStateThrottle)
                {
                    this.lastStateThrottle = throttleActive;
                    if (this.lastStateThrottle)
                    {
                        this.CancelFadeOut(this.imageThrottle);
                        Globals.SetActiveRecursive(this.inputThrottle, true);
                    }
                    else
                    {
                        Globals.SetActiveRecursive(this.inputThrottle, false);
                    }
                }
            }
            bool slowerChanged = false;
            bool fasterChanged = false;
            // Slower and faster use the same change detection, but on release they fade out
            // instead of hiding.
            if (this.speedButtons.slowerButton.IsPressed() != this.lastStateSlower)
            {
                slowerChanged = true;
                this.lastStateSlower = this.speedButtons.slowerButton.IsPressed();
                if (this.lastStateSlower)
                {
                    this.CancelFadeOut(this.imageSlower);
                    Globals.SetActiveRecursive(this.buttonSlower, true);
                }
                else
                {
                    this.BeginFadeOut(this.imageSlower);
                }
            }
            if (this.speedButtons.fasterButton.IsPressed() != this.lastStateFaster)
            {
                fasterChanged = true;
                this.lastStateFaster = this.speedButtons.fasterButton.IsPressed();
                if (this.lastStateFaster)
                {
                    this.CancelFadeOut(this.imageFaster);
                    Globals.SetActiveRecursive(this.buttonFaster, true);
                }
                else
                {
                    this.BeginFadeOut(this.imageFaster);
                }
            }
            // The shared speed readout shows while either pedal is held and fades once both are
            // released. It is checked only on frames where one of them changed.
            if (slowerChanged || fasterChanged)
            {
                if (this.lastStateSlower || this.lastStateFaster)
                {
                    this.CancelFadeOut(this.textSpeed);
                    this.CancelFadeOut(this.imageSpeed);
                    Globals.SetActiveRecursive(this.replaySpeed, true);
                }
                else
                {
                    this.BeginFadeOut(this.textSpeed);
                    this.BeginFadeOut(this.imageSpeed);
                }
            }
            return true;
        }

        /// <summary>
        /// Until this is called, the brake and throttle indicators are never updated.
        /// </summary>
        public virtual void setCamSkierControl(RaceController controller)
        {
            this.camSkierControl = controller;
        }
    }
}
