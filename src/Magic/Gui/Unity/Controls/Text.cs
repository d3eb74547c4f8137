/*
 * Creates a word-wrapping text label from an "mx:Text" node. When autoHeight is set, the label
 * resizes its bounds so the wrapped text fits. FitHeight does this on each layout and on each text
 * change, and when a text change resizes the control, the nearest scrolling Canvas above it
 * refreshes its scroll.
 */
using System.Xml;

using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls {
	public class Text : Label {
		private string autoHeight;
		private bool expandParent;
		private string expandParentUntil;

		private Text(State A_1, XmlNode A_2) : base(A_1, A_2, "label") { }

		public Text(Text A_1) : base(A_1) { }

		public override void ApplyTooltipRole() {
			base.ApplyTooltipRole();
			
			// SetFocused turns word wrapping on, and the height measured in FitHeight depends on
			// it.
			SetFocused(true);
			GuiReader.TryGetStringAttribute(this.xmlNode, "autoHeight", out this.autoHeight, string.Empty);
			GuiReader.TryGetBoolAttribute(this.xmlNode, "expandParent", out this.expandParent, false);
			GuiReader.TryGetStringAttribute(this.xmlNode, "expandParentUntil", out this.expandParentUntil, string.Empty);

			// Giving an expandParentUntil limit also turns on expandParent.
			if (!string.IsNullOrEmpty(this.expandParentUntil)) this.expandParent = true;

			this.SetSizeIfUnset(30f, 18f);
		}

		public override Vector2 GetTextSize() {
			return Vector2.zero;
		}

		protected override bool ShouldSkipLayout() {
			return !string.IsNullOrEmpty(this.autoHeight);
		}

		/// <summary>
		/// The font size is settled before the height is measured, and both happen before the base
		/// layout runs.
		/// </summary>
		protected override void OnLayout(int A_1, int A_2, bool A_3 = false) {
			this.ScaleFontToFit();
			this.FitHeight();
			base.OnLayout(A_1, A_2, A_3);
		}

		public override void SetText(string A_1) {
			if (this.GetText() != A_1) {
				base.SetText(A_1);
				if (this.FitHeight()) this.RefreshScrollingAncestor(this.GetParent());
			}
		}

		public static Control Create(State A_0, XmlNode A_1) {
			if (!(A_1 != null && A_1.Name == "mx:Text")) return null;
			return new Text(A_0, A_1);
		}

		public void SetFocused(bool A_1) {
			this.guiStyle.wordWrap = A_1;
		}

		/// <summary>
		/// Walks up the parents and stops at the first scrolling Canvas, or at the top of the tree.
		/// </summary>
		private void RefreshScrollingAncestor(Control A_1) {
			if (A_1 == null) return;

			var canvas = A_1 as Canvas;
			if (canvas != null && canvas.IsScrolling) {
				canvas.RefreshScroll();
				return;
			}

			this.RefreshScrollingAncestor(A_1.GetParent());
		}

		/// <summary>
		/// Returns true only when it resized, and does nothing for empty text or an unset
		/// autoHeight. For example, wrapped text needing 50 in bounds 30 high gives diff 20. "top"
		/// passes (0,-20) as the first vector, "middle" passes (0,-10) and (0,10), and any other
		/// value passes (0,20) as the second.
		/// </summary>
		private bool FitHeight() {
			if (!string.IsNullOrEmpty(this.GetText()) && !string.IsNullOrEmpty(this.autoHeight)) {
				float diff = this.guiStyle.CalcHeight(new GUIContent(this.GetText()), this.bounds.width) - this.bounds.height;
				if (diff != 0f) {
					if (this.autoHeight == "top") this.ResizeBounds(new Vector2(0f, -diff), Vector2.zero, this.expandParent, this.expandParentUntil);
					else if (this.autoHeight == "middle") this.ResizeBounds(new Vector2(0f, -diff / 2f), new Vector2(0f, diff / 2f), this.expandParent, this.expandParentUntil);
					else this.ResizeBounds(Vector2.zero, new Vector2(0f, diff), this.expandParent, this.expandParentUntil);
					return true;
				}
			}
			return false;
		}
	}
}
