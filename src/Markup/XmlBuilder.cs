/*
 * Builds an XML tree with chained calls and serializes it with an optional declaration.
 * CurrentElement is the cursor: Start adds a child under it and moves down, EndElement moves back
 * up, and the Set calls write text or attributes on it. ToXml serializes whatever the cursor
 * points at, so every Start needs its EndElement for the whole tree to be written. Vectors, colors
 * and rects go either into the current element's text as a bracketed list, or into a new child
 * element with one attribute per component.
 */
#region

using System.Globalization;
using System.Linq;
using UnityEngine;

#endregion

namespace Markup {
    public class XmlBuilder {
        public XmlElement2 CurrentElement;
        /// <summary>
        /// Null until SetEncoding is called. Concatenating null adds nothing, so the output then
        /// starts with the element.
        /// </summary>
        public string Declaration;

        public XmlBuilder() {
        }

        public XmlBuilder SetEncoding(string encoding) {
            Declaration = "<?xml version=\"1.0\" encoding=\"" + encoding + "\"?>";
            return this;
        }

        public string ToXml() {
            return ToXml(false);
        }

        public string ToXml(bool pretty) {
            var empty = string.Empty;
            if (pretty) {
                empty = "\n";
            }
            // Pretty output puts a newline between the declaration and the element and passes
            // depth 0 to Serialize.
            return Declaration + empty + CurrentElement.Serialize(pretty, 0);
        }

        public XmlBuilder Start(string tag) {
            // The first Start makes the root and later ones nest under the cursor. After returning
            // to the root, a second Start adds a child rather than a second root.
            if (CurrentElement == null) {
                CurrentElement = new XmlElement2(tag);
            }
            else {
                var element = new XmlElement2(tag);
                CurrentElement.AddChild(element);
                CurrentElement = element;
            }
            return this;
        }

        public XmlBuilder EndElement() {
            // At an element with no parent the cursor stays put, so extra EndElement calls have no
            // effect.
            if (CurrentElement.Parent != null) {
                CurrentElement = CurrentElement.Parent;
            }
            return this;
        }

        public XmlBuilder SetValue(string value) {
            CurrentElement.InnerText = value;
            return this;
        }

        // a list of numbers as the readers take it: "[1.5,2]", whatever the device's decimal separator
        private static string Bracketed(params float[] values) {
            return "[" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "]";
        }

        public XmlBuilder SetValue(float value) {
            // Formats with the current culture, so 1.5 may be written as 1,5, unlike the bracketed
            // lists.
            CurrentElement.InnerText = value.ToString();
            return this;
        }

        public XmlBuilder SetValue(int value) {
            CurrentElement.InnerText = value.ToString();
            return this;
        }

        public XmlBuilder SetValue(bool value) {
            // bool.ToString writes True or False.
            CurrentElement.InnerText = value.ToString();
            return this;
        }

        public XmlBuilder AddElement(string tag, string value) {
            // Leaves the cursor where it was, unless no root existed. In that case the new element
            // becomes the root and stays current.
            return Start(tag).SetValue(value).EndElement();
        }

        public XmlBuilder AddElement(string tag, bool value) {
            return Start(tag).SetValue(value).EndElement();
        }

        public XmlBuilder AddElement(string tag, int value) {
            return Start(tag).SetValue(value).EndElement();
        }

        public XmlBuilder AddElement(string tag, float value) {
            return Start(tag).SetValue(value).EndElement();
        }

        public XmlBuilder SetVector2(Vector2 value) {
            // Writes into the current element's text; for example, (1.5, 2) becomes [1.5,2].
            SetValue(Bracketed(value.x, value.y));
            return this;
        }

        public XmlBuilder AddVector2(string tag, Vector2 value) {
            // Adds a child element with x and y attributes, formatted in the current culture, and
            // returns the cursor to the current element.
            Start(tag).SetAttribute("x", value.x).SetAttribute("y", value.y).EndElement();
            return this;
        }

        public XmlBuilder SetVector3(Vector3 value) {
            SetValue(Bracketed(value.x, value.y, value.z));
            return this;
        }

        public XmlBuilder AddVector3(string tag, Vector3 value) {
            Start(tag).SetAttribute("x", value.x).SetAttribute("y", value.y).SetAttribute("z", value.z).EndElement();
            return this;
        }

        public XmlBuilder SetVector4(Vector4 value) {
            SetValue(Bracketed(value.x, value.y, value.z, value.w));
            return this;
        }

        public XmlBuilder AddVector4(string tag, Vector4 value) {
            Start(tag).SetAttribute("x", value.x).SetAttribute("y", value.y).SetAttribute("z", value.z).SetAttribute("w", value.w).EndElement();
            return this;
        }

        public XmlBuilder SetQuaternion(Quaternion value) {
            SetValue(Bracketed(value.x, value.y, value.z, value.w));
            return this;
        }

        public XmlBuilder AddQuaternion(string tag, Quaternion value) {
            Start(tag).SetAttribute("x", value.x).SetAttribute("y", value.y).SetAttribute("z", value.z).SetAttribute("w", value.w).EndElement();
            return this;
        }

        public XmlBuilder SetColor(Color value) {
            SetValue(Bracketed(value.r, value.g, value.b, value.a));
            return this;
        }

        public XmlBuilder AddColor(string tag, Color value) {
            Start(tag).SetAttribute("r", value.r).SetAttribute("g", value.g).SetAttribute("b", value.b).SetAttribute("a", value.a).EndElement();
            return this;
        }

        public XmlBuilder SetRect(Rect value) {
            SetValue(Bracketed(value.x, value.y, value.width, value.height));
            return this;
        }

        public XmlBuilder AddRect(string tag, Rect value) {
            Start(tag).SetAttribute("x", value.x).SetAttribute("y", value.y).SetAttribute("width", value.width).SetAttribute("height", value.height).EndElement();
            return this;
        }

        public XmlBuilder SetAttribute(string name, string value) {
            // Setting the same name again replaces the earlier value.
            CurrentElement.Attributes[name] = value;
            return this;
        }

        public XmlBuilder SetAttribute(string name, int value) {
            CurrentElement.Attributes[name] = value.ToString();
            return this;
        }

        public XmlBuilder SetAttribute(string name, float value) {
            CurrentElement.Attributes[name] = value.ToString();
            return this;
        }

        public XmlBuilder SetAttribute(string name, bool value) {
            CurrentElement.Attributes[name] = value.ToString();
            return this;
        }
    }
}
