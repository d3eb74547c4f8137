/*
 * Makes a canvas behave as an on/off switch. It uses the canvas's first button, first label, first
 * image as the "on" image and, if present, a second image as the "off" image. A click flips the
 * state, swaps which image is visible and calls the optional callback.
 */
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace ColorPicking
{
     public class ToggleButton
    {
        private System.Action changed;
        private Magic.Gui.Unity.Controls.Button button;
        private Magic.Gui.Unity.Controls.Canvas rootCanvas;
        private Magic.Gui.Unity.Controls.Image offImage;
        private Magic.Gui.Unity.Controls.Image onImage;
        private Magic.Gui.Unity.Controls.Label label;
        private bool isOn;

        public ToggleButton(Magic.Gui.Unity.Controls.Canvas canvas, System.Action onChanged = null)
        {
            changed = onChanged;
            rootCanvas = canvas;
            button = canvas.GetAllControlsByType<Magic.Gui.Unity.Controls.Button>().FirstOrDefault();
            label = canvas.GetAllControlsByType<Magic.Gui.Unity.Controls.Label>().FirstOrDefault();
            var images = canvas.GetAllControlsByType<Magic.Gui.Unity.Controls.Image>().ToList();
            // At least one image is required, because images[0] is read without a check.
            onImage = images[0];
            if(images.Count > 1)
                offImage = images[1];
            isOn = false;

            button.OnClick = OnButtonClicked;
        }

        public bool IsEnabled()
        {
            return rootCanvas.IsEnabled();
        }

        public void SetEnabled(bool enabled)
        {
            if(offImage != null)
                offImage.Tint.a = enabled ? 1f : 0.5f;
            onImage.Tint.a = enabled ? 1f : 0.5f;
            rootCanvas.SetEnabled(enabled);
        }

        private void SetAlphaRecursive(Magic.Gui.Unity.Controls.Control control, float val)
        {
            // The image that does not match the current state stays hidden at any alpha, and an
            // alpha of 0 hides every control.
            var isPassive = control == offImage && this.IsOn() || control == onImage && !this.IsOn();
            control.Tint.a = val;
            control.Visible = val > 0f && !isPassive;

            foreach (var c in control.GetChildren())
                this.SetAlphaRecursive(c, val);
        }

        public void SetAlpha(float val)
        {
            this.SetAlphaRecursive(rootCanvas, val);
        }

        public bool IsOn()
        {
            return isOn;
        }

        /// <summary>
        /// Sets the state without calling the change callback; only a click does that, through
        /// Toggle.
        /// </summary>
        public void SetOn(bool val)
        { 
            isOn = val;
            onImage.Visible = isOn;
            if(offImage != null)
                offImage.Visible = !isOn;
        }

        public void SetButtonText(string text)
        {
            button.ResetTooltip(text);
        }

        public void SetLabelText(string text)
        {
            label.SetText(text);
        }

        public bool IsActive()
        {
            return rootCanvas.Visible;
        }

        public void SetActive(bool visible)
        {
            rootCanvas.Visible = visible;
        }

        private void Toggle()
        {
            this.SetOn(!isOn);
            if (changed != null)
                changed();
        }

        private void OnButtonClicked(Magic.Gui.Unity.Controls.Button o)
        {
            this.Toggle();
        }
    }
}
