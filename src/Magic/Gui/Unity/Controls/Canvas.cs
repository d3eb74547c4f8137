/*
 * A layout container control, built from "mx:Canvas" or "mx:Application" XML nodes, that can
 * scroll its children, keep an aspect ratio, grow to fit its children, drive a camera viewport and
 * press chosen buttons on key events. The constructor reads every setting and skins the scrollbars
 * once. Each OnLayout then scales the scrollbars, lays out, optionally expands, recomputes scroll
 * state through SetBottom, resolves button IDs on its first chance and sets the initial focus.
 * Drawing is split in two: DrawBackground opens a GUI scroll view and OnDrawn closes it, both
 * gated by scrollActive, while ApplyScrollOffset pushes scrollPosition into every descendant's
 * Pivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using Core;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class Canvas : Control
    {

        /// <summary>
        /// Raw IDs from the comma-separated enterState attribute; they are not trimmed, so "a, b"
        /// yields " b". OnLayout resolves them into enterButtons once and then clears this list.
        /// </summary>
        private List<string> enterButtonIds;
        public bool AutoExpand;
        /// <summary>
        /// Raw IDs from exitState, handled the same way as enterButtonIds but resolved into
        /// exitButtons.
        /// </summary>
        private List<string> exitButtonIds;
        private List<Button> enterButtons;
        private List<Button> exitButtons;
        /// <summary>
        /// Camera found by GameObject name in the constructor; when set, every OnLayout makes it
        /// orthographic and fits its viewport to the canvas bounds.
        /// </summary>
        private Camera targetCamera;
        /// <summary>
        /// True only while the content reaches past the canvas bounds, as computed by SetBottom. It
        /// gates both BeginScrollView in DrawBackground and EndScrollView in OnDrawn, so it must
        /// not change between those two calls.
        /// </summary>
        private bool scrollActive;
        /// <summary>
        /// ID of the control to focus on the first layout; it is emptied if no such control exists,
        /// which makes the topmost focusable button the fallback.
        /// </summary>
        private string focusId;
        private bool swipeScrolling;
        /// <summary>
        /// ComputeLayout acts on "height", "width" or "both"; an empty string turns the
        /// aspect-ratio logic off.
        /// </summary>
        private string maintainAspectRatio;
        private GUIStyle horizontalScrollbarStyle;
        private GUIStyle horizontalThumbStyle;
        private GUIStyle verticalThumbStyle;
        private GUIStyle verticalScrollbarStyle;
        /// <summary>
        /// Union of the visible descendants' rectangles, in the same coordinates as bounds; it is
        /// set by SetBottom and passed to BeginScrollView as the view rect.
        /// </summary>
        private Rect contentRect;
        /// <summary>
        /// True when either scroll policy is "on" or "swipe"; while false, SetBottom does nothing
        /// and scrolling stays inactive.
        /// </summary>
        public bool IsScrolling;
        public Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// -1 means no custom horizontal scrollbar texture was loaded, and OnLayout then leaves the
        /// horizontal bar heights alone.
        /// </summary>
        private int horizontalScrollbarHeight = -1;
        /// <summary>
        /// -1 means no custom vertical scrollbar texture was loaded, and OnLayout then leaves the
        /// vertical bar widths alone.
        /// </summary>
        private int verticalScrollbarWidth = -1;

        protected Canvas(State state, XmlNode node)
            : base(state, node)
        {
            // With no node the constructor returns before any attribute is read, so every field
            // keeps its default value.
            if (node == null)
                return;
            string horizontalPolicy;
            GuiReader.TryGetStringAttribute(node, "horizontalScrollPolicy", out horizontalPolicy, "off");
            string verticalPolicy;
            GuiReader.TryGetStringAttribute(node, "verticalScrollPolicy", out verticalPolicy, "off");
            this.enterButtonIds = new List<string>();
            this.exitButtons = new List<Button>();
            string enterState;
            GuiReader.TryGetStringAttribute(node, "enterState", out enterState, string.Empty);
            // Only a non-empty attribute replaces the empty list; for example "ok,next" becomes
            // ["ok", "next"].
            if (!string.IsNullOrEmpty(enterState))
                this.enterButtonIds = enterState.Split(new char[] { ',' }).ToList();
            this.exitButtonIds = new List<string>();
            this.enterButtons = new List<Button>();
            string exitState;
            GuiReader.TryGetStringAttribute(node, "exitState", out exitState, string.Empty);
            if (!string.IsNullOrEmpty(exitState))
                this.exitButtonIds = exitState.Split(new char[] { ',' }).ToList();
            GuiReader.TryGetStringAttribute(node, "focus", out this.focusId, string.Empty);
            GuiReader.TryGetStringAttribute(node, "maintainAspectRatio", out this.maintainAspectRatio, string.Empty);
            string cameraName;
            GuiReader.TryGetStringAttribute(node, "camera", out cameraName, string.Empty);
            GuiReader.TryGetBoolAttribute(node, "autoExpand", out this.AutoExpand, false);
            // Swipe on either axis switches the whole canvas into swipe mode.
            this.swipeScrolling = horizontalPolicy == "swipe" || verticalPolicy == "swipe";
            this.IsScrolling = horizontalPolicy == "on" || verticalPolicy == "on" || this.swipeScrolling;
            this.horizontalScrollbarStyle = GuiHelper.GetNamedStyle("horizontalscrollbar");
            this.verticalScrollbarStyle = GuiHelper.GetNamedStyle("verticalscrollbar");
            this.verticalThumbStyle = GuiHelper.GetNamedStyle("verticalscrollbarthumb");
            this.horizontalThumbStyle = GuiHelper.GetNamedStyle("horizontalscrollbarthumb");
            // In swipe mode the track styles lose their fixed sizes; in Unity a fixed size of 0
            // means the style is not fixed-size.
            if (this.swipeScrolling)
            {
                this.horizontalScrollbarStyle.fixedWidth = 0.0f;
                this.horizontalScrollbarStyle.fixedHeight = 0.0f;
                this.verticalScrollbarStyle.fixedWidth = 0.0f;
                this.verticalScrollbarStyle.fixedHeight = 0.0f;
            }
            if (this.IsScrolling)
            {
                // This dictionary is handed to every LoadScrollBarTexture call and then to
                // ApplyScaleGrid. It is cleared before each new texture group so that the vertical
                // group does not pick up the horizontal group's entries.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Clear();
                Texture2D horizontalThumbUp = this.LoadScrollBarTexture(node, "horizontalScrollBarStyleName", "thumbUpSkin", dictionary);
                Texture2D horizontalThumbOver = this.LoadScrollBarTexture(node, "horizontalScrollBarStyleName", "thumbOverSkin", dictionary);
                Texture2D horizontalThumbDown = this.LoadScrollBarTexture(node, "horizontalScrollBarStyleName", "thumbDownSkin", dictionary);
                // Any single thumb texture is enough to restyle the thumb; missing states fall
                // back as shown below.
                if (horizontalThumbUp != null || horizontalThumbOver != null || horizontalThumbDown != null)
                {
                    this.horizontalThumbStyle.normal.background = horizontalThumbUp ?? this.horizontalThumbStyle.normal.background;
                    // Hover uses the over skin, else the up skin, else the style's existing hover
                    // background.
                    this.horizontalThumbStyle.hover.background = horizontalThumbOver ?? horizontalThumbUp ?? this.horizontalThumbStyle.hover.background;
                    this.horizontalThumbStyle.active.background = horizontalThumbDown ?? horizontalThumbUp ?? this.horizontalThumbStyle.active.background;
                    GuiHelper.ApplyScaleGrid(dictionary, horizontalThumbUp, this.horizontalThumbStyle.border);
                    // The thumb's normal background, custom or existing, sets the starting bar
                    // height that OnLayout later scales.
                    this.horizontalScrollbarHeight = this.horizontalThumbStyle.normal.background.height;
                    // Padding and overflow are zeroed so that the thumb draws exactly inside the
                    // measured bar height.
                    this.horizontalThumbStyle.padding.left = this.horizontalThumbStyle.padding.right = this.horizontalThumbStyle.padding.top = this.horizontalThumbStyle.padding.bottom = 0;
                    this.horizontalThumbStyle.overflow.left = this.horizontalThumbStyle.overflow.right = this.horizontalThumbStyle.overflow.top = this.horizontalThumbStyle.overflow.bottom = 0;
                }
                Texture2D horizontalTrack = this.LoadScrollBarTexture(node, "horizontalScrollBarStyleName", "trackSkin", dictionary);
                if (horizontalTrack != null)
                {
                    this.horizontalScrollbarStyle.normal.background = horizontalTrack;
                    GuiHelper.ApplyScaleGrid(dictionary, horizontalTrack, this.horizontalScrollbarStyle.border);
                    // The bar height is the larger of the thumb and track heights; for example a
                    // thumb of 12 and a track of 16 gives 16, and with no thumb the -1 loses to
                    // the track height.
                    this.horizontalScrollbarHeight = Math.Max(horizontalTrack.height, this.horizontalScrollbarHeight);
                }
                dictionary.Clear();
                Texture2D verticalThumbUp = this.LoadScrollBarTexture(node, "verticalScrollBarStyleName", "thumbUpSkin", dictionary);
                Texture2D verticalThumbOver = this.LoadScrollBarTexture(node, "verticalScrollBarStyleName", "thumbOverSkin", dictionary);
                Texture2D verticalThumbDown = this.LoadScrollBarTexture(node, "verticalScrollBarStyleName", "thumbDownSkin", dictionary);
                if (verticalThumbUp != null || verticalThumbOver != null || verticalThumbDown != null)
                {
                    this.verticalThumbStyle.normal.background = verticalThumbUp ?? this.verticalThumbStyle.normal.background;
                    this.verticalThumbStyle.hover.background = verticalThumbOver ?? verticalThumbUp ?? this.verticalThumbStyle.hover.background;
                    this.verticalThumbStyle.active.background = verticalThumbDown ?? verticalThumbUp ?? this.verticalThumbStyle.active.background;
                    GuiHelper.ApplyScaleGrid(dictionary, verticalThumbUp, this.verticalThumbStyle.border);
                    // The width of the vertical thumb background seeds verticalScrollbarWidth, as
                    // the height does for the horizontal bar.
                    this.verticalScrollbarWidth = this.verticalThumbStyle.normal.background.width;
                    this.verticalThumbStyle.padding.left = this.verticalThumbStyle.padding.right = this.verticalThumbStyle.padding.top = this.verticalThumbStyle.padding.bottom = 0;
                    this.verticalThumbStyle.overflow.left = this.verticalThumbStyle.overflow.right = this.verticalThumbStyle.overflow.top = this.verticalThumbStyle.overflow.bottom = 0;
                }
                dictionary.Clear();
                Texture2D verticalTrack = this.LoadScrollBarTexture(node, "verticalScrollBarStyleName", "trackSkin", dictionary);
                if (verticalTrack != null)
                {
                    this.verticalScrollbarStyle.normal.background = verticalTrack;
                    GuiHelper.ApplyScaleGrid(dictionary, verticalTrack, this.verticalScrollbarStyle.border);
                    // The larger of the track and thumb widths wins, in the same way as the
                    // horizontal height.
                    this.verticalScrollbarWidth = Math.Max(verticalTrack.width, this.verticalScrollbarWidth);
                }
            }
            // The camera lookup is the last step, so returning here skips only that step.
            if (string.IsNullOrEmpty(cameraName))
                return;
            GameObject gameObject = GameObject.Find(cameraName);
            if (gameObject != null)
                this.targetCamera = gameObject.GetComponent<Camera>();
            // If the GameObject is missing or has no Camera component, the failure is reported
            // with both names and the canvas stays without a camera.
            if (this.targetCamera != null)
                return;
            Globals.ReportErrorCategory(LogCat.GUI, "Failed to get camera '" + cameraName + "' for canvas '" + this.GetId() + "'", null);
        }

        /// <summary>
        /// Only the base copy runs; none of this class's own fields are copied, so they keep their
        /// defaults.
        /// </summary>
        public Canvas(Canvas other)
            : base(other)
        {
        }

        public Rect GetContentRect()
        {
            return this.contentRect;
        }

        /// <summary>
        /// contentRect is moved along with the bounds so the scroll view's content stays lined up
        /// with the canvas.
        /// </summary>
        public override void OffsetX(float offset)
        {
            base.OffsetX(offset);
            this.contentRect.x += offset;
        }

        public override void OffsetY(float offset)
        {
            base.OffsetY(offset);
            this.contentRect.y += offset;
        }

        /// <summary>
        /// Returns AutoExpand, so this is true exactly when the autoExpand attribute was set.
        /// </summary>
        protected override bool ShouldSkipLayout()
        {
            return this.AutoExpand;
        }

        /// <summary>
        /// After the base layout, one dimension of the bounds is refit to the clip rect's aspect
        /// ratio. The step is skipped when no mode is set or the initial layout is still pending.
        /// </summary>
        protected override void ComputeLayout(float width, float height)
        {
            base.ComputeLayout(width, height);
            if (string.IsNullOrEmpty(this.maintainAspectRatio) || this.needsInitialLayout)
                return;
            float clipAspect = this.GetClipRect().width / this.GetClipRect().height;
            float parentAspect = this.GetParent().GetBounds().width / this.GetParent().GetBounds().height;
            // && binds tighter than ||, so "both" fits the width only when the parent is wider
            // than the clip; if the two aspects are equal, neither branch changes anything.
            if (this.maintainAspectRatio == "height" || this.maintainAspectRatio == "both" && parentAspect > clipAspect)
            {
                // Example: a 200x100 clip rect has aspect 2, so a bounds height of 300 gives a
                // width of 600. The x offset below keeps the centre or the right edge fixed when
                // those anchors are set; otherwise the left edge stays fixed.
                float newWidth = this.GetClipRect().width / this.GetClipRect().height * this.GetBounds().height;
                if (this.GetHorizontalCenter().HasValue)
                    this.bounds.x = this.bounds.x + this.bounds.width / 2f - newWidth / 2f;
                else if (this.GetRight().HasValue)
                    this.bounds.x = this.bounds.x + this.bounds.width - newWidth;
                this.bounds.width = newWidth;
            }
            else if (this.maintainAspectRatio == "width" || this.maintainAspectRatio == "both" && parentAspect < clipAspect)
            {
                // Example: a 200x100 clip rect and a bounds width of 400 give a height of 200,
                // anchored at the vertical centre, the bottom or the top.
                float newHeight = this.GetClipRect().height / this.GetClipRect().width * this.GetBounds().width;
                if (this.GetVerticalCenter().HasValue)
                    this.bounds.y = this.bounds.y + this.bounds.height / 2f - newHeight / 2f;
                else if (this.GetBottom().HasValue)
                    this.bounds.y = this.bounds.y + this.bounds.height - newHeight;
                this.bounds.height = newHeight;
            }
        }

        protected override void HandleEvent(object eventData, ref bool handled)
        {
            // Blocked action keys or a modal state disable both button shortcuts.
            if (this.GetState().IsGuiActionKeyBlocked || this.GetState().IsDisabledByModalState)
                return;
            // The escape shortcut only applies when the state has no child states.
            if (eventData is EscapeBinding && this.GetState().ChildList.Count == 0)
            {
                // Picks the first exit button whose ShowsDebugBox returns true, marks the event
                // handled and calls ShouldSkipLayout on it.
                Button button = this.exitButtons.FirstOrDefault(exitButton => exitButton.ShowsDebugBox());
                if (button != null)
                {
                    handled = true;
                    button.ShouldSkipLayout();
                }
            }
            // This check is separate from the escape branch, so one event can pass through both
            // and have handled set by either.
            if (!(eventData is KeyBinding))
                return;
            Button button1 = this.enterButtons.FirstOrDefault(enterButton => enterButton.ShowsDebugBox());
            if (button1 == null)
                return;
            handled = true;
            button1.ShouldSkipLayout();
        }

        public override void DrawBackground()
        {
            base.DrawBackground();
            if (this.scrollActive)
            {
                // BeginScrollView takes the track styles as arguments but reads the thumb styles
                // from GUI.skin, so the canvas's thumbs are swapped in and the originals are
                // saved.
                GUIStyle horizontalScrollbarThumb = GUI.skin.horizontalScrollbarThumb;
                GUIStyle verticalScrollbarThumb = GUI.skin.verticalScrollbarThumb;
                GUI.skin.horizontalScrollbarThumb = this.horizontalThumbStyle ?? horizontalScrollbarThumb;
                GUI.skin.verticalScrollbarThumb = this.verticalThumbStyle ?? verticalScrollbarThumb;
                // The skin thumbs are the canvas's own styles at this point, so zeroing their
                // fixed sizes changes those styles.
                if (this.swipeScrolling)
                {
                    GUI.skin.horizontalScrollbarThumb.fixedWidth = 0.0f;
                    GUI.skin.horizontalScrollbarThumb.fixedHeight = 0.0f;
                    GUI.skin.verticalScrollbarThumb.fixedWidth = 0.0f;
                    GUI.skin.verticalScrollbarThumb.fixedHeight = 0.0f;
                }
                // The clip begins here and the children draw inside it; OnDrawn ends it, which is
                // why both check scrollActive.
                Vector2 vector2 = GUI.BeginScrollView(this.bounds, this.scrollPosition, this.contentRect, this.horizontalScrollbarStyle, this.verticalScrollbarStyle);
                // Under a modal state the user's scrolling is ignored; swipe mode writes (0,0)
                // instead of the scrollbar result.
                if (!this.GetState().IsDisabledByModalState)
                    this.scrollPosition = !this.swipeScrolling ? vector2 : new Vector2(0.0f, 0.0f);
                // The skin thumbs are restored right away so that other controls draw with the
                // default thumbs.
                GUI.skin.horizontalScrollbarThumb = horizontalScrollbarThumb;
                GUI.skin.verticalScrollbarThumb = verticalScrollbarThumb;
            }
            // This runs even when scrolling is inactive; in that case it only walks the tree and
            // leaves Pivot untouched.
            this.ApplyScrollOffset(this);
        }

        protected override void OnDrawn()
        {
            base.OnDrawn();
            if (!this.scrollActive)
                return;
            // Closes the scroll view opened in DrawBackground.
            GUI.EndScrollView();
        }

        protected override void OnLayout(int width, int height, bool force)
        {
            // Scrollbar sizes are scaled by the ratio of the bounds to the clip rect. For example,
            // a bar height of 16, a bounds height of 600 and a clip height of 300 give a fixed
            // height of 32.
            if (!this.needsInitialLayout)
            {
                if (this.horizontalScrollbarHeight != -1)
                {
                    if (this.horizontalThumbStyle != null)
                        this.horizontalThumbStyle.fixedHeight = (float)this.horizontalScrollbarHeight * this.GetBounds().height / this.GetClipRect().height;
                    if (this.horizontalScrollbarStyle != null)
                        this.horizontalScrollbarStyle.fixedHeight = (float)this.horizontalScrollbarHeight * this.GetBounds().height / this.GetClipRect().height;
                }
                if (this.verticalScrollbarWidth != -1)
                {
                    if (this.verticalThumbStyle != null)
                        this.verticalThumbStyle.fixedWidth = (float)this.verticalScrollbarWidth * this.GetBounds().width / this.GetClipRect().width;
                    if (this.verticalScrollbarStyle != null)
                        this.verticalScrollbarStyle.fixedWidth = (float)this.verticalScrollbarWidth * this.GetBounds().width / this.GetClipRect().width;
                }
            }
            // The flag is captured before base.OnLayout, so the focus step below reacts to the
            // state as it was before this pass.
            bool wasInitialLayout = this.needsInitialLayout;
            base.OnLayout(width, height, force);
            // The union includes this canvas's own rectangle, so minOffset is never positive. For
            // example, bounds (0,0,100,100) and a child reaching x=150 give maxOffset (50,0).
            if (this.AutoExpand)
            {
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 max = new Vector2(float.MinValue, float.MinValue);
                Canvas.AccumulateBounds(this, ref min, ref max, false);
                Vector2 minOffset = min - new Vector2(this.bounds.x, this.bounds.y);
                Vector2 maxOffset = max - new Vector2(this.bounds.x + this.bounds.width, this.bounds.y + this.bounds.height);
                this.ResizeBounds(minOffset, maxOffset, true, string.Empty);
            }
            // Scroll state is recomputed after any resize so that it reflects the final bounds.
            this.RefreshScroll();
            // IDs are resolved through the root control the first time, then cleared whether they
            // were found or not, so the lookup runs only once; an error naming the first ID is
            // reported only when none resolved.
            if (this.enterButtons.Count == 0 && this.enterButtonIds.Count > 0)
            {
                foreach (string buttonId in this.enterButtonIds)
                {
                    Button controlById = this.GetRootControl().GetControlById<Button>(buttonId);
                    if (controlById != null)
                        this.enterButtons.Add(controlById);
                }
                if (this.enterButtons.Count == 0)
                    Globals.ReportErrorCategory(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for canvas '{1}'", this.enterButtonIds[0], this.GetId()), null);
                this.enterButtonIds.Clear();
            }
            if (this.exitButtons.Count == 0 && this.exitButtonIds.Count > 0)
            {
                foreach (string buttonId in this.exitButtonIds)
                {
                    Button controlById = this.GetRootControl().GetControlById<Button>(buttonId);
                    if (controlById != null)
                        this.exitButtons.Add(controlById);
                }
                if (this.exitButtons.Count == 0)
                    Globals.ReportErrorCategory(LogCat.GUI, string.Format("Failed to set '{0}' as button esc for canvas '{1}'", this.exitButtonIds[0], this.GetId()), null);
                this.exitButtonIds.Clear();
            }
            // Focus is set only on the first layout: the focus control if it was found, otherwise
            // the focusable Button with the smallest y.
            if (wasInitialLayout)
            {
                Control control = null;
                if (!string.IsNullOrEmpty(this.focusId))
                {
                    control = this.GetRootControl().GetControlById<Control>(this.focusId);
                    if (control == null)
                        this.focusId = string.Empty;
                }
                if (string.IsNullOrEmpty(this.focusId))
                {
                    float topmost = float.MaxValue;
                    foreach (Button button in this.GetAllControlsByType<Button>())
                    {
                        // Using >= keeps the earlier-found button when two share the same top y.
                        if (!button.CanFocus() || button.GetBounds().y >= topmost)
                            continue;
                        control = button;
                        topmost = button.GetBounds().y;
                    }
                }
                // Even an explicitly named focus control is skipped if it cannot take focus.
                if (control != null && control.CanFocus())
                    control.SetFocused(true);
            }
            if (this.targetCamera == null)
                return;
            this.targetCamera.orthographic = true;
            // The GUI y axis runs downward while the viewport's y runs upward from the bottom. For
            // example, on a 1000x800 screen, bounds (100,200,400,300) give the rect (0.1, 0.375,
            // 0.4, 0.375).
            this.targetCamera.rect = new Rect(this.bounds.x / Screen.width, 1f - (this.bounds.y + this.bounds.height) / Screen.height, this.bounds.width / Screen.width, this.bounds.height / Screen.height);
        }
        public override string ToString()
        {
            return base.ToString() + " scrolling " + this.IsScrolling.ToString().ToLower() + " maintainAR " + this.maintainAspectRatio.ToLower();
        }

        /// <summary>
        /// Any other node name, or a null node, returns null so the caller can try other factories.
        /// </summary>
        public static Control Create(State state, XmlNode node)
        {
            if (node != null && (node.Name == "mx:Canvas" || node.Name == "mx:Application"))
                return new Canvas(state, node);
            return null;
        }
        /// <summary>
        /// Scrolls to the bottom of the content. For example, a canvas at y=0 with height 100 and
        /// content from 0 to 300 gives 0 - 0 + 300 - 100 = 200.
        /// </summary>
        public void Focus()
        {
            if (!this.scrollActive)
                return;
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Canvas.AccumulateBounds(this, ref min, ref max, true);
            // skipMax makes max come only from the visible descendants, not from the canvas's own
            // bottom edge.
            this.scrollPosition.y = this.GetBounds().y - min.y + (max.y - min.y) - this.GetBounds().height;
        }

        /// <summary>
        /// Scrolls back to the top of the content; with the numbers from Focus the result is 0.
        /// </summary>
        public void Unfocus()
        {
            if (!this.scrollActive)
                return;
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Canvas.AccumulateBounds(this, ref min, ref max, true);
            this.scrollPosition.y = this.GetBounds().y - min.y;
        }

        /// <summary>
        /// Passing no position makes SetBottom reset the scroll to the content's top-left.
        /// </summary>
        public void RefreshScroll()
        {
            this.SetBottom(new Vector2?());
        }

        /// <summary>
        /// The content's min always includes the canvas's own origin, so scrolling turns on only
        /// when some child reaches past an edge. With no visible children, or with the canvas
        /// hidden, the extremes stay at ±MaxValue and scrolling stays off.
        /// </summary>
        public void SetBottom(Vector2? position)
        {
            if (!this.IsScrolling)
                return;
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Canvas.AccumulateBounds(this, ref min, ref max, true);
            this.scrollActive = this.GetBounds().x > min.x || this.GetBounds().y > min.y || (this.GetBounds().x + this.GetBounds().width < max.x || this.GetBounds().y + this.GetBounds().height < max.y);
            if (!this.scrollActive)
                return;
            // Without a position the scroll offset is the canvas origin minus the content origin;
            // for example, bounds at (0,0) and content starting at (0,-50) give (0,50).
            this.scrollPosition = !position.HasValue ? new Vector2(this.GetBounds().x - min.x, this.GetBounds().y - min.y) : position.Value;
            this.contentRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Walks every descendant recursively, not just the direct children, so nested controls
        /// also get the scroll offset.
        /// </summary>
        private void ApplyScrollOffset(Control parent)
        {
            foreach (Control control in parent.GetChildren())
            {
                if (this.scrollActive)
                    control.Pivot = this.scrollPosition;
                this.ApplyScrollOffset(control);
            }
        }

        /// <summary>
        /// A hidden control and its whole subtree are skipped. skipMax only affects the first
        /// control, because the recursion always passes false.
        /// </summary>
        private static void AccumulateBounds(Control control, ref Vector2 min, ref Vector2 max, bool skipMax)
        {
            if (!control.Visible)
                return;
            min.x = Mathf.Min(control.GetBounds().x, min.x);
            min.y = Mathf.Min(control.GetBounds().y, min.y);
            if (!skipMax)
            {
                max.x = Mathf.Max(control.GetBounds().x + control.GetBounds().width, max.x);
                max.y = Mathf.Max(control.GetBounds().y + control.GetBounds().height, max.y);
            }
            foreach (Control child in control.GetChildren())
                Canvas.AccumulateBounds(child, ref min, ref max, false);
        }

        private Texture2D LoadScrollBarTexture(XmlNode node, string styleAttribute, string skinProperty, Dictionary<string, string> parameters)
        {
            string styleName;
            // No style-name attribute means no custom skin, which callers treat as keeping the
            // existing style.
            if (!GuiReader.TryGetStringAttribute(node, styleAttribute, out styleName, string.Empty))
                return null;
            string texturePath;
            GuiReader.TryGetStyleProperty(styleName, skinProperty, out texturePath);
            // The same parameters dictionary is later passed to ApplyScaleGrid together with the
            // returned texture.
            return GuiHelper.LoadTextureWithParams(this.GetState(), texturePath, parameters, true);
        }
    }
}
