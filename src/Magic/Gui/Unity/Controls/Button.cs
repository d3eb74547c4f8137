/*
 * Builds a clickable GUI button from an "mx:Button" XML node and draws it with Unity's
 * immediate-mode GUI. Create makes the control, and ApplyTooltipRole reads skins, colors, padding
 * and options from the node into guiStyle and the optional DisabledStyle. Each DrawBackground pass
 * then calls DrawButton. A press is not handled where it is detected: ShouldSkipLayout hands
 * InvokeClick to RootNode.GuiAction, or, through OnDrawn, InvokeDoubleClick, and uses
 * lastClickTime to spot a second press within DoubleClickInterval. When textBorderColor is set,
 * ResolveStyle draws an outline around the label after the button itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Core;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls {
	public class Button : TextControl {
		/// <summary>
		/// Largest gap between two presses that still counts as a double click, in the units
		/// returned by Globals.RealtimeSinceStartup.
		/// </summary>
		private const float DoubleClickInterval = 2f;

		public bool IsActive = true;

		public Action<Button> OnClick;
		protected bool AutoRepeat;

		public bool CanActivate = true;
		public Action<Button> OnDoubleClick;
		protected GUIStyle ShadowStyle;

		protected string ClickSound;

		protected GUIStyle DisabledStyle;

		protected Color ShadowColor;

		protected bool HasShadow;

		/// <summary>
		/// Time of the last press that could start a double click. A value of 0 means none is
		/// pending, so the next press counts as a single click.
		/// </summary>
		private float lastClickTime;

		public float Scale = 1f;

		/// <summary>
		/// Holds the concatenated arguments of the last SetSkin call, so a repeated call with the
		/// same skin does not reload textures.
		/// </summary>
		private string loadedSkin = string.Empty;

		protected Button(State A_1, XmlNode A_2) : base(A_1, A_2, "button") {
		}

		public Button(Button A_1) : base(A_1) { }

		protected override string GetFontWeight() {
			return "bold";
		}

		public override Vector2 GetTextSize() {
			return this.guiStyle.CalcSize(new GUIContent(this.GetText()));
		}

		public override void ApplyTooltipRole() {
			base.ApplyTooltipRole();

			GuiReader.TryGetBoolAttribute(this.xmlNode, "autoRepeat", out this.AutoRepeat, false);
			GuiReader.TryGetStringAttribute(this.xmlNode, "clickSound", out this.ClickSound, string.Empty);

			string textAlign;
			GuiReader.TryGetStringAttribute(this.xmlNode, "textAlign", out textAlign, "center");
			// Any value other than "left" or "center", including an unknown one, right-aligns the
			// text.
			switch (textAlign) {
				case "left":
					this.guiStyle.alignment = TextAnchor.MiddleLeft;
					break;
				case "center":
					this.guiStyle.alignment = TextAnchor.MiddleCenter;
					break;
				default:
					this.guiStyle.alignment = TextAnchor.MiddleRight;
					break;
			}

			string upSkin;
			GuiReader.TryGetStringAttribute(this.xmlNode, "upSkin", out upSkin, string.Empty);

			string overSkin;
			GuiReader.TryGetStringAttribute(this.xmlNode, "overSkin", out overSkin, string.Empty);

			string downSkin;
			GuiReader.TryGetStringAttribute(this.xmlNode, "downSkin", out downSkin, string.Empty);

			string disabledSkin;
			GuiReader.TryGetStringAttribute(this.xmlNode, "disabledSkin", out disabledSkin, string.Empty);

			string textRollOverColor;
			GuiReader.TryGetStringAttribute(this.xmlNode, "textRollOverColor", out textRollOverColor, string.Empty);

			string textSelectedColor;
			GuiReader.TryGetStringAttribute(this.xmlNode, "textSelectedColor", out textSelectedColor, string.Empty);

			string disabledColor;
			GuiReader.TryGetStringAttribute(this.xmlNode, "disabledColor", out disabledColor, string.Empty);

			string textBorderColor;
			GuiReader.TryGetStringAttribute(this.xmlNode, "textBorderColor", out textBorderColor, string.Empty);

			var dict = new Dictionary<string, string>();
			Texture2D normalTexture = GuiHelper.LoadTextureWithParams(this.GetState(), upSkin, dict, true);
			Texture2D overTexture = GuiHelper.LoadTexture(this.GetState(), overSkin, true);
			Texture2D downTexture = GuiHelper.LoadTexture(this.GetState(), downSkin, true);
			Texture2D disabledTexture = GuiHelper.LoadTexture(this.GetState(), disabledSkin, true);

			// Each state falls back in turn: hover uses overSkin, then upSkin, then its current
			// background. A texture that fails to load leaves the existing background in place.
			this.guiStyle.normal.background = normalTexture ?? this.guiStyle.normal.background;
			this.guiStyle.hover.background = overTexture ?? normalTexture ?? this.guiStyle.hover.background;
			this.guiStyle.active.background = downTexture ?? normalTexture ?? this.guiStyle.active.background;

			GuiHelper.ApplyScaleGrid(dict, normalTexture, this.guiStyle.border);

			// Without textRollOverColor or textSelectedColor, the hover or pressed text keeps the
			// normal text color.
			this.guiStyle.hover.textColor = string.IsNullOrEmpty(textRollOverColor) ? this.guiStyle.normal.textColor : GuiHelper.ParseColor(textRollOverColor);
			this.guiStyle.active.textColor = string.IsNullOrEmpty(textSelectedColor) ? this.guiStyle.normal.textColor : GuiHelper.ParseColor(textSelectedColor);

			// A text border color turns on the outline that ResolveStyle draws.
			if (!string.IsNullOrEmpty(textBorderColor)) {
				this.HasShadow = true;
				this.ShadowColor = GuiHelper.ParseColor(textBorderColor);
			}

			// A missing attribute leaves the matching field unchanged, and a present one
			// overwrites it.
			float? value;
			GuiReader.TryGetNullableFloatAttribute(this.xmlNode, "paddingLeft", out value, null);
			this.rightInset = (value == null ? this.rightInset : value.Value);

			GuiReader.TryGetNullableFloatAttribute(this.xmlNode, "paddingRight", out value, null);
			this.leftInset = (value == null ? this.leftInset : value.Value);

			GuiReader.TryGetNullableFloatAttribute(this.xmlNode, "paddingTop", out value, null);
			this.outlineWidth = (value == null ? this.outlineWidth : value.Value);

			GuiReader.TryGetNullableFloatAttribute(this.xmlNode, "paddingBottom", out value, null);
			this.lineSpacing = (value == null ? this.lineSpacing : value.Value);

			// Top and bottom padding come from the fields set just above and are truncated to
			// whole pixels, so paddingTop="3.7" gives 3. Left and right padding are fixed values.
			this.guiStyle.padding.left = -4;
			this.guiStyle.padding.right = 0;
			this.guiStyle.padding.top = (int)this.outlineWidth;
			this.guiStyle.padding.bottom = (int)this.lineSpacing;

			// A disabled style exists only when disabledSkin loads. Without it, DrawButton draws a
			// disabled button with the normal style and no tooltip, and disabledColor has no
			// effect.
			if (disabledTexture != null) {
				this.DisabledStyle = new GUIStyle(this.guiStyle);
				this.DisabledStyle.normal.background = disabledTexture;
				this.DisabledStyle.hover.background = disabledTexture;

				// set disalbedColor
				if (!string.IsNullOrEmpty(disabledColor)) {
					var font = this.DisabledStyle.normal;
					Color color = GuiHelper.ParseColor(disabledColor);
					this.DisabledStyle.hover.textColor = color;
					font.textColor = color;
				}
			}

			this.SetSizeIfUnset(65f, 22f);
		}

		public override void DrawBackground() {
			base.DrawBackground();
			this.DrawButton();
		}

		protected override void OnLayout(int A_1, int A_2, bool A_3) {
			base.OnLayout(A_1, A_2, A_3);
			if (this.DisabledStyle != null) this.DisabledStyle.font = this.DisabledStyle.font;
		}

		public override string ToString() {
			return base.ToString() + (!this.AutoRepeat ? string.Empty : " autorepeat ");
		}

		/// <summary>
		/// Runs on a press and does nothing when ShowsDebugBox is false. For example, presses at
		/// 10.0 and 11.5 queue a click and then a double click, and lastClickTime is reset. A press
		/// at 12.5 after one at 10.0 is just another single click. The first press of a pair still
		/// queues a single click, and without OnDoubleClick every press is a single click.
		/// </summary>
		public void ShouldSkipLayout() {
			if (this.ShowsDebugBox()) {
				if (this.lastClickTime > 0f) {
					var elapsed = Globals.RealtimeSinceStartup() - this.lastClickTime;
					if (elapsed < DoubleClickInterval && this.OnDoubleClick != null) {
						this.OnDrawn();
						// Clearing the time keeps a third quick press from counting as another
						// double click.
						this.lastClickTime = 0f;
						return;
					}
				}

				this.lastClickTime = Globals.RealtimeSinceStartup();
				RootNode.GuiAction = new Action(this.InvokeClick);
			}
		}

		public void OnDrawn() {
			if (this.ShowsDebugBox()) RootNode.GuiAction = new Action(this.InvokeDoubleClick);
		}

		public static Control Create(State A_0, XmlNode A_1) {
			if (!(A_1 != null && A_1.Name == "mx:Button")) return null;
			return new Button(A_0, A_1);
		}

		/// <summary>
		/// Hides Control.ResolveStyle, which DrawButton reaches through a cast. When HasShadow is
		/// set, it draws the text in ShadowColor at the eight one-pixel offsets around bounds, then
		/// once more at the original spot in the normal text color, which gives an outlined label.
		/// It calls GUI.Label, so it must run inside a GUI pass. A new shadow style is created on
		/// every call.
		/// </summary>
		protected void ResolveStyle(GUIStyle A_1) {
			if (!this.HasShadow) return;

			this.ShadowStyle = new GUIStyle(A_1);

			this.ShadowStyle.normal.textColor = this.ShadowColor;
			this.ShadowStyle.normal.background = null;
			this.ShadowStyle.hover.background = null;
			this.ShadowStyle.active.background = null;

			Rect position = new Rect(this.bounds);
			position.x -= 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.y -= 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.x += 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.x += 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.y += 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.y += 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.x -= 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			position.x -= 1f;
			GUI.Label(position, this.GetText(), this.ShadowStyle);

			// Returns to the original position for the final, normally colored copy.
			position.x += 1f;
			position.y -= 1f;

			this.ShadowStyle.normal.textColor = A_1.normal.textColor;
			GUI.Label(position, this.GetText(), this.ShadowStyle);
		}

		/// <summary>
		/// True only when a click handler exists, the button is enabled and visible in its
		/// hierarchy, and neither a modal state nor the global button switches block it. It gates
		/// both single and double clicks.
		/// </summary>
		public bool ShowsDebugBox() {
			return this.OnClick != null && (this.IsEnabled() && this.IsVisibleInHierarchy() && !this.GetState().IsDisabledByModalState && !State.ButtonsDeactivated && !State.ButtonsDisabled);
		}

		/// <summary>
		/// flag becomes false when the button is disabled but has no DisabledStyle. Such a button
		/// is still drawn as a normal button, but without its tooltip.
		/// </summary>
		protected virtual void DrawButton() {
			bool flag = true;

			if (!this.IsEnabled() || this.GetState().IsDisabledByModalState || State.ButtonsDisabled) {
				if (this.DisabledStyle != null) {
					// GUI.enabled is forced on so that Unity draws the disabled skin as given
					// instead of dimming it.
					GUI.enabled = true;
					GUI.Box(this.bounds, this.GetText(), this.DisabledStyle);
					return;
				}
				flag = false;
			}

			// A covered button draws only its label and outline and cannot be pressed.
			if (this.IsCovered) {
				GUI.enabled = true;
				GUI.Label(this.bounds, this.GetText(), this.guiStyle);
				this.ResolveStyle(this.guiStyle);
				return;
			}

			GUI.enabled = GUI.enabled && !State.ButtonsDisabled;
			GUI.SetNextControlName(this.GetId());

			// RepeatButton reports true on every frame while the button is held, so an autoRepeat
			// button fires repeatedly. Button reports a single click.
			bool show = !this.AutoRepeat ? 
				GUI.Button(this.bounds, new GUIContent(this.GetText(), !flag ? string.Empty : this.GetTooltip()), ((Control)this).ResolveStyle(this.guiStyle)) : 
				GUI.RepeatButton(this.bounds, new GUIContent(this.GetText(), !flag ? string.Empty : this.GetTooltip()), ((Control)this).ResolveStyle(this.guiStyle));

			// CanActivate can suppress a press while the button still looks pressable.
			show &= this.CanActivate;

			// The outline is drawn after the button so it sits on top of the button's own text.
			this.ResolveStyle(this.guiStyle);

			if (show && !State.ButtonsDeactivated) {
				this.ShouldSkipLayout();
				// The click sound names a scene GameObject, and its AudioSource clip plays once.
				// Nothing plays if the object, the source or the clip is missing.
				if (!string.IsNullOrEmpty(this.ClickSound)) {
					GameObject clickSoundGo = GameObject.Find(this.ClickSound);

					if (clickSoundGo != null && clickSoundGo.GetComponent<AudioSource>() != null && clickSoundGo.GetComponent<AudioSource>().clip != null)
						clickSoundGo.GetComponent<AudioSource>().PlayOneShot(clickSoundGo.GetComponent<AudioSource>().clip);
				}
			}
		}

		public virtual void SetBackground(Texture2D A_1) {
			this.guiStyle.normal.background = A_1;
			this.guiStyle.hover.background = A_1;
			this.guiStyle.active.background = A_1;
		}

		/// <summary>
		/// Loads "Textures/&lt;A_1&gt;.&lt;A_2&gt;" and its Over, Down and Disabled variants; for
		/// example, SetSkin("ok", "png") also looks for "Textures/okDown.png". The same fallbacks
		/// as in ApplyTooltipRole apply. An existing DisabledStyle is reused, and only its
		/// backgrounds change.
		/// </summary>
		public virtual void SetSkin(string A_1, string A_2) {
			string cached = A_1 + A_2;
			if (this.loadedSkin.Equals(cached)) return;
			this.loadedSkin = cached;

			const string path = "Textures/";
			string normalPath = path + A_1 + "." + A_2;
			string overPath = path + A_1 + "Over." + A_2;
			string downPath = path + A_1 + "Down." + A_2;
			string disabledPath = path + A_1 + "Disabled." + A_2;

			Texture2D normalTexture = GuiHelper.LoadTexture(this.GetState(), normalPath, true);
			Texture2D overTexture = GuiHelper.LoadTexture(this.GetState(), overPath, false);
			Texture2D downTexture = GuiHelper.LoadTexture(this.GetState(), downPath, true);
			Texture2D disabledTexture = GuiHelper.LoadTexture(this.GetState(), disabledPath, false);

			this.guiStyle.normal.background = normalTexture ?? this.guiStyle.normal.background;
			this.guiStyle.hover.background = overTexture ?? normalTexture ?? this.guiStyle.hover.background;
			this.guiStyle.active.background = downTexture ?? normalTexture ?? this.guiStyle.active.background;

			if (disabledTexture != null) {
				if (this.DisabledStyle == null) this.DisabledStyle = new GUIStyle(this.guiStyle);
				this.DisabledStyle.normal.background = disabledTexture;
				this.DisabledStyle.hover.background = disabledTexture;
			}
		}

		/// <summary>
		/// The handler is read when the queued action runs, not when it is queued.
		/// </summary>
		private void InvokeClick() {
			this.OnClick(this);
		}

		private void InvokeDoubleClick() {
			this.OnDoubleClick(this);
		}
	}
}
