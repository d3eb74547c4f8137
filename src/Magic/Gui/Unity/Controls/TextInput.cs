namespace Magic.Gui.Unity.Controls {
#region

    using System.Text.RegularExpressions;
    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using UnityEngine;

#endregion

    /// <summary>
    /// maxChars of 0 or less means no length limit.
    /// </summary>
    public class TextInput : TextControl {
    #region Fields

        private int maxChars;

        // the characters the input takes, as a regular expression character set ("A-Za-z0-9_"); empty takes all
        private string restrict;

    #endregion

    #region Constructors and Destructors

        private TextInput(State state, XmlNode node)
            : base(state, node, "textfield") {}

        public TextInput(TextInput other)
            : base(other) {}

    #endregion

    #region Public Methods and Operators

        public override void ApplyTooltipRole() {
            base.ApplyTooltipRole();
            GuiReader.TryGetIntAttribute(xmlNode, "maxChars", out maxChars, 0);
            GuiReader.TryGetStringAttribute(xmlNode, "restrict", out restrict, string.Empty);
            SetSizeIfUnset(100f, 22f);
        }

        // whether the text holds only characters the input takes
        public new bool GetChildren() {
            // An empty restrict accepts any text, and null text counts as empty. restrict goes
            // into the character class unescaped, so it must be valid class syntax.
            return string.IsNullOrEmpty(restrict) || Regex.IsMatch(GetText() ?? string.Empty, "^[" + restrict + "]*$");
        }

        public override void DrawBackground() {
            base.DrawBackground();
            GUI.SetNextControlName(GetId());
            var text = GetText() ?? string.Empty;
            // Passing -1 puts no limit on the field itself. Filtering and the maxChars cut happen
            // below on every change.
            var typed = GUI.TextField(bounds, text, -1, guiStyle);
            if (typed != text) {
                // characters the input does not take are dropped, then the text is cut to maxChars
                if (!string.IsNullOrEmpty(restrict)) {
                    typed = Regex.Replace(typed, "[^" + restrict + "]", string.Empty);
                }
                // With maxChars 4 and restrict "0-9", typing "12a345" becomes "12345" and then
                // "1234".
                SetText(maxChars > 0 && typed.Length > maxChars ? typed.Substring(0, maxChars) : typed);
            }
        }

        public static Control Create(State state, XmlNode node) {
            return node == null || node.Name != "mx:TextInput" ? null : new TextInput(state, node);
        }

    #endregion
    }
}
