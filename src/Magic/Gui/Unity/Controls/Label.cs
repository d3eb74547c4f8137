/*
 * A text control that measures and draws its text as a plain GUI label in the label style.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Xml;

    using UnityEngine;

#endregion

    public class Label : TextControl {
    #region Constructors and Destructors

        protected Label(State state, XmlNode node, string style)
            : base(state, node, style) {}

        public Label(Label other)
            : base(other) {}

    #endregion

    #region Public Methods and Operators

        public override Vector2 GetTextSize() {
            // The text is measured as one unwrapped line in the current style.
            return guiStyle.CalcSize(new GUIContent(GetText()));
        }

        public override void DrawBackground() {
            base.DrawBackground();
            GUI.Label(bounds, GetText(), guiStyle);
        }

        public static Control Create(State state, XmlNode node) {
            // Any other node name, or no node at all, gives null.
            return node == null || node.Name != "mx:Label" ? null : new Label(state, node, "label");
        }

    #endregion
    }
}
