/*
 * Builds a tree of GUI controls from XML attributes, where each control is placed by anchors on
 * each axis (left, right, horizontalCenter and width; top, bottom, verticalCenter and height). The
 * root's InvokeLayout runs ComputeLayout and then OnLayout down the tree, turning those anchors
 * into pixel bounds inside the parent's bounds. Draw walks the same tree every frame: it relays
 * out when the screen size or pixel scaling changed, builds rotation matrices lazily and draws
 * children after their parent. Static state shared by all controls holds the focused control, the
 * per-frame list of interactive controls used for overlap marking and arrow-key navigation, and
 * the tooltip canvas and styles.
 */
using Core;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Abstract base for every control in the tree. Subclasses override the virtual layout,
    /// drawing, focus and event hooks. Clone needs each subclass to have a public constructor that
    /// takes one instance, because Activator.CreateInstance with arguments binds to public
    /// constructors.
    /// </summary>
    public abstract class Control : GuiLayout
    {
        public object Tag;
        public bool HeightInPercent;
        /// <summary>
        /// UpdateOverlaps sets this each frame when a later interactive control in the collected
        /// list overlaps this one. Covered controls are skipped by arrow-key navigation and get the
        /// red debug box.
        /// </summary>
        public bool IsCovered;
        public System.Action LayoutChanged { get; set; }
        /// <summary>
        /// Forces InvokeLayout to run even when the screen size and pixel scaling are unchanged;
        /// ComputeLayout clears it again.
        /// </summary>
        public bool NeedsRelayout;
        /// <summary>
        /// Holds the comma-separated loadCondition entries without trimming; null when the
        /// attribute is absent or empty.
        /// </summary>
        public List<string> LoadConditions;
        /// <summary>
        /// When true, AddChild passes it on to each child and warns about child ids that do not
        /// start with the child's type name.
        /// </summary>
        public bool NameCheck;
        public bool OverlapCheck;
        /// <summary>
        /// Subtracted from the bounds origin only in Overlaps, so it shifts the rectangle used for
        /// overlap tests without moving the drawn control.
        /// </summary>
        public Vector2 Pivot;
        public bool WidthInPercent;
        /// <summary>
        /// The one control that takes keyboard events; HandleEvent ignores events on every other
        /// control.
        /// </summary>
        private static Control s_focusedControl;
        /// <summary>
        /// ApplyTooltipRole captures these from the controls with ids CanvasTooltip, ImageTooltip
        /// and LabelTooltip, and DrawTooltip uses them for all controls.
        /// </summary>
        private static GUIStyle s_tooltipBoxStyle;
        private static GUIStyle s_tooltipLabelStyle;
        private static Control s_tooltipCanvas;
        /// <summary>
        /// Anchor values in layout units, where null means unset. Each setter below keeps the new
        /// anchor with a single partner on its axis and clears the rest.
        /// </summary>
        private float? m_bottom;
        private float? m_height;
        private float? m_horizontalCenter;
        private string m_id;
        /// <summary>
        /// Hash of m_id, refreshed by SetId. GetControlById and FindAncestorByHash compare this
        /// hash instead of the string.
        /// </summary>
        private int m_hashId;
        protected bool focused;
        /// <summary>
        /// The last tooltip text seen and the real time it first appeared. UpdateTooltip uses them
        /// to delay and expire the tooltip.
        /// </summary>
        private string m_tempMouseOverText;
        /// <summary>
        /// Screen size and pixel scaling recorded at the last OnLayout; NeedsLayoutUpdate compares
        /// them with the current values.
        /// </summary>
        private float m_lastPixelScaling;
        private Vector2 m_lastScreenSize;
        private float? m_left;
        private bool m_navigable;
        /// <summary>
        /// Absolute pixel rectangle computed by layout; children are positioned from their parent's
        /// bounds.
        /// </summary>
        protected Rect bounds;
        private float? m_right;
        /// <summary>
        /// Chooses whether UpdateMatrix rotates about the centre of the bounds or about their
        /// top-left corner.
        /// </summary>
        private bool m_rotateFromCenter;
        /// <summary>
        /// Combined rotation and screen-scaling matrix used for drawing and hit tests. Null means
        /// it must be rebuilt, which Draw does on demand.
        /// </summary>
        private Matrix4x4? m_rotationMatrix;
        /// <summary>
        /// Sets how far offsets and sizes follow the parent's growth after the first layout. At 0
        /// they stay fixed; at 1 they scale by the parent's size ratio (see ComputeLayout).
        /// </summary>
        private float m_scale;
        private State m_state;
        private string m_tooltip;
        private float m_requestBeginTime;
        private float? m_top;
        private float? m_verticalCenter;
        private float? m_width;
        private Control m_parent;
        private float m_rotation;
        /// <summary>
        /// Copy of the bounds taken at the first layout. Later layouts divide the parent's current
        /// size by its clip size to get the scale ratio.
        /// </summary>
        private Rect m_clipRect;
        /// <summary>
        /// When alpha is 0, Draw skips this control and its whole subtree; otherwise the tint
        /// colours only this control's background.
        /// </summary>
        public Color Tint = Color.white;
        /// <summary>
        /// If either Visible or UpdateEnabled is false, Draw returns before drawing this control or
        /// any of its children.
        /// </summary>
        public bool Visible = true;
        public bool UpdateEnabled = true;
        protected List<Control> children = new List<Control>();
        private bool m_enabled = true;
        /// <summary>
        /// Time.frameCount of the last Draw that ran to the end.
        /// </summary>
        protected int lastDrawFrame = -1;
        /// <summary>
        /// True until the first OnLayout. While it is set, ComputeLayout uses a scale of 1 and
        /// ResolveConflictingAttributes sets a missing left or top to 0.
        /// </summary>
        protected bool needsInitialLayout = true;
        /// <summary>
        /// Raised whenever this class changes the bounds.
        /// </summary>
        protected bool isDirty = true;
        /// <summary>
        /// Visible interactive controls from every state. UpdateOverlaps rebuilds this list at most
        /// once per frame, and FindNearestFocusable reads it.
        /// </summary>
        private static List<Control> s_clickableControls = new List<Control>();
        /// <summary>
        /// Frame number of the last UpdateOverlaps run. The first control drawn in a frame does the
        /// work, and every later call in that frame returns early.
        /// </summary>
        private static int s_guiFrameCount = -1;

        /// <summary>
        /// Reads layout and behaviour attributes from the XML node, and any absent attribute keeps
        /// its default. A node without width or anchors therefore relies on
        /// ResolveConflictingAttributes to fill in left and top later.
        /// </summary>
        protected Control(State state, XmlNode node)
        {
            // A null node is asserted and leaves every field at its initializer, including a null
            // state and a null id.
            if (node == null)
            {
                Globals.AssertWithMessage(false, "XmlNode is null");
                return;
            }
            this.SetState(state);

            string id;
            float num;

            // The empty-string default keeps SetId from receiving a null id, since SetId hashes
            // the id.
            GuiReader.TryGetStringAttribute(node, "id", out id, string.Empty);
            this.SetId(id);
            // 'x' takes priority, and 'left' is read only when 'x' is absent; 'y' and 'top' work
            // the same way.
            GuiReader.TryGetNullableFloatAttribute(node, "x", out this.m_left, null);
            if (!this.m_left.HasValue)
            {
                GuiReader.TryGetNullableFloatAttribute(node, "left", out this.m_left, null);
            }
            GuiReader.TryGetNullableFloatAttribute(node, "y", out this.m_top, null);
            if (!this.m_top.HasValue)
            {
                GuiReader.TryGetNullableFloatAttribute(node, "top", out this.m_top, null);
            }
            // Width and height may be given as a percentage. The out flag records this, and
            // ComputeLayout then treats the value as a percent of the parent's size.
            GuiReader.TryGetPercentAttribute(node, "width", out this.m_width, out this.WidthInPercent, null);
            GuiReader.TryGetPercentAttribute(node, "height", out this.m_height, out this.HeightInPercent, null);
            GuiReader.TryGetNullableFloatAttribute(node, "right", out this.m_right, null);
            GuiReader.TryGetNullableFloatAttribute(node, "bottom", out this.m_bottom, null);
            GuiReader.TryGetNullableFloatAttribute(node, "horizontalCenter", out this.m_horizontalCenter, null);
            GuiReader.TryGetNullableFloatAttribute(node, "verticalCenter", out this.m_verticalCenter, null);
            GuiReader.TryGetBoolAttribute(node, "enabled", out this.m_enabled, true);
            GuiReader.TryGetBoolAttribute(node, "visible", out this.Visible, true);
            // A missing scale is 0, so offsets and sizes stay fixed when the parent is resized
            // later.
            GuiReader.TryGetFloatAttribute(node, "scale", out this.m_scale, 0f);
            GuiReader.TryGetFloatAttribute(node, "rotation", out num, 0f);
            GuiReader.TryGetBoolAttribute(node, "nameCheck", out this.NameCheck, true);
            GuiReader.TryGetBoolAttribute(node, "overlapCheck", out this.OverlapCheck, true);
            GuiReader.TryGetBoolAttribute(node, "navigation", out this.m_navigable, true);
            string text;
            GuiReader.TryGetStringAttribute(node, "loadCondition", out text, string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                // For example "a, b" becomes the two entries "a" and " b"; the space after the
                // comma stays part of the second entry.
                this.LoadConditions = text.Split(new char[]
                {
                    ','
                }).ToList<string>();
            }
            // Brings the angle into range: -90 gives 3510 % 360 = 270, and 450 gives 90. Values
            // below -3600 still give a negative result, because % keeps the sign of the dividend.
            this.SetRotationValue((num + 3600f) % 360f);
        }

        /// <summary>
        /// Copy constructor used by Clone. It copies each field returned by Globals.GetAllFields
        /// for the runtime type from the source. GUIStyle values get their own copy, while every
        /// other reference, such as the tag, load conditions and parent, is shared. The copy then
        /// gets an empty children list, so the two controls never share one.
        /// </summary>
        protected Control(Control control)
        {
            FieldInfo[] array = Globals.GetAllFields(base.GetType()).ToArray();
            for (int i = 0; i < array.Length; i++)
            {
                FieldInfo fieldInfo = array[i];
                object value = fieldInfo.GetValue(control);
                if (value != null && value is GUIStyle)
                {
                    fieldInfo.SetValue(this, new GUIStyle((GUIStyle)value));
                }
                else
                {
                    fieldInfo.SetValue(this, fieldInfo.GetValue(control));
                }
            }
            this.children = new List<Control>();
        }

        public float? GetBottom()
        {
            return this.m_bottom;
        }

        /// <summary>
        /// A new bottom keeps one partner on the vertical axis: height if set, otherwise top,
        /// otherwise verticalCenter, and the others are cleared. For example, with top=10 and
        /// height=50, SetBottom(5) clears top, leaving bottom 5 and height 50. Passing null clears
        /// only bottom.
        /// </summary>
        public void SetBottom(float? value)
        {
            this.m_bottom = value;
            if (this.m_bottom.HasValue)
            {
                if (this.m_height.HasValue)
                {
                    this.m_top = this.m_verticalCenter = null;
                }
                else if (this.m_top.HasValue)
                {
                    this.m_height = this.m_verticalCenter = null;
                }
                else if (this.m_verticalCenter.HasValue)
                {
                    this.m_height = this.m_top = null;
                }
            }
        }

        /// <summary>
        /// Returns the live list, so adding to it directly skips the parent linking that AddChild
        /// does.
        /// </summary>
        public List<Control> GetChildren()
        {
            return this.children;
        }

        /// <summary>
        /// A control is enabled only when it and every ancestor are enabled; each call climbs to
        /// the root.
        /// </summary>
        public virtual bool IsEnabled()
        {
            return this.m_enabled && (this.GetParent() == null || this.GetParent().IsEnabled());
        }

        public virtual void SetEnabled(bool value)
        {
            this.m_enabled = value;
        }

        /// <summary>
        /// Prefixes the id with the root control's id. For example, root "Root" and id "ButtonOk"
        /// give "Root.ButtonOk", and a root control gets its own id twice. ApplyTooltip builds the
        /// tooltip key from this.
        /// </summary>
        public string GetQualifiedId()
        {
            return this.GetRootControl().m_id + "." + this.m_id;
        }

        public float? GetHeight()
        {
            return this.m_height;
        }

        /// <summary>
        /// Height pairs with top first, then verticalCenter, then bottom. With top=10 and bottom=5,
        /// SetHeight(40) clears bottom, so the control spans 40 down from 10.
        /// </summary>
        public void SetHeight(float? value)
        {
            this.m_height = value;
            if (this.m_height.HasValue)
            {
                if (this.m_top.HasValue)
                {
                    this.m_verticalCenter = this.m_bottom = null;
                }
                else if (this.m_verticalCenter.HasValue)
                {
                    this.m_top = this.m_bottom = null;
                }
                else if (this.m_bottom.HasValue)
                {
                    this.m_top = this.m_verticalCenter = null;
                }
            }
        }

        public float? GetHorizontalCenter()
        {
            return this.m_horizontalCenter;
        }

        /// <summary>
        /// Same rule on the horizontal axis: the centre keeps width if set, otherwise left,
        /// otherwise right, and the other anchors are cleared.
        /// </summary>
        public void SetHorizontalCenter(float? value)
        {
            this.m_horizontalCenter = value;
            if (this.m_horizontalCenter.HasValue)
            {
                if (this.m_width.HasValue)
                {
                    this.m_left = this.m_right = null;
                }
                else if (this.m_left.HasValue)
                {
                    this.m_width = this.m_right = null;
                }
                else if (this.m_right.HasValue)
                {
                    this.m_width = this.m_left = null;
                }
            }
        }

        public string GetId()
        {
            return this.m_id;
        }

        /// <summary>
        /// Keeps m_hashId in step with the id; a null value would throw on GetHashCode.
        /// </summary>
        public void SetId(string value)
        {
            this.m_id = value;
            this.m_hashId = this.m_id.GetHashCode();
        }

        public bool IsFocused()
        {
            return this.focused;
        }

        /// <summary>
        /// Only a change to true does work: the previously focused control loses focus before this
        /// one becomes the static focus. Setting false clears the flag but leaves s_focusedControl
        /// pointing at this control.
        /// </summary>
        public void SetFocused(bool value)
        {
            if (this.focused != value)
            {
                this.focused = value;
                if (this.focused)
                {
                    // Unfocus calls SetFocused(false) on the old control, which only clears its
                    // flag, so control never comes back into this branch.
                    if (Control.s_focusedControl != null && Control.s_focusedControl != this)
                    {
                        Control.s_focusedControl.Unfocus();
                    }
                    this.Focus();
                }
            }
        }

        public float? GetLeft()
        {
            return this.m_left;
        }

        /// <summary>
        /// Left pairs with width first, then horizontalCenter, then right. With right=20 and
        /// width=100, SetLeft(0) clears right, so the width stays and the right margin is dropped.
        /// </summary>
        public void SetLeft(float? value)
        {
            this.m_left = value;
            if (this.m_left.HasValue)
            {
                if (this.m_width.HasValue)
                {
                    this.m_horizontalCenter = this.m_right = null;
                }
                else if (this.m_horizontalCenter.HasValue)
                {
                    this.m_width = this.m_right = null;
                }
                else if (this.m_right.HasValue)
                {
                    this.m_width = this.m_horizontalCenter = null;
                }
            }
        }

        public bool IsNavigable()
        {
            return this.m_navigable;
        }

        public Control GetParent()
        {
            return this.m_parent;
        }

        private void SetParent(Control value)
        {
            this.m_parent = value;
        }

        public Rect GetBounds()
        {
            return this.bounds;
        }

        public float? GetRight()
        {
            return this.m_right;
        }

        /// <summary>
        /// Right pairs with width, then left, then horizontalCenter. When left and right are kept,
        /// width is cleared, and ComputeLayout stretches the control between the two margins.
        /// </summary>
        public void SetRight(float? value)
        {
            this.m_right = value;
            if (this.m_right.HasValue)
            {
                if (this.m_width.HasValue)
                {
                    this.m_left = this.m_horizontalCenter = null;
                }
                else if (this.m_left.HasValue)
                {
                    this.m_width = this.m_horizontalCenter = null;
                }
                else if (this.m_horizontalCenter.HasValue)
                {
                    this.m_width = this.m_left = null;
                }
            }
        }

        /// <summary>
        /// Climbs the parents recursively; a control with no parent is its own root.
        /// </summary>
        public Control GetRootControl()
        {
            return this.GetParent() != null ? this.GetParent().GetRootControl() : this;
        }

        public float GetRotation()
        {
            return this.m_rotation;
        }

        private void SetRotationValue(float value)
        {
            this.m_rotation = value;
        }

        public Rect GetClipRect()
        {
            return this.m_clipRect;
        }

        private void SetClipRect(Rect value)
        {
            this.m_clipRect = value;
        }

        public State GetState()
        {
            return this.m_state;
        }

        /// <summary>
        /// A state can be assigned once. Assigning the same state again is accepted; a different
        /// state asserts and is ignored.
        /// </summary>
        public void SetState(State value)
        {
            if (this.m_state == null || this.m_state == value)
            {
                this.m_state = value;
            }
            else
            {
                Globals.AssertFail("Control.SetState: state already set");
            }
        }

        public void ResetTooltip(string value)
        {
            this.m_tooltip = value;
        }

        public string GetTooltip()
        {
            return this.m_tooltip;
        }

        public float? GetTop()
        {
            return this.m_top;
        }

        /// <summary>
        /// Mirror of SetLeft on the vertical axis: top pairs with height, then verticalCenter, then
        /// bottom.
        /// </summary>
        public void SetTop(float? value)
        {
            this.m_top = value;
            if (this.m_top.HasValue)
            {
                if (this.m_height.HasValue)
                {
                    this.m_verticalCenter = this.m_bottom = null;
                }
                else if (this.m_verticalCenter.HasValue)
                {
                    this.m_height = this.m_bottom = null;
                }
                else if (this.m_bottom.HasValue)
                {
                    this.m_height = this.m_verticalCenter = null;
                }
            }
        }

        public float? GetVerticalCenter()
        {
            return this.m_verticalCenter;
        }

        /// <summary>
        /// Mirror of SetHorizontalCenter: the centre keeps height, otherwise top, otherwise bottom,
        /// and the others are cleared.
        /// </summary>
        public void SetVerticalCenter(float? value)
        {
            this.m_verticalCenter = value;
            if (this.m_verticalCenter.HasValue)
            {
                if (this.m_height.HasValue)
                {
                    this.m_top = this.m_bottom = null;
                }
                else if (this.m_top.HasValue)
                {
                    this.m_height = this.m_bottom = null;
                }
                else if (this.m_bottom.HasValue)
                {
                    this.m_height = this.m_top = null;
                }
            }
        }

        /// <summary>
        /// A control counts as visible only if it and all its ancestors have Visible set.
        /// </summary>
        public bool IsVisibleInHierarchy()
        {
            bool flag = this.Visible;
            if (this.GetParent() != null)
            {
                flag &= this.GetParent().IsVisibleInHierarchy();
            }
            return flag;
        }

        public float? GetWidth()
        {
            return this.m_width;
        }

        /// <summary>
        /// Width pairs with left, then horizontalCenter, then right. With left=0 and right=0
        /// (stretched), SetWidth(200) clears right, so the control becomes 200 wide from the left
        /// edge.
        /// </summary>
        public void SetWidth(float? value)
        {
            this.m_width = value;
            if (this.m_width.HasValue)
            {
                if (this.m_left.HasValue)
                {
                    this.m_horizontalCenter = this.m_right = null;
                }
                else if (this.m_horizontalCenter.HasValue)
                {
                    this.m_left = this.m_right = null;
                }
                else if (this.m_right.HasValue)
                {
                    this.m_left = this.m_horizontalCenter = null;
                }
            }
        }

        protected virtual bool ShowsDebugBox()
        {
            return true;
        }

        /// <summary>
        /// Walks the subtree and binds each non-root control that has an id to the public field of
        /// the same name on the state object, using reflection, so state code can reach controls
        /// through fields. A field that already holds a value is reported as a repeated id and left
        /// unchanged. Ids with no matching field are ignored. A state mismatch is reported, but the
        /// walk continues.
        /// </summary>
        public void PropagateState(State state)
        {
            if (this.GetState() != state)
            {
                Globals.ReportError(string.Concat(this.GetState(), " != ", state), null);
            }
            if (!string.IsNullOrEmpty(this.m_id) && this.GetParent() != null)
            {
                FieldInfo field = this.GetState().GetType().GetField(this.m_id);
                if (field != null)
                {
                    if (field.GetValue(this.GetState()) != null)
                    {
                        Globals.ReportErrorCategory(LogCat.GUI, this.GetState().GetType().Name + ": " + this.m_id + " specified multiple times!", null);
                    }
                    else
                    {
                        field.SetValue(this.GetState(), this);
                    }
                }
            }
            foreach (Control current in this.children)
            {
                current.PropagateState(state);
            }
        }

        public string GetIdText()
        {
            return this.GetId();
        }

        /// <summary>
        /// Draws this subtree once per frame. A control that is fully transparent, not
        /// update-enabled or hidden returns before drawing, and so does its whole subtree. Layout
        /// is redone from the root when the screen size or pixel scaling changed. The rotation
        /// matrix is built lazily here, and because parents draw before children, the parent's
        /// matrix exists when a child builds its own.
        /// </summary>
        public virtual void Draw()
        {
            // Does its work only for the first control drawn in a frame (see s_guiFrameCount), so
            // covered flags are fresh before any control draws.
            this.UpdateOverlaps();
            bool flag = this.Tint.a == 0f;
            bool flag2 = !this.UpdateEnabled;
            if (flag || flag2 || !this.Visible)
            {
                return;
            }
            if (Globals.GuiHidden())
            {
                return;
            }
            if (this.NeedsRelayout || this.NeedsLayoutUpdate())
            {
                Globals.TraceCategoryMessage(LogCat.GUI, string.Format("Relayout to {0}x{1}", RootNode.ScreenWidthScaled, ScreenManager.Height), null);
                // Copies this control's flag to the root, so the root's InvokeLayout check sees a
                // relayout forced on a child.
                this.GetRootControl().NeedsRelayout = this.NeedsRelayout;
                this.GetRootControl().InvokeLayout();
            }
            // During relayout, ResetMatrices clears the matrices; rebuilding here reuses the
            // parent's matrix built earlier in the same walk.
            if (!this.m_rotationMatrix.HasValue)
            {
                this.UpdateMatrix();
            }
            // If the matrix is still null because the parent had none, GUI.matrix stays as the
            // previous control set it.
            if (this.m_rotationMatrix.HasValue)
            {
                GUI.matrix = this.m_rotationMatrix.Value;
            }
            // The tint and enabled state apply only to this control's own background. Both are
            // restored before the children draw, so children do not inherit them through GUI
            // state.
            GUI.enabled = (!this.GetState().IsDisabledByModalState && this.IsEnabled());
            Color color = GUI.color;
            GUI.color = this.Tint;
            this.DrawBackground();
            GUI.color = color;
            GUI.enabled = true;
            foreach (Control current in this.children)
            {
                current.Draw();
            }
            // Only the state's root control draws the tooltip, and it does so after its whole
            // subtree, so the tooltip lies on top of that state's controls.
            if (this == this.GetState().RootControl)
            {
                this.UpdateTooltip();
            }
            this.lastDrawFrame = Time.frameCount;
            this.OnDrawn();
        }

        /// <summary>
        /// Offers the event to this control, then to each child subtree in order, depth-first with
        /// the parent before its children. It stops as soon as any handler sets isEventConsumed.
        /// </summary>
        public void DispatchEvent(object controlEvent, ref bool isEventConsumed)
        {
            this.HandleEvent(controlEvent, ref isEventConsumed);
            if (isEventConsumed)
            {
                return;
            }
            foreach (Control current in this.children)
            {
                current.DispatchEvent(controlEvent, ref isEventConsumed);
                if (isEventConsumed)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Lays out the whole tree from the root. On the first call, a root with both width and
        /// height set is first laid out at that size, so every control records its clip rect at
        /// that size. The second pass, at the real screen size, then scales offsets by the ratio of
        /// current size to clip size. For example, a 1024-wide root on a 2048-wide screen gives a
        /// width ratio of 2.
        /// </summary>
        public void InvokeLayout()
        {
            // When called on a non-root control, it reports an error and redirects the call to the
            // root.
            if (this.GetParent() != null)
            {
                Globals.ReportError("InvokeLayout should only be called on Root control", null);
                this.GetRootControl().InvokeLayout();
                return;
            }
            // Does nothing unless a relayout is forced or the screen size or pixel scaling changed
            // since the last OnLayout.
            if (!this.NeedsRelayout && !this.NeedsLayoutUpdate())
            {
                return;
            }
            // Clearing every matrix in the tree makes Draw rebuild them against the new bounds.
            this.ResetMatrices();
            if (this.needsInitialLayout)
            {
                if (this.GetWidth().HasValue)
                {
                    if (this.GetHeight().HasValue)
                    {
                        this.ApplyLayout((int)this.GetWidth().Value, (int)this.GetHeight().Value, false);
                    }
                }
            }
            this.ApplyLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            // Fires once, after the whole tree has been laid out.
            if (this.LayoutChanged != null)
            {
                this.LayoutChanged();
            }
        }

        /// <summary>
        /// Debug text listing only the anchors that are set, for example "Button: id ButtonOk left
        /// 10 width 50% enabled true visible true scale 0".
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new object[]
            {
                base.GetType().Name,
                ":",
                (!(this.m_id != string.Empty)) ? string.Empty : (" id " + this.m_id),
                (!this.GetLeft().HasValue) ? string.Empty : (" left " + this.GetLeft()),
                (!this.GetRight().HasValue) ? string.Empty : (" right " + this.GetRight()),
                (!this.GetTop().HasValue) ? string.Empty : (" top " + this.GetTop()),
                (!this.GetBottom().HasValue) ? string.Empty : (" bottom " + this.GetBottom()),
                (!this.GetHorizontalCenter().HasValue) ? string.Empty : (" hCenter " + this.GetHorizontalCenter()),
                (!this.GetVerticalCenter().HasValue) ? string.Empty : (" vCenter " + this.GetVerticalCenter()),
                (!this.GetWidth().HasValue) ? string.Empty : (" width " + this.GetWidth()),
                (!this.GetWidth().HasValue) ? string.Empty : ((!this.WidthInPercent) ? string.Empty : "%"),
                (!this.GetHeight().HasValue) ? string.Empty : (" height " + this.GetHeight()),
                (!this.GetHeight().HasValue) ? string.Empty : ((!this.HeightInPercent) ? string.Empty : "%"),
                " enabled ",
                this.IsEnabled().ToString().ToLower(),
                " visible ",
                this.Visible.ToString().ToLower(),
                " scale ",
                this.m_scale
            });
        }

        /// <summary>
        /// Attaches a child that has no parent. A null child is ignored, and a child that already
        /// has a parent is reported and not added. The child takes this control's NameCheck before
        /// the name test, so the setting flows down as the tree is built. For example, with
        /// NameCheck on, a Button with id "ButtonOk" passes, while one with id "OkButton" warns but
        /// is still added.
        /// </summary>
        public virtual void AddChild(Control control)
        {
            if (control == null)
            {
                return;
            }
            control.NameCheck = this.NameCheck;
            if (this.NameCheck && !string.IsNullOrEmpty(control.m_id) && !control.m_id.StartsWith(control.GetType().Name))
            {
                Globals.WarnMessage(string.Format("Control with ill named id '{0}' found (type of control is '{1}')", control.m_id, control.GetType().Name), null);
            }
            if (control.GetParent() != null)
            {
                Globals.ReportError("new child already has a parent. child: " + control.m_id + " parent: " + control.GetParent().m_id + " new parent: " + this.m_id, null);
                return;
            }
            this.children.Add(control);
            // OnAddedToParent sets the parent and refreshes the tooltip. The tooltip key depends
            // on the root id, so this call must come after the link.
            control.OnAddedToParent(this);
        }

        /// <summary>
        /// Moves this control and its whole subtree by x pixels without running layout. A rotated
        /// control rebuilds its matrix because its pivot moved.
        /// </summary>
        public virtual void OffsetX(float x)
        {
            if (x == 0f)
            {
                return;
            }
            this.bounds.x = this.bounds.x + x;
            this.isDirty = true;
            if (this.GetRotation() != 0f)
            {
                this.UpdateMatrix();
            }
            foreach (Control current in this.GetChildren())
            {
                current.OffsetX(x);
            }
        }

        /// <summary>
        /// Vertical counterpart of OffsetX; a zero offset returns at once.
        /// </summary>
        public virtual void OffsetY(float y)
        {
            if (y == 0f)
            {
                return;
            }
            this.bounds.y = this.bounds.y + y;
            this.isDirty = true;
            if (this.GetRotation() != 0f)
            {
                this.UpdateMatrix();
            }
            foreach (Control current in this.GetChildren())
            {
                current.OffsetY(y);
            }
        }

        /// <summary>
        /// Scores how good a target is as the next stop from current for an arrow key; a lower
        /// score is better, and positions are normalized to the screen size. Up and down use the
        /// squared straight-line distance. Left and right use the horizontal distance plus ten
        /// times the vertical offset, so a target on the same row wins. Targets in the wrong
        /// direction keep float.MaxValue. For RightArrow, dx 0.2 with dy 0.05 scores 0.7, while dx
        /// 0.4 with dy 0 scores 0.4 and wins.
        /// </summary>
        protected float ScoreNeighbor(Control current, Control target, KeyCode key)
        {
            if (current == null || target == null)
            {
                return 0.0f;
            }

            float minValue = float.MaxValue;
            float screenWidth = ScreenManager.Width;
            float screenHeight = ScreenManager.Height;
            float distanceX = target.GetBounds().x / screenWidth - (current.GetBounds().x / screenWidth);
            float distanceY = target.GetBounds().y / screenHeight - (current.GetBounds().y / screenHeight);
            float inclinationOfYperX = 10;

            switch (key)
            {
                // GUI y grows downward, so a target above has a smaller y and a negative
                // distanceY.
                case (KeyCode.UpArrow):
                    {
                        if (distanceY < 0) minValue = distanceX * distanceX + distanceY * distanceY;
                        break;
                    }
                case (KeyCode.DownArrow):
                    {
                        if (distanceY > 0) minValue = distanceX * distanceX + distanceY * distanceY;
                        break;
                    }  
                case (KeyCode.LeftArrow):
                    {
                        if (distanceX < 0) minValue = -distanceX + Mathf.Abs(distanceY) * inclinationOfYperX;
                        break;
                    }    
                case (KeyCode.RightArrow):
                    {
                        if (distanceX > 0) minValue = distanceX + Mathf.Abs(distanceY) * inclinationOfYperX;
                        break;
                    }
            }
            return minValue;
        }

        /// <summary>
        /// Only the four interactive types can take focus, and only when the XML allows navigation.
        /// </summary>
        public bool CanFocus()
        {
            return this.IsInteractive() && this.IsNavigable();
        }

        /// <summary>
        /// Drops attributes that over-constrain the horizontal axis, in a fixed order: left beats
        /// horizontalCenter, horizontalCenter beats right, and left plus right beat width. The
        /// vertical axis gets no such pruning here. Before the first layout, a missing left or top
        /// becomes 0 unless size together with an opposite or centre anchor already fixes that
        /// axis.
        /// </summary>
        protected virtual void ResolveConflictingAttributes()
        {
            if (this.m_left.HasValue && this.m_horizontalCenter.HasValue)
            {
                Globals.TraceCategoryMessage(LogCat.GUI, "ignoring attribute 'horizontalCenter' as 'left' is set for '" + this.m_id + "'", null);
                this.m_horizontalCenter = null;
            }
            if (this.m_horizontalCenter.HasValue && this.m_right.HasValue)
            {
                Globals.TraceCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' is set for '" + this.m_id + "'", null);
                this.m_right = null;
            }
            if (this.m_width.HasValue && this.m_left.HasValue && this.m_right.HasValue)
            {
                Globals.TraceCategoryMessage(LogCat.GUI, "ignoring attribute 'width' as 'left and 'right' are set for '" + this.m_id + "'", null);
                this.m_width = null;
            }
            if (this.m_right.HasValue)
            {
                if (this.m_left.HasValue && this.m_width.HasValue)
                {
                    Globals.TraceCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'left' and 'width' are set for '" + this.m_id + "'", null);
                    this.m_right = null;
                }
                if (this.m_horizontalCenter.HasValue && this.m_width.HasValue)
                {
                    Globals.TraceCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' and 'width' are set for '" + this.m_id + "'", null);
                    this.m_right = null;
                }
            }
            if (this.needsInitialLayout)
            {
                // For example, width 100 with no left, right or centre gets left 0, while width
                // 100 with right 10 keeps left unset and is aligned to the right.
                if (!this.m_left.HasValue && (!this.m_width.HasValue || (!this.m_right.HasValue && !this.m_horizontalCenter.HasValue)))
                {
                    this.m_left = new float?(0f);
                }
                if (!this.m_top.HasValue && (!this.m_height.HasValue || (!this.m_bottom.HasValue && !this.m_verticalCenter.HasValue)))
                {
                    this.m_top = new float?(0f);
                }
            }
        }

        /// <summary>
        /// Pulls a rectangle back inside the screen when it crosses the right or bottom edge. When
        /// it crosses both, x becomes the mouse x minus the width and y is pinned to the bottom.
        /// Rectangles past the left or top edge are not moved.
        /// </summary>
        protected static Rect ClampToScreen(Rect rect)
        {
            bool flag = rect.x + rect.width > (float) ScreenManager.Width;
            bool flag2 = rect.y + rect.height > (float)ScreenManager.Height;
            if (flag && flag2)
            {
                rect.x = RootNode.MousePosition.x - rect.width;
                rect.y = (float)ScreenManager.Height - rect.height;
            }
            else if (flag)
            {
                rect.x = (float) ScreenManager.Width - rect.width;
            }
            else if (flag2)
            {
                rect.y = (float)ScreenManager.Height - rect.height;
            }
            return rect;
        }

        /// <summary>
        /// Copies this control through the copy constructor, detaches the copy and carries over the
        /// tooltip text. With withChildren, each child is cloned recursively and attached with
        /// AddChild, which sets its parent and refreshes its tooltip. Without it, the copy has no
        /// children.
        /// </summary>
        public Control Clone(bool withChildren)
        {
            Control control = Activator.CreateInstance(base.GetType(), new object[]
            {
                this
            }) as Control;
            if (control != null)
            {
                control.SetParent(null);
                control.ResetTooltip(this.GetTooltip());
            }
            if (withChildren && control != null)
            {
                foreach (Control current in this.children)
                {
                    control.AddChild(current.Clone(true));
                }
            }
            return control;
        }

        /// <summary>
        /// Takes this control out of its parent's list; it keeps its own children and its state
        /// reference.
        /// </summary>
        public void RemoveFromParent()
        {
            if (this.GetParent() != null)
            {
                this.GetParent().GetChildren().Remove(this);
                this.SetParent(null);
            }
        }

        /// <summary>
        /// Shows Unity's GUI.tooltip, during repaint only. New text restarts the timer, and the
        /// tooltip is drawn from 0.5 to 3 seconds after it first appeared, then stays hidden until
        /// the text changes or clears. For example, a hover that starts at t=10 is drawn from 10.5
        /// to 13.
        /// </summary>
        protected void UpdateTooltip()
        {
            if (Event.current.type == EventType.Repaint)
            {
                if (!string.IsNullOrEmpty(GUI.tooltip))
                {
                    if (this.m_tempMouseOverText != GUI.tooltip)
                    {
                        this.m_tempMouseOverText = GUI.tooltip;
                        this.m_requestBeginTime = Globals.RealtimeSinceStartup();
                    }
                    float num = Globals.RealtimeSinceStartup() - this.m_requestBeginTime;
                    if (num >= 0.5f && num <= 3f)
                    {
                        this.DrawTooltip(GUI.tooltip);
                    }
                }
                else if (!string.IsNullOrEmpty(this.m_tempMouseOverText))
                {
                    this.m_tempMouseOverText = null;
                }
            }
        }

        /// <summary>
        /// Grows the bounds by an extra margin and never shrinks them: negative min values extend
        /// the left or top edge, and positive max values extend the right or bottom edge. For
        /// example, bounds (10,10,100,50) with min (-5,0) and max (20,0) become x 5, width 105,
        /// then width 125. A change also grows the parent unless the parent is the root, and the
        /// parent's other children are relaid with force. The walk stops at a control whose id
        /// equals exceptionRootName.
        /// </summary>
        protected virtual void ResizeBounds(Vector2 min, Vector2 max, bool goUp = true, string exceptionRootName = "")
        {
            if (!string.IsNullOrEmpty(exceptionRootName) && this.m_id.Equals(exceptionRootName))
            {
                return;
            }
            Rect rect = new Rect(this.bounds);
            rect.x = Mathf.Min(rect.x, rect.x + min.x);
            rect.y = Mathf.Min(rect.y, rect.y + min.y);
            // Widens by the distance the left edge moved, so the right edge stays where it was.
            rect.width = rect.width + this.bounds.x - rect.x;
            rect.height = rect.height + this.bounds.y - rect.y;
            rect.width = Mathf.Max(rect.width, rect.width + max.x);
            rect.height = Mathf.Max(rect.height, rect.height + max.y);
            if (this.bounds != rect)
            {
                this.bounds = rect;
                this.isDirty = true;
                if (goUp)
                {
                    Control parent = this.GetParent();
                    if (parent != null && parent.GetParent() != null)
                    {
                        parent.ResizeBounds(min, max, goUp, exceptionRootName);
                        foreach (Control current in parent.GetChildren())
                        {
                            if (current != this)
                            {
                                current.ApplyLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the lowest-scoring control for the key from the per-frame interactive list. It
        /// skips the focused control and any control that is hidden, disabled, stateless, blocked
        /// by a modal state, covered or not navigable. On a tie the first control in list order
        /// wins. Only scores below float.MaxValue can win, so null is returned when no control lies
        /// in the key's direction.
        /// </summary>
        protected Control FindNearestFocusable(KeyCode key, Control current)
        {
            Control result = null;
            float num = float.MaxValue;
            foreach (Control current2 in Control.s_clickableControls)
            {
                if (current2 != Control.s_focusedControl && current2.Visible && current2.IsEnabled() && current2.GetState() != null && !current2.GetState().IsDisabledByModalState && !current2.IsCovered && current2.IsNavigable())
                {
                    float distance = this.ScoreNeighbor(current, current2, key);
                    if (distance < num)
                    {
                        num = distance;
                        result = current2;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lays out this subtree at the current screen size, without InvokeLayout's change check or
        /// matrix reset.
        /// </summary>
        public void Relayout()
        {
            this.ApplyLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
        }

        /// <summary>
        /// Collects this control and all descendants of type TType in depth-first order, parent
        /// before children.
        /// </summary>
        public LinkedList<TType> GetAllControlsByType<TType>() where TType : Control
        {
            LinkedList<TType> linkedList = new LinkedList<TType>();
            Control.GetAllControlsByType<TType>(this, linkedList);
            return linkedList;
        }

        /// <summary>
        /// Keeps only the controls whose id starts with the prefix, in tree order.
        /// </summary>
        public List<TType> FindControlsByIdPrefix<TType>(string prefix) where TType : Control
        {
            LinkedList<TType> allControlsByType = this.GetAllControlsByType<TType>();
            List<TType> list = allControlsByType.ToList<TType>();
            list.RemoveAll((TType x) => !x.GetId().StartsWith(prefix));
            return list;
        }

        public Vector2 GetCenter()
        {
            Rect rect = this.bounds;
            return new Vector2(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f);
        }

        /// <summary>
        /// Searches this subtree, parent first, for a TType whose id hash equals the hash of id.
        /// The first match wins, and null means none was found.
        /// </summary>
        public TType GetControlById<TType>(string id) where TType : Control
        {
            return this.GetControlById<TType>(id.GetHashCode());
        }

        protected internal GUIStyle ResolveStyle(GUIStyle guiStyle)
        {
            return guiStyle;
        }

        /// <summary>
        /// Reads the first touch, divides x by PixelScaling and flips y into GUI coordinates, which
        /// have their origin at the top. Without touches, the starting (-1,-1) goes through the
        /// same conversion, giving x = -1/PixelScaling and y = screen height + 1.
        /// </summary>
        public static Vector2 GetMousePosition()
        {
            Vector2 result = new Vector2(-1f, -1f);
            if (RootNode.TouchInputs.Length > 0)
            {
                result = RootNode.TouchInputs[0].position;
            }
            result.x = result.x / RootNode.PixelScaling;
            result.y = (float)ScreenManager.Height - result.y;
            return result;
        }

        /// <summary>
        /// Searches ancestors only, starting at the parent and comparing id hashes. Returns null
        /// for a root control or when no ancestor matches.
        /// </summary>
        public Control FindAncestorById(string id)
        {
            if (this.GetParent() != null)
            {
                return this.FindAncestorByHash(id.GetHashCode());
            }
            return null;
        }

        /// <summary>
        /// Checks direct children only, not deeper descendants.
        /// </summary>
        public bool ContainsChild(Control control)
        {
            foreach (Control current in this.children)
            {
                if (current == control)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned overlap test between the two bounds, each shifted back by its Pivot,
        /// ignoring rotation. Edges that only touch do not count: spans x 0..10 and 10..20 share no
        /// interior, so the test returns false.
        /// </summary>
        protected bool Overlaps(Control secondControl)
        {
            Vector2 lhs = new Vector2(this.bounds.x, this.bounds.y) - this.Pivot;
            Vector2 rhs = new Vector2(secondControl.GetBounds().x, secondControl.GetBounds().y) - secondControl.Pivot;
            float num = lhs.x;
            float num2 = lhs.x + this.bounds.width;
            float num3 = lhs.y;
            float num4 = lhs.y + this.bounds.height;
            float num5 = rhs.x;
            float num6 = rhs.x + secondControl.GetBounds().width;
            float num7 = rhs.y;
            float num8 = rhs.y + secondControl.GetBounds().height;
            bool flag = num >= num6 || num5 >= num2 || num3 >= num8 || num7 >= num4;
            return !flag;
        }

        /// <summary>
        /// Runs ComputeLayout and then OnLayout, which recurses into the children. ShouldSkipLayout
        /// can veto a forced call; an unforced call always lays out.
        /// </summary>
        protected void ApplyLayout(int width, int height, bool force = false)
        {
            if (force && this.ShouldSkipLayout())
            {
                return;
            }
            this.ComputeLayout((float)width, (float)height);
            this.OnLayout(width, height, force);
        }

        /// <summary>
        /// A control is interactive only if it is one of these four types; only they enter the
        /// per-frame list used for overlap marking and navigation.
        /// </summary>
        public bool IsInteractive()
        {
            return this is Button || this is RadioButton || this is TextInput || this is Slider;
        }

        protected virtual bool ShouldSkipLayout()
        {
            return false;
        }

        /// <summary>
        /// Turns the anchors into absolute bounds inside the parent's bounds; the root simply fills
        /// the screen. For a child, offsets and sizes are multiplied by a scale factor. It is 1 on
        /// the first layout; afterwards it blends between 1 and the ratio of the parent's current
        /// size to its clip rect size, weighted by m_scale. For example, m_scale 0.5 with a parent
        /// grown from 400 to 800 gives 0.5*2+0.5 = 1.5, so left 10 becomes 15.
        /// </summary>
        protected virtual void ComputeLayout(float newScreenWidthScaled, float newScreenHeight)
        {
            this.NeedsRelayout = false;
            this.ResolveConflictingAttributes();
            if (this.GetParent() == null)
            {
                this.bounds = new Rect(0f, 0f, newScreenWidthScaled, newScreenHeight);
                this.isDirty = true;
                return;
            }
            // The parent's clip rect was captured at its first layout, so this ratio measures how
            // much the parent has grown since then.
            float num = (!this.needsInitialLayout) ? (this.m_scale * this.GetParent().GetBounds().width / this.GetParent().GetClipRect().width + (1f - this.m_scale)) : 1f;
            if (this.GetWidth().HasValue)
            {
                float value = this.GetWidth().Value * num;
                if (this.GetLeft().HasValue)
                {
                    float num2 = this.GetLeft().Value * num;
                    this.bounds.x = this.GetParent().GetBounds().x + num2;
                    this.isDirty = true;
                    // Percent width is taken from the parent's width and trimmed so that left
                    // offset plus width stays inside the parent. For example, parent 200 with
                    // width 60% gives 120, and with left 100 it is cut to 100.
                    if (this.WidthInPercent)
                    {
                        this.bounds.width = this.GetParent().GetBounds().width * value / 100f;
                        this.isDirty = true;
                        if (this.bounds.width + num2 > this.GetParent().GetBounds().width)
                        {
                            this.bounds.width = this.GetParent().GetBounds().width - num2;
                            this.isDirty = true;
                        }
                    }
                    else
                    {
                        this.bounds.width = value;
                        this.isDirty = true;
                    }
                }
                else if (this.GetRight().HasValue)
                {
                    // Right-anchored: the width is computed first, then x is measured back from
                    // the parent's right edge.
                    float num3 = this.GetRight().Value * num;
                    if (this.WidthInPercent)
                    {
                        this.bounds.width = this.GetParent().GetBounds().width * value / 100f;
                        this.isDirty = true;
                        if (this.bounds.width + num3 > this.GetParent().GetBounds().width)
                        {
                            this.bounds.width = this.GetParent().GetBounds().width - num3;
                            this.isDirty = true;
                        }
                    }
                    else
                    {
                        this.bounds.width = value;
                        this.isDirty = true;
                    }
                    // For example, parent x 0 and width 300, with right 20 and width 100, give x
                    // 180.
                    this.bounds.x = (this.GetParent().GetBounds().x + this.GetParent().GetBounds().width) - num3 - this.bounds.width;
                    this.isDirty = true;
                }
                else if (this.GetHorizontalCenter().HasValue)
                {
                    // Centred: the offset shifts the centre away from the parent's middle. With
                    // percent width, the box is trimmed on whichever side leaves the parent, and
                    // on the left side x snaps to the parent's left edge. For example, parent 200,
                    // width 50% and offset 80 put the right edge at 100+50+80 = 230, so 30 is cut
                    // and the width becomes 70.
                    float num4 = this.GetHorizontalCenter().Value * num;
                    this.bounds.width = (this.WidthInPercent ? (this.GetParent().GetBounds().width * value / 100f) : value);
                    this.isDirty = true;
                    this.bounds.x = this.GetParent().GetBounds().x + this.GetParent().GetBounds().width / 2f - this.bounds.width / 2f + num4;
                    this.isDirty = true;
                    if (this.WidthInPercent)
                    {
                        float num5 = this.GetParent().GetBounds().width / 2f + this.bounds.width / 2f + num4;
                        float num6 = this.GetParent().GetBounds().width / 2f - this.bounds.width / 2f + num4;
                        if (num5 > this.GetParent().GetBounds().width)
                        {
                            this.bounds.width -= num5 - this.GetParent().GetBounds().width;
                            this.isDirty = true;
                        }
                        else if (num6 < 0f)
                        {
                            this.bounds.width += num6;
                            this.bounds.x = this.GetParent().GetBounds().x;
                            this.isDirty = true;
                        }
                    }
                }
                else
                {
                    Globals.ReportErrorCategory(LogCat.GUI, this.m_id + ": 'left', 'right' or 'horizontalCenter' has to be set if 'width' is used", null);
                }
            }
            else if (this.GetRight().HasValue && this.GetLeft().HasValue)
            {
                this.bounds.x = this.GetParent().GetBounds().x + this.GetLeft().Value * num;
                this.bounds.width = this.GetParent().GetBounds().width - this.GetRight().Value * num - this.GetLeft().Value * num;
                this.isDirty = true;
            }
            else
            {
                Globals.ReportErrorCategory(LogCat.GUI, this.m_id + ": failed to do horizontal layouting", null);
            }
            // The vertical pass repeats the horizontal rules with top, bottom, verticalCenter and
            // height, using the parent's height and clip height for the scale.
            float num7 = (!this.needsInitialLayout) ? (this.m_scale * this.GetParent().GetBounds().height / this.GetParent().GetClipRect().height + (1f - this.m_scale)) : 1f;
            if (this.GetHeight().HasValue)
            {
                float value2 = this.GetHeight().Value * num7;
                if (this.GetTop().HasValue)
                {
                    float num8 = this.GetTop().Value * num7;
                    this.bounds.y = this.GetParent().GetBounds().y + num8;
                    this.isDirty = true;
                    if (this.HeightInPercent)
                    {
                        this.bounds.height = this.GetParent().GetBounds().height * value2 / 100f;
                        if (this.bounds.height + num8 > this.GetParent().GetBounds().height)
                        {
                            this.bounds.height = this.GetParent().GetBounds().height - num8;
                        }
                    }
                    else
                    {
                        this.bounds.height = value2;
                    }
                }
                else if (this.GetBottom().HasValue)
                {
                    float num9 = this.GetBottom().Value * num7;
                    if (this.HeightInPercent)
                    {
                        this.bounds.height = this.GetParent().GetBounds().height * value2 / 100f;
                        if (this.bounds.height + num9 > this.GetParent().GetBounds().height)
                        {
                            this.bounds.height = this.GetParent().GetBounds().height - num9;
                        }
                    }
                    else
                    {
                        this.bounds.height = value2;
                    }
                    this.bounds.y = (this.GetParent().GetBounds().y + this.GetParent().GetBounds().height) - num9 - this.bounds.height;
                    this.isDirty = true;
                }
                else if (this.GetVerticalCenter().HasValue)
                {
                    float num10 = this.GetVerticalCenter().Value * num7;
                    this.bounds.height = (this.HeightInPercent ? (this.GetParent().GetBounds().height * value2 / 100f) : value2);
                    this.bounds.y = this.GetParent().GetBounds().y + this.GetParent().GetBounds().height / 2f - this.bounds.height / 2f + num10;
                    this.isDirty = true;
                    if (this.HeightInPercent)
                    {
                        float num11 = this.GetParent().GetBounds().height / 2f + this.bounds.height / 2f + num10;
                        float num12 = this.GetParent().GetBounds().height / 2f - this.bounds.height / 2f + num10;
                        if (num11 > this.GetParent().GetBounds().height)
                        {
                            this.bounds.height -= num11 - this.GetParent().GetBounds().height;
                        }
                        else if (num12 < 0f)
                        {
                            this.bounds.height += num12;
                            this.bounds.y = this.GetParent().GetBounds().y;
                        }
                    }
                }
                else
                {
                    Globals.ReportErrorCategory(LogCat.GUI, this.m_id + ": 'top', 'bottom' or 'VerticalCenter' has to be set if 'height' is used", null);
                }
            }
            else if (this.GetBottom().HasValue && this.GetTop().HasValue)
            {
                this.bounds.y = this.GetParent().GetBounds().y + this.GetTop().Value * num7;
                this.bounds.height = this.GetParent().GetBounds().height - this.GetBottom().Value * num7 - this.GetTop().Value * num7;
                this.isDirty = true;
            }
            else
            {
                Globals.ReportErrorCategory(LogCat.GUI, this.m_id + ": failed to do vertical layouting", null);
            }
        }

        /// <summary>
        /// Hit test in screen space. An unrotated control tests its bounds directly. A rotated
        /// control maps the point, measured from the bounds' top-left, through the inverse of its
        /// stored matrix back into unrotated space. It uses whichever matrix Draw or OnLayout built
        /// last.
        /// </summary>
        public bool ContainsPoint(Vector2 point)
        {
            if (this.GetRotation() == 0f)
            {
                return this.bounds.Contains(point);
            }
            Vector2 vector = new Vector2(this.bounds.x, this.bounds.y);
            point = (Vector2)(Matrix4x4.Inverse(this.m_rotationMatrix.GetValueOrDefault()) * (Vector4)(point - vector)) + vector;
            return this.bounds.Contains(point);
        }

        /// <summary>
        /// Tests against the touch-based position from GetMousePosition.
        /// </summary>
        public bool IsMouseOver()
        {
            return this.ContainsPoint(Control.GetMousePosition());
        }

        /// <summary>
        /// Registers shared tooltip parts by id: the canvas, which is hidden and used only for its
        /// height, the box style from an Image and the label style from a Label. Other ids do
        /// nothing.
        /// </summary>
        public virtual void ApplyTooltipRole()
        {
            if (this.GetId().Equals("CanvasTooltip"))
            {
                Control.s_tooltipCanvas = this;
                Control.s_tooltipCanvas.Visible = false;
            }
            else if (this.GetId().Equals("ImageTooltip"))
            {
                Control.s_tooltipBoxStyle = (this as Image).GetStyle();
            }
            else if (this.GetId().Equals("LabelTooltip"))
            {
                Control.s_tooltipLabelStyle = (this as Label).GetStyle();
            }
        }

        /// <summary>
        /// Acts only on the focused control of an active state that is not blocked by a modal
        /// state, and only when that state does not block GUI action keys. A focused Button
        /// consumes a KeyBinding. A SecondaryKeyBinding moves focus toward its key and is always
        /// consumed.
        /// </summary>
        protected virtual void HandleEvent(object controlEvent, ref bool isEventConsumed)
        {
            if (this != Control.s_focusedControl || this.GetState() == null || !this.GetState().IsActive() || this.GetState().IsDisabledByModalState)
            {
                return;
            }
            if (!this.GetState().IsGuiActionKeyBlocked)
            {
                if (controlEvent is KeyBinding)
                {
                    if (this is Button)
                    {
                        Button button = Control.s_focusedControl as Button;
                        if (button != null)
                        {
                            isEventConsumed = true;
                            button.ShouldSkipLayout();
                        }
                    }
                }
                else if (controlEvent is SecondaryKeyBinding)
                {
                    SecondaryKeyBinding binding = controlEvent as SecondaryKeyBinding;
                    this.NavigateByKey(binding.Key);
                    isEventConsumed = true;
                }
            }
        }

        /// <summary>
        /// Records the static focus and asks Unity's GUI to focus the control named by this id.
        /// </summary>
        protected virtual void Focus()
        {
            Control.s_focusedControl = this;
            GUI.FocusControl(Control.s_focusedControl.GetId());
        }

        protected virtual void Unfocus()
        {
            this.SetFocused(false);
        }

        /// <summary>
        /// When debug borders are on, draws an outline around non-root controls: red when covered,
        /// green otherwise. GUI.enabled is forced on so the box is not greyed out, then restored.
        /// </summary>
        public virtual void DrawBackground()
        {
            if (Globals.GuiDebugBorderEnabled() && this.ShowsDebugBox() && this.GetParent() != null)
            {
                bool enabled = GUI.enabled;
                GUI.enabled = true;
                if (this.IsCovered)
                {
                    GUI.Box(this.bounds, string.Empty, GuiHelper.RedStyle());
                }
                else
                {
                    GUI.Box(this.bounds, string.Empty, GuiHelper.GreenStyle());
                }
                GUI.enabled = enabled;
            }
        }

        /// <summary>
        /// Hook called at the end of every Draw that runs to the end.
        /// </summary>
        protected virtual void OnDrawn()
        {
        }

        /// <summary>
        /// Moves focus to the best-scoring control for the key; nothing changes when no control
        /// qualifies.
        /// </summary>
        protected virtual void NavigateByKey(KeyCode key)
        {
            Control nearestFocusable = this.FindNearestFocusable(key, Control.s_focusedControl);
            if (nearestFocusable != null)
            {
                nearestFocusable.SetFocused(true);
            }
        }

        /// <summary>
        /// Finishes layout after ComputeLayout. It aligns a GridItem's child inside the item and
        /// records the screen size and pixel scaling for NeedsLayoutUpdate. It then lays out the
        /// children against these final bounds. The first call snapshots the bounds as the clip
        /// rect and clears needsInitialLayout. Later calls rebuild the rotation matrix before the
        /// children, so each child can combine it with its own.
        /// </summary>
        protected virtual void OnLayout(int width, int height, bool force = false)
        {
            GridItem gridItem = this.GetParent() as GridItem;
            if (gridItem != null)
            {
                // Alignment applies only when the item is larger than the control. For example,
                // with item width 200 and control width 120, center adds 40 to x and right adds
                // 80. Left and top need no shift, since OnAddedToParent pins grid children at 0.
                if (this.GetParent().GetBounds().width > this.bounds.width)
                {
                    if (gridItem.HorizontalAlign == "center")
                    {
                        this.bounds.x += (this.GetParent().GetBounds().width - this.bounds.width) * 0.5f;
                        this.isDirty = true;
                    }
                    else if (gridItem.HorizontalAlign == "right")
                    {
                        this.bounds.x += this.GetParent().GetBounds().width - this.bounds.width;
                        this.isDirty = true;
                    }
                }

                if (this.GetParent().GetBounds().height > this.bounds.height)
                {
                    if (gridItem.VerticalAlign == "middle")
                    {
                        this.bounds.y += (this.GetParent().GetBounds().height - this.bounds.height) * 0.5f;
                        this.isDirty = true;
                    }
                    else if (gridItem.VerticalAlign == "bottom")
                    {
                        this.bounds.y += this.GetParent().GetBounds().height - this.bounds.height;
                        this.isDirty = true;
                    }
                }
            }
            this.m_lastScreenSize.x = (float)width;
            this.m_lastScreenSize.y = (float)height;
            this.m_lastPixelScaling = RootNode.PixelScaling;
            if (this.needsInitialLayout)
            {
                this.needsInitialLayout = false;
                this.SetClipRect(new Rect(this.bounds));
            }
            else
            {
                this.UpdateMatrix();
            }
            foreach (Control current in this.children)
            {
                current.ApplyLayout(width, height, force);
            }
        }

        /// <summary>
        /// True when the scaled screen width, the screen height or the pixel scaling differs from
        /// the values stored at the last OnLayout. A control that was never laid out has a zero
        /// size stored, so it reports true on any non-zero screen.
        /// </summary>
        public bool NeedsLayoutUpdate()
        {
            return !(this.m_lastScreenSize.x == RootNode.ScreenWidthScaled && this.m_lastScreenSize.y == ScreenManager.Height) || this.m_lastPixelScaling != RootNode.PixelScaling;
        }

        /// <summary>
        /// Draws the tooltip 15 pixels right of and below the pointer, flipping the pointer's y
        /// into GUI coordinates, then clamps it to the screen. With the tooltip canvas registered,
        /// the height comes from the canvas and the width is the text width plus half that height;
        /// a missing style skips the box or the text. Without a canvas, a plain 130x25 label is
        /// used.
        /// </summary>
        protected virtual void DrawTooltip(string text)
        {
            Vector3 mousePosition = RootNode.MousePosition;
            if (Control.s_tooltipCanvas != null)
            {
                GUIContent content = new GUIContent(text);
                Vector2 size = (Control.s_tooltipLabelStyle != null) ? Control.s_tooltipLabelStyle.CalcSize(content) : Vector2.zero;
                float height = Control.s_tooltipCanvas.GetBounds().height;
                float width = size.x + height * 0.5f;
                Rect rect = Control.ClampToScreen(new Rect(mousePosition.x + 15f, ScreenManager.Height - mousePosition.y + 15f, width, height));
                if (Control.s_tooltipBoxStyle != null)
                {
                    bool enabled = GUI.enabled;
                    GUI.enabled = true;
                    GUI.Box(rect, string.Empty, Control.s_tooltipBoxStyle);
                    GUI.enabled = enabled;
                }
                if (Control.s_tooltipLabelStyle != null)
                {
                    GUI.Label(rect, content, Control.s_tooltipLabelStyle);
                }
            }
            else
            {
                Rect rect2 = Control.ClampToScreen(new Rect(mousePosition.x + 15f, ScreenManager.Height - mousePosition.y + 15f, 130f, 25f));
                GUI.Label(rect2, text);
            }
        }

        /// <summary>
        /// Gives a default size only where the XML left the axis open: width unless left and right
        /// both stretch the control, height unless top and bottom do. The setters then prune
        /// conflicting anchors; for example, with only horizontalCenter set, SetWidth(80) keeps the
        /// centre and clears left and right.
        /// </summary>
        protected void SetSizeIfUnset(float width, float height)
        {
            if (!this.GetWidth().HasValue && (!this.GetLeft().HasValue || !this.GetRight().HasValue))
            {
                this.SetWidth(new float?(width));
            }
            if (!this.GetHeight().HasValue)
            {
                if (this.GetTop().HasValue && this.GetBottom().HasValue)
                {
                    return;
                }
                this.SetHeight(new float?(height));
            }
        }

        /// <summary>
        /// Sets the pixel height directly, bypassing the anchors; with update, OnLayout then relays
        /// the children against it. The next full layout recomputes the height from the anchors.
        /// </summary>
        public virtual void ApplyHeight(float height, bool update = false)
        {
            if (this.bounds.height != height)
            {
                this.bounds.height = height;
                this.isDirty = true;
                if (update)
                {
                    this.OnLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
                }
            }
        }

        /// <summary>
        /// Links the child and refreshes its tooltip now that its root, and so its qualified id, is
        /// known. Children of a GridItem are pinned at top 0 and left 0, and OnLayout then shifts
        /// them by the item's alignment.
        /// </summary>
        public virtual void OnAddedToParent(Control control)
        {
            this.SetParent(control);
            this.RefreshTooltip();
            if (this.GetParent() is GridItem)
            {
                float? value = new float?(0f);
                this.SetTop(value);
                this.SetLeft(value);
            }
        }

        /// <summary>
        /// Replaces the bounds directly and relays the children when they changed. The anchors are
        /// untouched, so the next ComputeLayout overrides this.
        /// </summary>
        public virtual void SetBounds(Rect newRect)
        {
            if (this.bounds != newRect)
            {
                this.bounds = newRect;
                this.isDirty = true;
                this.OnLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            }
        }

        /// <summary>
        /// Brings the angle into range as the XML constructor does, and clears this subtree's
        /// matrices only when the angle actually changes, so that Draw rebuilds them.
        /// rotateFromCenter is stored even when the angle is unchanged, but then takes effect only
        /// at the next matrix rebuild.
        /// </summary>
        public void RotateTo(float rotation, bool rotateFromCenter = false)
        {
            float num = (rotation + 3600f) % 360f;
            this.m_rotateFromCenter = rotateFromCenter;
            if (this.GetRotation() != num)
            {
                this.SetRotationValue(num);
                this.ResetMatrices();
            }
        }

        /// <summary>
        /// Works like ApplyHeight with update always on: it sets the pixel width and relays the
        /// children.
        /// </summary>
        public virtual void ApplyWidth(float width)
        {
            if (this.bounds.width != width)
            {
                this.bounds.width = width;
                this.isDirty = true;
                this.OnLayout(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            }
        }

        /// <summary>
        /// Turns an absolute x into a delta, so the whole subtree moves together.
        /// </summary>
        public virtual void MoveToX(float x)
        {
            this.OffsetX(x - this.bounds.x);
        }

        public virtual void MoveToY(float y)
        {
            this.OffsetY(y - this.bounds.y);
        }

        public void RefreshTooltip()
        {
            this.ApplyTooltip(false);
        }

        /// <summary>
        /// Looks up "&lt;qualified id&gt;.TT" in the string table, with an empty default, so an
        /// untranslated control gets an empty tooltip.
        /// </summary>
        public virtual void ApplyTooltip(bool doSet)
        {
            this.ResetTooltip(StringTable.TranslateWithDefault(this.GetQualifiedId() + ".TT", string.Empty));
        }

        /// <summary>
        /// Walks the control-node tree and refreshes tooltips in every state's control tree,
        /// depth-first.
        /// </summary>
        public static void ApplyTooltipToTree(ControlNode node)
        {
            State state = node as State;
            if (state != null)
            {
                Control control = state.RootControl as Control;
                if (control != null)
                {
                    control.ApplyTooltipToChildren();
                }
            }
            foreach (ControlNode node2 in node.ChildList)
            {
                Control.ApplyTooltipToTree(node2);
            }
        }

        public void ApplyTooltipToChildren()
        {
            this.ApplyTooltip(true);
            foreach (Control current in this.GetChildren())
            {
                current.ApplyTooltipToChildren();
            }
        }

        /// <summary>
        /// Recomputes IsCovered for every visible interactive control once per frame. The list is
        /// rebuilt from all states. A control counts as covered when any later visible control in
        /// the list with OverlapCheck set overlaps it, so later entries are treated as lying on
        /// top. Hidden, disabled or modally blocked controls are marked uncovered.
        /// </summary>
        private void UpdateOverlaps()
        {
            if (Time.frameCount == Control.s_guiFrameCount)
            {
                return;
            }
            Control.s_guiFrameCount = Time.frameCount;
            Control.s_clickableControls.Clear();
            this.CollectFromNode(ControlNode.GetRoot());
            // For example, in the list [A, B, C] where C overlaps A, A is covered, while C has
            // nothing after it to check against and stays uncovered.
            for (int i = 0; i < Control.s_clickableControls.Count; i++)
            {
                Control control = Control.s_clickableControls[i];
                control.IsCovered = false;
                if (control.Visible && control.IsEnabled() && !control.GetState().IsDisabledByModalState)
                {
                    for (int j = i + 1; j < Control.s_clickableControls.Count; j++)
                    {
                        Control control2 = Control.s_clickableControls[j];
                        if (!control2.Visible || !control2.OverlapCheck)
                        {
                            continue;
                        }
                        if (control.Overlaps(control2))
                        {
                            control.IsCovered = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cached matrices in the whole subtree; Draw and OnLayout rebuild them.
        /// </summary>
        private void ResetMatrices()
        {
            this.m_rotationMatrix = null;
            foreach (Control current in this.children)
            {
                current.ResetMatrices();
            }
        }

        private static void GetAllControlsByType<TType>(Control control, LinkedList<TType> list) where TType : Control
        {
            if (control is TType)
            {
                list.AddLast(control as TType);
            }
            for (int i = 0; i < control.GetChildren().Count; i++)
            {
                Control.GetAllControlsByType<TType>(control.GetChildren()[i], list);
            }
        }

        /// <summary>
        /// Searches depth-first, parent before children. The type check comes first, so a control
        /// of another type with a matching hash is skipped while its children are still searched.
        /// </summary>
        private TType GetControlById<TType>(int hashId) where TType : Control
        {
            TType tType = this as TType;
            if (tType != null && this.m_hashId == hashId)
            {
                return tType;
            }
            for (int i = 0; i < this.GetChildren().Count; i++)
            {
                tType = this.GetChildren()[i].GetControlById<TType>(hashId);
                if (tType != null)
                {
                    return tType;
                }
            }
            return null;
        }

        /// <summary>
        /// Stops at the first ancestor whose hash matches, or returns null once it passes the root.
        /// </summary>
        private Control FindAncestorByHash(int id)
        {
            if (this.GetParent() != null && this.GetParent().m_hashId != id)
            {
                return this.GetParent().FindAncestorByHash(id);
            }
            return this.GetParent();
        }

        /// <summary>
        /// Adds visible interactive descendants in depth-first order. The control passed in is not
        /// added itself, and a hidden control keeps its whole subtree out of the list.
        /// </summary>
        private void CollectInteractiveControls(Control control)
        {
            foreach (Control current in control.GetChildren())
            {
                if (current.Visible)
                {
                    if (current.IsInteractive())
                    {
                        Control.s_clickableControls.Add(current);
                    }
                    this.CollectInteractiveControls(current);
                }
            }
        }

        /// <summary>
        /// Visits every node below the given one and collects from each state's root control. The
        /// resulting list order follows the node tree, and that order decides which control
        /// UpdateOverlaps treats as on top.
        /// </summary>
        private void CollectFromNode(ControlNode node)
        {
            foreach (ControlNode controlNode in node.ChildList)
            {
                State state = controlNode as State;
                if (state != null)
                {
                    Control control = (Control)state.RootControl;
                    if (control != null)
                    {
                        this.CollectInteractiveControls(control);
                    }
                }
                this.CollectFromNode(controlNode);
            }
        }

        /// <summary>
        /// Builds the drawing matrix. The rotation turns about the bounds' top-left corner or
        /// centre: translate to the pivot, rotate about the z axis, translate back. The result is
        /// prefixed with the parent's matrix, or, for the root, with a scale of PixelScaling on x
        /// only. A child whose parent has no matrix gets none, and Draw then leaves GUI.matrix
        /// alone.
        /// </summary>
        private void UpdateMatrix()
        {
            if (this.GetRotation() == 0f)
            {
                this.m_rotationMatrix = new Matrix4x4?(Matrix4x4.identity);
            }
            else
            {
                // For example, bounds (100,50,40,20) with rotateFromCenter rotate about (120,60),
                // and without it about (100,50).
                Vector3 vector = (!this.m_rotateFromCenter) ? new Vector3(this.bounds.x, this.bounds.y, 0f) : new Vector3(this.bounds.x + this.bounds.width / 2f, this.bounds.y + this.bounds.height / 2f, 0f);
                this.m_rotationMatrix = new Matrix4x4?(Matrix4x4.TRS(vector, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(this.GetRotation(), Vector3.forward), Vector3.one) * Matrix4x4.TRS(-vector, Quaternion.identity, Vector3.one));
            }
            if (this.GetParent() != null)
            {
                Matrix4x4? parentMatrix = this.GetParent().m_rotationMatrix;
                if (parentMatrix.HasValue && this.m_rotationMatrix.HasValue)
                {
                    this.m_rotationMatrix = new Matrix4x4?(parentMatrix.Value * this.m_rotationMatrix.Value);
                }
                else
                {
                    this.m_rotationMatrix = null;
                }
            }
            else
            {
                Vector2 vector2 = new Vector2(RootNode.PixelScaling, 1f);
                Matrix4x4 identity = Matrix4x4.identity;
                identity.SetTRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(vector2.x, vector2.y, 1f));
                if (this.m_rotationMatrix.HasValue)
                {
                    this.m_rotationMatrix = new Matrix4x4?(identity * this.m_rotationMatrix.Value);
                }
                else
                {
                    this.m_rotationMatrix = null;
                }
            }
        }
    }
}
