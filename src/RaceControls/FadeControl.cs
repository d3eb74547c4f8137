/*
 * Fades GUI elements out and brings them back for the race input overlays. Subclasses record each
 * element's starting alpha in OriginalAlphas, then call BeginFadeOut or CancelFadeOut as touches
 * end and start. Update is called once a frame: it measures the frame time, stops early while the
 * race is paused, and steps every fading element toward hidden. Reset makes every registered
 * element visible again at its stored alpha. Helpers keep a texture inside the screen and resize
 * its pixel inset around its centre.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace RaceControls
{
    public class FadeControl
    {
        protected const float ActivationDelay = 3f;
        protected const float FullAlpha = 1f;

        /// <summary>
        /// -1 means no frame has been timed yet; Update then reads the current time first, so the
        /// first FrameDelta is zero.
        /// </summary>
        private float previousTime;
        protected float FrameDelta;
        /// <summary>
        /// Amount taken off each fading element's counter on every unpaused Update; each counter
        /// starts at 1.
        /// </summary>
        protected float fadeOutStep;
        
        /// <summary>
        /// Maps each element to its remaining fade counter; an element is deactivated and removed
        /// once its counter reaches zero.
        /// </summary>
        protected Dictionary<GUIElement, float> FadingOut;
        /// <summary>
        /// Alpha each element had when it was registered. CancelFadeOut and the fade loop look
        /// elements up here, so any element passed to them must have been added first.
        /// </summary>
        protected Dictionary<GUIElement, float> OriginalAlphas;
        protected ModeGameRace RaceMode;

        public FadeControl()
        {
            fadeOutStep = 0.5f;
            previousTime = FrameDelta = -1f;
            FadingOut = new Dictionary<GUIElement, float>();
            RaceMode = State.EnsureRoot<ModeGameRace>();
            OriginalAlphas = new Dictionary<GUIElement, float>();
        }

        /// <summary>
        /// Position is in viewport fractions, so half the pixel-inset size is converted to a
        /// fraction of the screen. Example: a 128-pixel-wide texture on a 1280-pixel screen gives
        /// 0.05, so x = 0.02 becomes 0.05 and x = 0.99 becomes 0.95.
        /// </summary>
        protected void ClampToScreen(GUITexture texture, ref Vector2 position)
        {
            float num = texture.pixelInset.width * 0.5f / (float)Screen.width;
            float num2 = texture.pixelInset.height * 0.5f / (float)Screen.height;
            if (position.x - num < 0f)
            {
                position.x = num;
            }
            else
            if (position.x + num > 1f)
            {
                position.x = 1f - num;
            }

            if (position.y - num2 < 0f)
            {
                position.y = num2;
            }
            else
            if (position.y + num2 > 1f)
            {
                position.y = 1f - num2;
            }
        }

        protected void SetScale(GUITexture texture, float scaleX, float scaleY)
        {
            if (texture != null)
            {
                float num = texture.texture.width * ((scaleX <= 1f) ? scaleX : 1f);
                float num2 = texture.texture.height * ((scaleX <= 1f) ? scaleX : 1f);
                texture.pixelInset = new Rect(-num * 0.5f, -num2 * 0.5f, num, num2);
            }
        }

        /// <summary>
        /// Scale above 1 grows by only half the excess, so scaleX 2 gives 1.5, while values at or
        /// below 1 are used as given; scaleX sets both width and height. A 64x64 texture at 2
        /// becomes a 96x96 inset starting at (-48,-48), centred on the transform position.
        /// </summary>
        protected void ScaleTexture(GUITexture texture, float scaleX, float scaleY)
        {
            if (texture != null)
            {
                float num = scaleX;
                float num2;
                if (scaleX > 1f)
                {
                    num2 = scaleX - 1f;
                    num2 *= 0.5f;
                    num = 1f + num2;
                }
                float num3 = texture.texture.width * num;
                float num4 = texture.texture.height * num;
                texture.pixelInset = new Rect(-num3 * 0.5f, -num4 * 0.5f, num3, num4);
            }
        }

        public virtual void OnShow()
        {
        }

        /// <summary>
        /// Clearing the timing makes the next Update see a zero frame delta, so time before the
        /// reset does not count.
        /// </summary>
        public void Reset()
        {
            previousTime = (FrameDelta = -1f);
            foreach (KeyValuePair<GUIElement, float> item in OriginalAlphas)
            {
                item.Key.gameObject.SetActive(true);
                SetAlpha(item.Key, item.Value);
            }
            FadingOut.Clear();
        }

        public virtual void ApplyScale(float scaleX, float scaleY)
        {
        }

        /// <summary>
        /// Textures keep their alpha in their colour and text keeps it in its material colour; any
        /// other element kind is left unchanged.
        /// </summary>
        protected void SetAlpha(GUIElement element, float alpha)
        {
            if (element is GUITexture)
            {
                GUITexture gUITexture = element as GUITexture;
                Color color = gUITexture.color;
                color.a = alpha;
                gUITexture.color = color;
            }
            else
            if (element is GUIText)
            {
                GUIText gUIText = element as GUIText;
                Color textColor = gUIText.material.color;
                textColor.a = alpha;
                gUIText.material.color = textColor;
            }
        }

        /// <summary>
        /// Restarts the counter at 1 even if the element is already fading, so a repeated call
        /// gives it the full fade again.
        /// </summary>
        protected void BeginFadeOut(GUIElement element)
        {
            float value;
            if (FadingOut.TryGetValue(element, out value))
            {
                FadingOut[element] = 1f;
            }
            else
            {
                FadingOut.Add(element, 1f);
            }
        }

        /// <summary>
        /// Stops any fade and shows the element at once at its registered alpha, reactivating it if
        /// the fade had already hidden it.
        /// </summary>
        protected void CancelFadeOut(GUIElement element)
        {
            float originalAlpha = OriginalAlphas[element];
            SetAlpha(element, originalAlpha);
            element.gameObject.SetActive(true);
            FadingOut.Remove(element);
        }

        public virtual bool Update()
        {
            if (previousTime < 0f)
            {
                previousTime = Core.Globals.AppTime();
            }
            FrameDelta = Core.Globals.AppTime() - previousTime;
            previousTime = Core.Globals.AppTime();
            if (RaceMode.IsPaused)
            {
                return false;
            }
            // Fading advances per call, not per second. With a step of 0.5, a counter goes from 1
            // to 0.5 on the first call and is drawn at full stored alpha, because 0.5/0.5 is 1. On
            // the next unpaused Update it reaches 0 and the object is deactivated.
            for (int i = 0; i < FadingOut.Count; i++)
            {
                KeyValuePair<GUIElement, float> keyValuePair = FadingOut.ElementAt(i);
                float num = FadingOut[keyValuePair.Key] - fadeOutStep;
                if (num <= 0f)
                {
                    keyValuePair.Key.gameObject.SetActive(false);
                    // The entry is removed, so the count drops by one; stepping the index back
                    // keeps the loop from passing over an entry.
                    i--;
                    FadingOut.Remove(keyValuePair.Key);
                }
                else
                {
                    float originalAlpha = OriginalAlphas[keyValuePair.Key];
                    float num2 = num / 0.5f;
                    if (num2 > 1f)
                    {
                        num2 = 1f;
                    }
                    SetAlpha(keyValuePair.Key, originalAlpha * num2);
                    FadingOut[keyValuePair.Key] = num;
                }
            }
            return true;
        }
    }
}
