/*
 * Draws a slider with Unity's immediate-mode GUI from an mx:HSlider or mx:VSlider XML node. The
 * constructor reads the range, snap step, value and skin textures into the styles returned by
 * GuiHelper. ComputeLayout turns vertical sliders into rotated horizontal ones and fits the height
 * to the thumb texture. DrawBackground draws the slider and raises ValueChanged, and arrow keys
 * step by SnapInterval.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Core;

namespace Magic.Gui.Unity.Controls
{
    public class Slider : Control
    {
        public float MinValue = 0f;
        public float MaxValue;
        public Action<Slider> ValueChanged;
        public float SnapInterval = 0f;
        public float Value;
        public bool IsHorizontal() { return horizontal; }
        public bool IsDragging() { return drag; }

        GUIStyle sliderStyle;
        GUIStyle thumbStyle;
        Vector2 thumbStyleBgSize = Vector2.zero;
        /// <summary>
        /// A value of -1 means no track texture was loaded, which turns off the track-height
        /// scaling in ComputeLayout.
        /// </summary>
        Vector2 sliderStyleBgSize = new Vector2(-1, -1);
        bool drag = false;
        bool mouseUp = false;
        bool horizontal;

        public Slider(Slider orig) : base(orig) { }

        protected Slider(State state, XmlNode node) : base(state, node)
        {
            var atlasSet = new Dictionary<string, string>();
            SetHorizontal(node.Name == "mx:HSlider");

            // reading values

            GuiReader.TryGetFloatAttribute(node, "minimum", out MinValue, 0);
            // Missing attributes default to a range of 0 to 10, no snapping, and a starting value
            // equal to the minimum.
            GuiReader.TryGetFloatAttribute(node, "maximum", out MaxValue, 10);
            GuiReader.TryGetFloatAttribute(node, "snapInterval", out SnapInterval, 0);
            GuiReader.TryGetFloatAttribute(node, "value", out Value, MinValue);
            string thumbUp; GuiReader.TryGetStringAttribute(node, "thumbUpSkin", out thumbUp, string.Empty);
            string thumbOver; GuiReader.TryGetStringAttribute(node, "thumbOverSkin", out thumbOver, string.Empty);
            string thumbDown; GuiReader.TryGetStringAttribute(node, "thumbDownSkin", out thumbDown, string.Empty);
            string sliderBg; GuiReader.TryGetStringAttribute(node, "trackSkin", out sliderBg, string.Empty);

            // applying defaults

            sliderStyle = GuiHelper.GetNamedStyle("horizontalslider");
            thumbStyle = GuiHelper.GetNamedStyle("horizontalsliderthumb");
            // Without these styles, the constructor returns before loading textures or setting a
            // default size.
            if (sliderStyle == null || thumbStyle == null)
            {
                global::Core.Globals.ReportErrorCategory(LogCat.GUI, "Slider: failed to get styles", null);
                return;
            }

            var tex = GuiHelper.LoadTextureWithParams(GetState(), thumbUp, atlasSet, true);
            var texOver = GuiHelper.LoadTextureWithParams(GetState(), thumbOver, atlasSet, true);
            var texDown = GuiHelper.LoadTextureWithParams(GetState(), thumbDown, atlasSet, true);
            // A texture that fails to load leaves the style's existing background in place.
            thumbStyle.normal.background = tex ?? thumbStyle.normal.background;
            thumbStyle.hover.background = texOver ?? thumbStyle.hover.background;
            thumbStyle.active.background = texDown ?? thumbStyle.active.background;
            if (tex != null)
            {
                GuiHelper.ApplyScaleGrid(atlasSet, tex, thumbStyle.border);

                thumbStyleBgSize = new Vector2(tex.width, tex.height);
            }

            var t = GuiHelper.LoadTextureWithParams(GetState(), sliderBg, atlasSet, true);
            sliderStyle.normal.background = t ?? sliderStyle.normal.background;
            if (t != null)
            {
                GuiHelper.ApplyScaleGrid(atlasSet, t, sliderStyle.border);

                // The track size is the larger of the track and thumb textures in each dimension.
                sliderStyleBgSize.x = Math.Max(t.width, thumbStyle.normal.background.width);
                sliderStyleBgSize.y = Math.Max(t.height, thumbStyle.normal.background.height);
            }
            // The default size is 160 by 12 for horizontal sliders and 12 by 160 for vertical
            // ones.
            SetSizeIfUnset(IsHorizontal() ? 160 : 12, IsHorizontal() ? 12 : 160);
        }

        void SetHorizontal(bool value) { horizontal = value; }

        protected override void ComputeLayout(float scaleWidth, float scaleHeight)
        {
            base.ComputeLayout(scaleWidth, scaleHeight);
            if (!IsHorizontal())
            {
                // Swaps width and height, moves the origin down by the old height and rotates by
                // 270 degrees, so the horizontal drawing appears vertical.
                bounds = new Rect(bounds.x, bounds.y + bounds.height, bounds.height, bounds.width);
                RotateTo(270f, false);
            }

            if (thumbStyle.normal.background != null)
            {
                // Narrows the bounds to the thumb texture height, centered. For example, a height
                // of 40 and a thumb of 20 raise y by 10.
                var h = thumbStyle.normal.background.height * (needsInitialLayout ? 1 : GetBounds().height / GetClipRect().height);
                bounds.y += 0.5f * bounds.height - 0.5f * h;
                bounds.height = h;
            }

            if (!needsInitialLayout)
            {
                if (thumbStyleBgSize.x > 0 && thumbStyleBgSize.y != -1)
                {
                    // Scales the thumb to the bounds height and keeps its aspect ratio. For
                    // example, a 30×60 texture with a bounds height of 30 becomes 15×30.
                    var scale = GetBounds().height / thumbStyleBgSize.y;
                    thumbStyle.fixedWidth = thumbStyleBgSize.x * scale;
                    thumbStyle.fixedHeight = thumbStyleBgSize.y * scale;
                }
                if (sliderStyleBgSize.y != -1)
                    sliderStyle.fixedHeight = sliderStyleBgSize.y * GetBounds().height / GetClipRect().height;
            }
        }

        public override void Draw()
        {
            // A hidden slider drops any drag in progress.
            if (!Visible)
                drag = false;
            base.Draw();
        }

        public override void DrawBackground()
        {
            base.DrawBackground();

            // When covered, the track and thumb are drawn as plain labels. The thumb sits at the
            // value's fraction of the free width: a width of 200, a thumb of 20 and a value of 5
            // in 0 to 10 give x + 90.
            if (IsCovered)
            {
                GUI.enabled = true;
                GUI.Label(bounds, string.Empty, sliderStyle);
                var r = new Rect(bounds);
                r.x += (r.width - thumbStyle.fixedWidth) * (Value - MinValue) / (MaxValue - MinValue);
                GUI.Label(r, string.Empty, thumbStyle);

                mouseUp = false;
                return;
            }

            GUI.SetNextControlName(GetId());
            // isDown is true when any touch input exists.
            bool isDown = IsEnabled();
            // A drag starts only on a press that is new this frame and inside the bounds, since
            // mouseUp keeps the previous frame's isDown. It then lasts while input continues and
            // the slider stays visible.
            if (!drag)
                drag = Visible && isDown && !mouseUp && bounds.Contains(Control.GetMousePosition());
            else
                drag = !Visible ? false : isDown;
            mouseUp = isDown;

            // Unity's slider handles the pointer input; vertical sliders also use it, relying on
            // the rotation from ComputeLayout.
            var fv = GUI.HorizontalSlider(GetBounds(), Value, MinValue, MaxValue, sliderStyle, ResolveStyle(thumbStyle));
            if (Value != fv)
            {
                Value = fv;
                if (ValueChanged != null)
                    ValueChanged.Invoke(this);
            }
        }

        protected new bool IsEnabled()
        {
            return RootNode.TouchInputs.Length > 0;
        }

        protected override void NavigateByKey(KeyCode key)
        {
            // Arrow keys on the slider's own axis step only when SnapInterval is above 0; right
            // and up increase the value. For example, 9.5 with a step of 1 and a maximum of 10
            // clamps to 10.
            if (SnapInterval > 0)
            {
                var h = IsHorizontal() && (key == KeyCode.RightArrow || key == KeyCode.LeftArrow);
                var v = !IsHorizontal() && (key == KeyCode.UpArrow || key == KeyCode.DownArrow);
                if (h || v)
                {
                    var newVal = Value;
                    newVal += key == KeyCode.RightArrow || key == KeyCode.UpArrow ? SnapInterval : -SnapInterval;
                    newVal = Mathf.Clamp(newVal, MinValue, MaxValue);
                    if (newVal != Value && ValueChanged != null)
                    {
                        Value = newVal;
                        ValueChanged.Invoke(this);
                    }
                    return;
                }
            }
            base.NavigateByKey(key);
        }

        public override string ToString() { return base.ToString() + (IsHorizontal() ? " horizontal" : " vertical"); }

        public static Control Create(State state, XmlNode node)
        {
            // Any other node name gives null, so callers can try each control type in turn.
            return node != null && (node.Name == "mx:HSlider" || node.Name == "mx:VSlider") ? new Slider(state, node) : null;
        }
    }

}
