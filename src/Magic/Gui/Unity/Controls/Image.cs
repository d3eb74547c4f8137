/*
 * Shows a texture, loaded from the node's source attribute, as a control's background cropped to a
 * UV rectangle. The constructor loads the texture into a GUIStyle, and DrawBackground draws that
 * style's background through the rectangle, which by default covers the whole texture.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Collections.Generic;
    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using UnityEngine;

#endregion

    public class Image : Control {
    #region Fields

        protected string source;

        private GUIStyle style;

        /// <summary>
        /// Texture coordinates as x, y, width and height; (0, 0, 0.5, 1) would show the left half
        /// stretched over the bounds.
        /// </summary>
        private Rect uvRect = new Rect(0f, 0f, 1f, 1f);

    #endregion

    #region Constructors and Destructors

        protected Image(State state, XmlNode node)
            : base(state, node) {
            if (node == null) {
                // Without a node nothing is read, so source and style stay unset.
                return;
            }
            GuiReader.TryGetStringAttribute(node, "source", out source, string.Empty);
            style = new GUIStyle();
            var properties = new Dictionary<string, string>();
            var texture = GuiHelper.LoadTextureWithParams(GetState(), source, properties, true);
            if (texture != null) {
                SetTexture(texture);
                // The same properties dictionary handed to the loader is passed on to
                // ApplyScaleGrid together with style.border.
                GuiHelper.ApplyScaleGrid(properties, texture, style.border);
                // Asks for the texture's pixel size as the control's size; with no texture, no
                // size is asked for here.
                SetSizeIfUnset(texture.width, texture.height);
            }
        }

        public Image(Image other)
            : base(other) {}

    #endregion

    #region Public Methods and Operators

        // the style the image is drawn with (its texture is the background)
        public GUIStyle GetStyle() {
            return style;
        }

        // the part of the texture shown, in texture coordinates
        public Rect GetUvRect() {
            return uvRect;
        }

        public void SetUvRect(Rect rect) {
            uvRect = rect;
        }

        public void SetTexture(Texture2D texture) {
            style.normal.background = texture;
        }

        public override void DrawBackground() {
            base.DrawBackground();
            // Nothing is drawn over the base background until a texture is set.
            if (style.normal.background != null) {
                GUI.DrawTextureWithTexCoords(bounds, style.normal.background, uvRect);
            }
        }

        public static Control Create(State state, XmlNode node) {
            if (node == null || node.Name != "mx:Image") {
                return null;
            }
            bool isSequence;
            GuiReader.TryGetBoolAttribute(node, "isSequence", out isSequence, false);
            // This factory returns null for nodes marked isSequence.
            return isSequence ? null : new Image(state, node);
        }

    #endregion
    }
}
