/*
 * A button drawn as a toggle. Its Selected flag starts from the node's selected attribute and
 * changes when the user flips the toggle.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using UnityEngine;

#endregion

    public class CheckBox : Button {
    #region Fields

        public bool Selected;

    #endregion

    #region Constructors and Destructors

        private CheckBox(State state, XmlNode node)
            : base(state, node) {}

        public CheckBox(CheckBox other)
            : base(other) {}

    #endregion

    #region Public Methods and Operators

        public override void ApplyTooltipRole() {
            base.ApplyTooltipRole();
            // Read after the base setup; a missing attribute leaves the box unselected.
            GuiReader.TryGetBoolAttribute(xmlNode, "selected", out Selected, false);
        }

        public static Control Create(State state, XmlNode node) {
            return node == null || node.Name != "mx:CheckBox" ? null : new CheckBox(state, node);
        }

    #endregion

    #region Methods

        // a click toggles the box, then runs OnClick as a button does
        protected override void DrawButton() {
            // Covered or disabled boxes show only their text, with no toggle to click.
            if (IsCovered || State.ButtonsDisabled) {
                GUI.Label(bounds, GetText(), guiStyle);
                return;
            }
            GUI.SetNextControlName(GetId());
            var selected = GUI.Toggle(bounds, Selected, new GUIContent(GetText(), GetTooltip()), guiStyle);
            // While buttons are deactivated the toggle is still drawn, but its new value is
            // dropped, so Selected stays as it was.
            if (selected != Selected && !State.ButtonsDeactivated) {
                Selected = selected;
                ShouldSkipLayout();
            }
        }

    #endregion
    }
}
