/*
 * Turns Button into a selectable radio button that shares its selection with every RadioButton
 * carrying the same groupName anywhere under the root control. Selecting one through SetSelected
 * walks the tree with DeselectGroupPeers to clear the others. OnLayout recomputes IsIndependent,
 * which lets a button with no group name or no peer toggle on and off by itself. While selected,
 * the button is drawn with selectedStyle, built from the selectedSkin texture or, failing that,
 * the pressed background.
 */
using System;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls {
	public class RadioButton : Button {
		public string GroupName;
		public bool IsIndependent;
		private bool selected;
		private GUIStyle selectedStyle;

		private RadioButton(State A_1, XmlNode A_2) : base(A_1, A_2) { }

		public RadioButton(RadioButton A_1) : base(A_1) { }

		public bool IsSelected() {
			return this.selected;
		}

		/// <summary>
		/// Acts only on a change. Selecting a grouped button clears its peers, while deselecting
		/// touches nothing else.
		/// </summary>
		public void SetSelected(bool A_1) {
			if (this.selected != A_1) {
				this.selected = A_1;
				if (this.selected && !this.IsIndependent) this.DeselectGroupPeers(this.GetRootControl());
			}
		}

		public override void ApplyTooltipRole() {
			base.ApplyTooltipRole();
			GuiReader.TryGetStringAttribute(this.xmlNode, "groupName", out this.GroupName, string.Empty);
			GuiReader.TryGetBoolAttribute(this.xmlNode, "selected", out this.selected, false);

			string selectedSkin;
			GuiReader.TryGetStringAttribute(this.xmlNode, "selectedSkin", out selectedSkin, string.Empty);

			string selectedColor;
			GuiReader.TryGetStringAttribute(this.xmlNode, "selectedColor", out selectedColor, string.Empty);

			Texture2D texture2D = GuiHelper.LoadTexture(this.GetState(), selectedSkin, true);

			// selectedStyle defaults to the pressed background, and selectedColor is applied only
			// when selectedSkin loads.
			this.selectedStyle = new GUIStyle(this.guiStyle);
			this.selectedStyle.normal.background = this.guiStyle.active.background;
			this.selectedStyle.hover.background = this.guiStyle.active.background;

			if (texture2D != null) {
				this.selectedStyle.normal.background = texture2D;
				this.selectedStyle.hover.background = texture2D;
				if (!string.IsNullOrEmpty(selectedColor)) {
					GUIStyleState guiStyleState = this.selectedStyle.normal;
					Color color = GuiHelper.ParseColor(selectedColor);
					this.selectedStyle.hover.textColor = color;
					guiStyleState.textColor = color;
				}
			}
		}

		/// <summary>
		/// Keeps the selected look at the same font size. selectedStyle must already exist, which
		/// ApplyTooltipRole or SetSkin ensures.
		/// </summary>
		public override void ScaleFontToFit() {
			base.ScaleFontToFit();
			this.selectedStyle.fontSize = this.guiStyle.fontSize;
		}

		/// <summary>
		/// Unlike Button, this ignores AutoRepeat, CanActivate and double clicks.
		/// </summary>
		protected override void DrawButton() {
			bool flag = true;

			if (!this.IsEnabled() || this.GetState().IsDisabledByModalState || State.ButtonsDisabled) {
				if (this.DisabledStyle != null) {
					GUI.enabled = true;
					GUI.Box(this.bounds, this.GetText(), this.DisabledStyle);
					return;
				}
				flag = false;
			}

			if (this.IsCovered) {
				GUI.enabled = true;
				GUI.Label(this.bounds, this.GetText(), this.guiStyle);
				this.ResolveStyle(this.guiStyle);
				return;
			}

			GUI.enabled = GUI.enabled && !State.ButtonsDisabled;
			GUI.SetNextControlName(this.GetId());

			bool flag2 = GUI.Button(this.bounds, new GUIContent(this.GetText(), !flag ? string.Empty : this.GetTooltip()), !this.IsSelected() ? ((Control)this).ResolveStyle(this.guiStyle) : this.selectedStyle);

			this.ResolveStyle(this.guiStyle);

			if (flag2 && !State.ButtonsDeactivated) {
				// flag3 is true for an unselected button or for any independent one. For example,
				// a press on an unselected grouped button selects it and clears its peers. A press
				// on an already selected grouped button changes nothing unless RootNode.GuiAction
				// is already set and the mouse is over the button.
				bool flag3 = !(flag2 && this.IsSelected()) || this.IsIndependent;

				if (flag3 || (RootNode.GuiAction != null && this.IsMouseOver())) {
					this.SetSelected(!this.IsSelected());
					if (this.OnClick != null) RootNode.GuiAction = new Action(this.InvokeClick);
					if (!String.IsNullOrEmpty(this.ClickSound)) {
						GameObject clickSoundGo = GameObject.Find(this.ClickSound);
						if (clickSoundGo != null && clickSoundGo.GetComponent<AudioSource>() != null && clickSoundGo.GetComponent<AudioSource>().clip != null) clickSoundGo.GetComponent<AudioSource>().PlayOneShot(clickSoundGo.GetComponent<AudioSource>().clip);
					}
				}
			}
		}

		/// <summary>
		/// Independence is recomputed on each layout because group membership depends on which
		/// controls are in the tree at that moment.
		/// </summary>
		protected override void OnLayout(int A_1, int A_2, bool A_3) {
			base.OnLayout(A_1, A_2, A_3);
			this.IsIndependent = string.IsNullOrEmpty(this.GroupName) || !this.HasGroupPeer(this, this.GetRootControl());
		}

		/// <summary>
		/// Rebuilds selectedStyle from "Textures/&lt;A_1&gt;Selected.&lt;A_2&gt;", falling back to
		/// the pressed background. This runs even when base.SetSkin skipped an unchanged skin.
		/// </summary>
		public override void SetSkin(string A_1, string A_2) {
			base.SetSkin(A_1, A_2);
	
			this.selectedStyle = new GUIStyle(this.guiStyle);

			const string path = "Textures/";
			string texturePath = path + A_1 + "Selected." + A_2;
			Texture2D texture2D = GuiHelper.LoadTexture(this.GetState(), texturePath, false);
			this.selectedStyle.normal.background = texture2D ?? this.guiStyle.active.background;
			this.selectedStyle.hover.background = texture2D ?? this.guiStyle.active.background;
		}

		public override string ToString() {
			return base.ToString() + " groupName " + this.GroupName;
		}

		public static Control Create(State A_0, XmlNode A_1) {
			if (!(A_1 != null && A_1.Name == "mx:RadioButton")) return null;
			return new RadioButton(A_0, A_1);
		}

		/// <summary>
		/// Depth-first search from A_2 for another RadioButton with A_1's group name; Any stops at
		/// the first match.
		/// </summary>
		private bool HasGroupPeer(RadioButton A_1, Control A_2) {
			var rb = A_2 as RadioButton;
			return (rb != null && rb != A_1 && rb.GroupName == A_1.GroupName) || A_2.GetChildren().Any(child => this.HasGroupPeer(A_1, child));
		}

		/// <summary>
		/// Visits every descendant of A_1. Peers are cleared through SetSelected(false), which does
		/// not recurse again.
		/// </summary>
		private void DeselectGroupPeers(Control A_1) {
			if (A_1 != null && !String.IsNullOrEmpty(this.GroupName) && !this.IsIndependent) {
				foreach (Control current in A_1.GetChildren()) {
					var radioButton = current as RadioButton;
					if (radioButton != null && radioButton != this && radioButton.IsSelected() && radioButton.GroupName == this.GroupName) radioButton.SetSelected(false);
					this.DeselectGroupPeers(current);
				}
			}
		}

		/// <summary>
		/// Button's InvokeClick is private, so this class needs its own.
		/// </summary>
		private void InvokeClick() {
			this.OnClick(this);
		}
	}
}
