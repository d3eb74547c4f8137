/*
 * Helpers used by GUI code: colour parsing from hex or a fixed name table, cached frame styles
 * built from tiny generated textures, font style mapping, and asset loading through
 * AssetBundleManager. Texture paths may be plain or use an Embed(key='value', ...) form. Its
 * source is resolved against each resource directory in turn, and its other keys, such as the
 * scale grid, are copied into a caller dictionary for ReadScaleGrid or ApplyScaleGrid. Lookup
 * failures are reported through Globals and return null or a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Core;

using Magic.Gui.Unity.Controls;

using UnityEngine;

namespace Magic.Gui.Unity.Reader {    
    public static class GuiHelper {
        public const string DefaultFontName = "Ubuntu";

        /// <summary>
        /// ParseColor matches these names case-sensitively after the hex form fails.
        /// </summary>
        public static Dictionary<string, Color> ColorList = new Dictionary<string, Color> {
            { "black", new Color(0, 0, 0) }, { "gray", new Color(.5f, .5f, .5f) }, { "maroon", new Color(.5f, 0, 0) }, { "red", new Color(1, 0, 0) },
            { "green", new Color(0, .5f, 0) }, { "lime", new Color(0, 1, 0) }, { "olive", new Color(.5f, .5f, 0) }, { "yellow", new Color(1, 1, 0) },
            { "navy", new Color(0, 0, .5f) }, { "blue", new Color(0, 0, 1) }, { "purple", new Color(.5f, 0, .5f) }, { "magenta", new Color(1, 0, 1) },
            { "teal", new Color(0, .5f, .5f) }, { "aqua", new Color(0, 1, 1) }, { "silver", new Color(.75f, .75f, .75f) }, { "white", new Color(1, 1, 1) }
        };

        private static GUIStyle m_successStyle;
        private static GUIStyle m_failStyle;

        /// <summary>
        /// Built once and cached. The 1-pixel border makes the 3x3 frame texture stretch as an
        /// outline with a hollow centre.
        /// </summary>
        public static GUIStyle GreenStyle() {
            if (m_successStyle == null) {
                m_successStyle = new GUIStyle {
                    normal = { background = CreateFrameTexture(Color.green) },
                    border = { right = 1, left = 1, bottom = 1, top = 1 }
                };
            }
            return m_successStyle;
        }

        public static GUIStyle RedStyle() {
            if (m_failStyle == null) {
                m_failStyle = new GUIStyle {
                    normal = { background = CreateFrameTexture(Color.red) },
                    border = { right = 1, left = 1, bottom = 1, top = 1 }
                };
            }
            return m_failStyle;
        }    

        /// <summary>
        /// Returns a copy so callers can change it without altering the shared skin style; a
        /// missing name is reported.
        /// </summary>
        public static GUIStyle GetNamedStyle(string name) {
            var style = MagicApplication.RefreshRoot().GuiSkin.FindStyle(name);
            
			if (style == null)
                Globals.ReportErrorCategory(LogCat.GUI, "GuiHelper: failed to get style '" + name + "'", null);
            
			return new GUIStyle(style);
        }

        /// <summary>
        /// A public field on the state named exactly id wins. Its value is cast with as, so a field
        /// of another type yields null without searching the control tree. Otherwise, descendants
        /// of type TType under RootControl are matched by GetId. Misses are reported and return
        /// null.
        /// </summary>
        public static TType FindControl<TType>(string id, State state) where TType : global::Magic.Gui.Unity.Controls.Control {
            TType c = null;
            var field = state.GetType().GetFields().Where(x => x.Name.Equals(id)).FirstOrDefault();
            if (field != null) {
                c = field.GetValue(state) as TType;
            } else if (state.RootControl as global::Magic.Gui.Unity.Controls.Control != null) {
                c = (state.RootControl as global::Magic.Gui.Unity.Controls.Control).GetAllControlsByType<TType>().Where(x => x.GetId() == id).FirstOrDefault();
            }
            if (c == null) {
                Globals.ReportError(string.Format("{0} '{1}' in state '{2}' does not exist. Please fix RunCheck.cs!", typeof(TType).Name, id, state.GetType().Name), null);
            }
            return c;
        }
        /// <summary>
        /// All nine pixels get the colour except the clear centre. Point filtering keeps the edges
        /// hard, and Apply without mipmaps also makes the texture unreadable from script
        /// afterwards.
        /// </summary>
        public static Texture2D CreateFrameTexture(Color thisColor) {
            var myTexture = new Texture2D(3, 3, TextureFormat.ARGB32, false);
            myTexture.SetPixels(new[] { thisColor, thisColor, thisColor, thisColor, Color.clear, thisColor, thisColor, thisColor, thisColor });
            myTexture.filterMode = FilterMode.Point;
            myTexture.Apply(false, true);
            return myTexture;
        }
        
        public static void GetFontStyleNames(FontStyle style, out string outFontWeight, out string outFontStyle) {
            outFontWeight = (style == FontStyle.Bold || style == FontStyle.BoldAndItalic) ? "bold" : "normal";
            outFontStyle = (style == FontStyle.Italic || style == FontStyle.BoldAndItalic) ? "italic" : "normal";
        }
        
        /// <summary>
        /// Any value other than "normal" counts as set, so ("600", "oblique") gives BoldAndItalic.
        /// </summary>
        public static FontStyle ParseFontStyle(string fontWeight, string fontStyle) {
            return (fontWeight == "normal" && fontStyle == "normal") ? FontStyle.Normal :
                   (fontWeight == "normal" && fontStyle != "normal") ? FontStyle.Italic :
                   (fontWeight != "normal" && fontStyle == "normal") ? FontStyle.Bold : FontStyle.BoldAndItalic;
        }

        public static Font LoadFont(State state, string fontName) {
            var path = "Fonts/" + fontName + ".ttf";
            return AssetBundleManager.LoadBundledAsset(state, path, true) as Font;
        }

        /// <summary>
        /// Only exact "bold" and "italic" select variants: ("Sans", "bold", "italic") loads
        /// Fonts/Sans-BI.ttf, while anything else for both gives Fonts/Sans-R.ttf.
        /// </summary>
        public static Font LoadFontVariant(State state, string fontName, string fontWeightValue, string fontStyleValue) {
            var suffix = ((fontWeightValue == "bold") ? "B" : "R") + ((fontStyleValue == "italic") ? "I" : string.Empty);
            var path = "Fonts/" + fontName + "-" + suffix;
            return AssetBundleManager.LoadBundledAsset(state, path + ".ttf", true) as Font;
        }
        public static Texture2D LoadTexture(State state, string path, bool throwOnError = true) {
            return LoadTextureWithParams(state, path, null, throwOnError);
        }

        /// <summary>
        /// Null or empty paths return null without a report. A leading @ and surrounding spaces are
        /// stripped.
        /// </summary>
        public static Texture2D LoadTextureWithParams(State state, string path, Dictionary<string, string> properties, bool throwOnError = true) {
            if (string.IsNullOrEmpty(path)) {
                return null;
            }
            path = path.TrimStart('@').Trim();
            Texture2D texture = null;

            // Plain paths load directly; Embed(...) paths take the quoted source value.
            if (!path.StartsWith("Embed(")) {
                texture = loadEmbedTexture(state, path);
            } else {
                if (properties == null) {
                    var match = Regex.Match(path, @"source='([^']+)'");
                    texture = loadEmbedTexture(state, match.Groups[1].Value);
                } else {
                    // Every key='value' pair is copied into properties, overwriting earlier keys:
                    // Embed(source='ui/btn.png', scaleGridTop='4') stores source and scaleGridTop,
                    // then loads ui/btn.png.
                    foreach (var m in Regex.Matches(path, @"(\w+)='([^']+)'").Cast<Match>().Select(x => x.Groups)) {
                        properties[m[1].Value] = m[2].Value;
                    }
                    if (properties.TryGetValue("source", out path)) {
                        texture = loadEmbedTexture(state, path);
                    }
                }
            }

            // When throwOnError is set, a missing texture is reported through ReportErrorCategory
            // and null is still returned.
            if (texture == null && throwOnError) {
                Globals.ReportErrorCategory(LogCat.GUI, string.Format("Failed to load texture '{0}'", path), null);
            }
            return texture;
        }

        public static Color ParseColor(string data) {
            var color = new Color();
            // Accepts #RRGGBB or #RRGGBBAA: #FF800080 gives r 1, g 128/255, b 0 and a 128/255, and
            // alpha defaults to 1 without the last pair.
            var mch = Regex.Match(data, @"^#(\w{2})(\w{2})(\w{2})(|\w{2})$");
            if (!string.IsNullOrEmpty(mch.Value)) {
                color.r = int.Parse(mch.Groups[1].Value, System.Globalization.NumberStyles.AllowHexSpecifier) / 255.0f;
                color.g = int.Parse(mch.Groups[2].Value, System.Globalization.NumberStyles.AllowHexSpecifier) / 255.0f;
                color.b = int.Parse(mch.Groups[3].Value, System.Globalization.NumberStyles.AllowHexSpecifier) / 255.0f;
                color.a = string.IsNullOrEmpty(mch.Groups[4].Value) ? 1.0f : int.Parse(mch.Groups[4].Value, System.Globalization.NumberStyles.AllowHexSpecifier) / 255.0f;
            } else if (!ColorList.TryGetValue(data, out color)) {
                Globals.ReportErrorCategory(LogCat.GUI, "invalid color format detected: " + data, null);
            }
            return color;
        }

        /// <summary>
        /// Empty input yields the default with no error report.
        /// </summary>
        public static Color ParseColorOrDefault(string tintColor, Color defaultColor) {
            return string.IsNullOrEmpty(tintColor) ? defaultColor : ParseColor(tintColor);
        }

        /// <summary>
        /// Top and left are read as given. Bottom and right are positions from the top or left
        /// edge, turned into border widths: scaleGridBottom 56 on a 64-high texture gives 8.
        /// Missing keys give 0, null inputs leave the refs unchanged, and a non-numeric value makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static void ReadScaleGrid(Dictionary<string, string> properties, Texture2D texture, ref int gridTop, ref int gridLeft, ref int gridBottom, ref int gridRight) {
            if (properties == null || texture == null) {
                return;
            }
            string property;
            gridTop = properties.TryGetValue("scaleGridTop", out property) ? Convert.ToInt32(property) : 0;
            gridLeft = properties.TryGetValue("scaleGridLeft", out property) ? Convert.ToInt32(property) : 0;
            gridBottom = properties.TryGetValue("scaleGridBottom", out property) ? texture.height - Convert.ToInt32(property) : 0;
            gridRight = properties.TryGetValue("scaleGridRight", out property) ? texture.width - Convert.ToInt32(property) : 0;
        }

        /// <summary>
        /// Same conversion as ReadScaleGrid, written into a RectOffset such as a style border.
        /// </summary>
        public static void ApplyScaleGrid(Dictionary<string, string> properties, Texture2D texture, RectOffset outRect) {
            if (properties == null || texture == null || outRect == null) {
                return;
            }
            string property;
            outRect.top = properties.TryGetValue("scaleGridTop", out property) ? Convert.ToInt32(property) : 0;
            outRect.left = properties.TryGetValue("scaleGridLeft", out property) ? Convert.ToInt32(property) : 0;
            outRect.bottom = properties.TryGetValue("scaleGridBottom", out property) ? texture.height - Convert.ToInt32(property) : 0;
            outRect.right = properties.TryGetValue("scaleGridRight", out property) ? texture.width - Convert.ToInt32(property) : 0;
        }

        /// <summary>
        /// Backslashes become slashes, then each ResourceMapper directory is tried in order and the
        /// first texture found wins; the result is null if none loads.
        /// </summary>
        private static Texture2D loadEmbedTexture(State state, string path) {            
            path = path.Replace('\\', '/');
            Texture2D texture = null;
            var dirs = State.EnsureRoot<ResourceMapper>().GetResourcePaths();
            for (int i = 0; texture == null && i < dirs.Length; i++) {
                texture = AssetBundleManager.LoadBundledAsset(state, dirs[i] + "/" + path, true) as Texture2D;
            }
            return texture;
        }
    }
}
