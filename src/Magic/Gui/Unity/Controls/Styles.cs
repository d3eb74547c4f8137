/*
 * Parses a small subset of CSS into three lookup tables. The tables hold properties per class
 * selector (.name), per mx| type selector stored under the XML name mx:Type, and for the global
 * block. The text is first stripped of whitespace, then each kind of block is found by regex and
 * its name:value pairs are copied in. Later values overwrite earlier ones for the same key.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;

#endregion

    public class Styles {
    #region Fields

        public Dictionary<string, Dictionary<string, string>> classStyles;
        public Dictionary<string, Dictionary<string, string>> typeStyles;
        public Dictionary<string, string> globalStyles;

    #endregion

    #region Constructors and Destructors

        public Styles(XmlNode node) {
            classStyles = new Dictionary<string, Dictionary<string, string>>();
            typeStyles = new Dictionary<string, Dictionary<string, string>>();
            globalStyles = new Dictionary<string, string>();
            Parse(node.InnerText);
        }

        public Styles(string css) {
            classStyles = new Dictionary<string, Dictionary<string, string>>();
            typeStyles = new Dictionary<string, Dictionary<string, string>>();
            globalStyles = new Dictionary<string, string>();
            Parse(css);
        }

    #endregion

    #region Public Methods and Operators

        public static Styles Create(XmlNode node) {
            // Returns null for a null node or any node other than fx:Style.
            return node == null || node.Name != "fx:Style" ? null : new Styles(node);
        }

    #endregion

    #region Methods

        private void Parse(string css) {
            // Removes an @-rule ending in a semicolon, but only at the very start of the text. It
            // also removes every whitespace character, including those inside values, so 1px solid
            // becomes 1pxsolid.
            css = Regex.Replace(css, "(^@[^;]*;|\\s)", string.Empty);
            var classBlocks = from Match match in Regex.Matches(css, "\\.(\\w+){([^}]*)}") select match.Groups;
            foreach (var groups in classBlocks) {
                var str = groups[1].Value;
                var str2 = groups[2].Value;
                // A property is word characters, a colon, then text up to the next semicolon. A
                // selector with no such pair gets no table entry.
                var properties = from Match match in Regex.Matches(str2, "(\\w+):([^;]+)") select match.Groups;
                foreach (var property in properties) {
                    if (!classStyles.ContainsKey(str)) {
                        classStyles[str] = new Dictionary<string, string>();
                    }
                    classStyles[str][property[1].Value] = property[2].Value;
                }
            }
            var typeBlocks = from Match match in Regex.Matches(css, "(mx\\|\\w+){([^}]*)}") select match.Groups;
            foreach (var groups2 in typeBlocks) {
                // Type keys are rewritten so mx|Button is stored as mx:Button, the form node names
                // take.
                var str3 = groups2[1].Value.Replace("mx|", "mx:");
                var str4 = groups2[2].Value;
                var properties = from Match match in Regex.Matches(str4, "(\\w+):([^;]+)") select match.Groups;
                foreach (var property in properties) {
                    if (!typeStyles.ContainsKey(str3)) {
                        typeStyles[str3] = new Dictionary<string, string>();
                    }
                    typeStyles[str3][property[1].Value] = property[2].Value;
                }
            }
            // Only the first global block is read.
            var globalMatch = Regex.Match(css, "global\\s*{([^}]*)}");
            if (!string.IsNullOrEmpty(globalMatch.Value)) {
                var input = globalMatch.Groups[1].Value;
                var properties = from Match match in Regex.Matches(input, "(\\w+):([^;]+)") select match.Groups;
                foreach (var groups3 in properties) {
                    globalStyles[groups3[1].Value] = groups3[2].Value;
                }
            }
        }

    #endregion
    }
}
